/*
 * An array of Drive entries under a property named value.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Drives
    {
        public Drive[] value { get; set; }
    }
}
