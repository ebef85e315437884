/*
 * A level string and a versionId string, both plain properties.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Publication
    {
        public string level { get; set; }
        public string versionId { get; set; }
    }
}
