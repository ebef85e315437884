/*
 * An array of ListDetail entries under a property named value.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Lists
    {
        public ListDetail[] value { get; set; }
    }
}
