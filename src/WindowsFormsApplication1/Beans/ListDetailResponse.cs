/*
 * One list item, keeping only its fields object as ListFields.
 */
namespace WindowsFormsApplication1.Beans
{
    public class ListDetailResponse
    {
        public ListFields fields { get; set; }
    }
}
