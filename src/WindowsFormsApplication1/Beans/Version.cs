/*
 * A version's id and its modifier, held as LastModifiedBy.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Version
    {
        public string id { get; set; }
        public LastModifiedBy lastModifiedBy { get; set; }
    }
}
