/*
 * A user's display name, id and email, all plain strings.
 */
namespace WindowsFormsApplication1.Beans
{
    public class UserDetail
    {
        public string displayName { get; set; }
        public string id { get; set; }
        public string email { get; set; }
    }
}
