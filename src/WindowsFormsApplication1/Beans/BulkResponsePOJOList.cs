/*
 * The responses array of a $batch answer, one BulkResponsePOJO each.
 */
namespace WindowsFormsApplication1.Beans
{
    public class BulkResponsePOJOList
    {
        public BulkResponsePOJO[] responses { get; set; }
    }
}
