/*
 * One $batch request: its id, HTTP method, relative URL and headers. getRequestType turns the
 * single enum value GET into the method string GET.
 */
using System.Collections.Generic;

namespace WindowsFormsApplication1.Beans
{
    /// <summary>
    /// One request of a $batch call.
    /// </summary>
    public class BulkRequestPOJO
    {
        public enum RequestTypes { GET }

        public string id { get; set; }
        public string method { get; set; }
        public string url { get; set; }
        public Dictionary<string, string> headers { get; set; }

        public static string getRequestType(RequestTypes type)
        {
            return type.ToString();
        }
    }
}
