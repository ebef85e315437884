/*
 * A list's id and display name; Lists holds an array of these.
 */
namespace WindowsFormsApplication1.Beans
{
    public class ListDetail
    {
        public string id { get; set; }
        public string displayName { get; set; }
    }
}
