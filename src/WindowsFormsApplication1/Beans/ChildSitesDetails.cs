/*
 * Holds a site's id and web address as plain string properties.
 */
namespace WindowsFormsApplication1.Beans
{
    public class ChildSitesDetails
    {
        public string id { get; set; }
        public string webUrl { get; set; }
    }
}
