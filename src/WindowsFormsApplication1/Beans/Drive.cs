/*
 * Plain holder for a drive's id, name and web address.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Drive
    {
        public string id { get; set; }
        public string name { get; set; }
        public string webUrl { get; set; }
    }
}
