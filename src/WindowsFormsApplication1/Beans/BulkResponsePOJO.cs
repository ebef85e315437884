using Newtonsoft.Json.Linq;

namespace WindowsFormsApplication1.Beans
{
    /// <summary>
    /// One answer of a $batch call, matched to its request by id.
    /// </summary>
    public class BulkResponsePOJO
    {
        public string id { get; set; }
        public int status { get; set; }
        public JObject body { get; set; }
    }
}
