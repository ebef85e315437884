using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;

namespace SharePointPOC.Controllers
{
    public class Utils
    {
        public static string ToJsonString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Reads RestSharp's JSON responses with Newtonsoft.Json.
        /// </summary>
        public class SharePointJsonDeserializer : IDeserializer
        {
            public T Deserialize<T>(IRestResponse response)
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
        }

        public static JsonSerializerSettings getJsonSettings()
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
        }

        public static Stream GenerateStreamFromString(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Saves the bytes at the URL to the local path. The download URL needs no token. Done
        /// when it returns.
        /// </summary>
        public static void downladFileFromURL(string url, string localPath)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, localPath);
            }
        }

        /// <summary>
        /// Writes the text to the local path; null gives an empty file. Done when it returns.
        /// </summary>
        public static void WriteTextAsync(string text, string localPath)
        {
            File.WriteAllText(localPath, text ?? "");
        }
    }
}
