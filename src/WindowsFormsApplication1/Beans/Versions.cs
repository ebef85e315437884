/*
 * An array of Version entries under value; Program reads value[0].id.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Versions
    {
        public Version[] value { get; set; }
    }
}
