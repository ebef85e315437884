/*
 * A site's id plus a UserDetail under userdetails; Program reads id.
 */
namespace WindowsFormsApplication1.Beans
{
    public class SiteRoot
    {
        public string id { get; set; }
        public UserDetail userdetails { get; set; }
    }
}
