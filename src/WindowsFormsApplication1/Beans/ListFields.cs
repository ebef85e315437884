/*
 * Keeps only the LinkFilenameNoMenu field of a list item's fields.
 */
namespace WindowsFormsApplication1.Beans
{
    public class ListFields
    {
        public string LinkFilenameNoMenu { get; set; }
    }
}
