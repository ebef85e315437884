/*
 * Wraps a UserDetail under user, as used by Version.lastModifiedBy.
 */
namespace WindowsFormsApplication1.Beans
{
    public class LastModifiedBy
    {
        public UserDetail user { get; set; }
    }
}
