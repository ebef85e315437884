/*
 * Pairs a string key with an array of Child items.
 */
namespace WindowsFormsApplication1.Beans
{
    public class PassValueChild
    {
        public string Key { get; set; }
        public Child[] Value { get; set; }
    }
}
