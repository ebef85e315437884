/*
 * Wraps an array of Child items under a property named value.
 */
namespace WindowsFormsApplication1.Beans
{
    public class Children
    {
        public Child[] value { get; set; }
    }
}
