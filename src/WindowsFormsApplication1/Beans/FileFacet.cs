/*
 * Holds one filename string and serves as the type of Child.file.
 */
namespace WindowsFormsApplication1.Beans
{
    public class FileFacet
    {
        public string filename { get; set; }
    }
}
