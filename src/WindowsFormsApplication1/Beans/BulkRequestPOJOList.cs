/*
 * The requests array of a $batch body, one BulkRequestPOJO each.
 */
namespace WindowsFormsApplication1.Beans
{
    public class BulkRequestPOJOList
    {
        public BulkRequestPOJO[] requests { get; set; }
    }
}
