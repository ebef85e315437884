/*
 * An array of list items under value, each a ListDetailResponse.
 */
namespace WindowsFormsApplication1.Beans
{
    public class ListResponse
    {
        public ListDetailResponse[] value { get; set; }
    }
}
