using System;
using System.IO;
using Newtonsoft.Json.Linq;
using RestSharp;
using SharePointOnlineConnector;

namespace SharePointPOC.Controllers
{
    /// <summary>
    /// Sends a local file's bytes to an existing drive item through an upload session.
    /// </summary>
    public class LargeFileUpload
    {
        // The service wants every range but the last in multiples of 320 KiB.
        private const int ChunkSize = 320 * 1024 * 10;

        /// <summary>
        /// Done when it returns: the session is created and every range is sent in order.
        /// </summary>
        public static void UploadFileAsync(string localPath, string itemId, string token, string siteid, string driveid, string pathToUpload)
        {
            byte[] bytes = File.ReadAllBytes(localPath);
            if (bytes.Length == 0)
            {
                return;
            }
            string url = string.Format("/sites/{0}/drives/{1}/items/{2}/createUploadSession", siteid, driveid, itemId);
            RestRequest request = new RestRequest(url, Method.POST);
            request = SharePointContextUser.AddHeaderValus(request, token);
            request.AddParameter("application/json", "{}", ParameterType.RequestBody);
            IRestResponse response = SharePointContextUser.Login(token).Execute(request);
            Logger.WriteStringLog("UploadFileAsync:" + pathToUpload + " Response" + response.Content);
            string uploadUrl = (string)JObject.Parse(response.Content)["uploadUrl"];

            for (int start = 0; start < bytes.Length; start += ChunkSize)
            {
                int length = Math.Min(ChunkSize, bytes.Length - start);
                byte[] chunk = new byte[length];
                Array.Copy(bytes, start, chunk, 0, length);
                // The upload URL carries its own authorization, so no token is sent with it.
                RestRequest put = new RestRequest(Method.PUT);
                put.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, start + length - 1, bytes.Length));
                put.AddParameter("application/octet-stream", chunk, ParameterType.RequestBody);
                IRestResponse putResponse = new RestClient(uploadUrl).Execute(put);
                if (putResponse.ErrorException != null)
                {
                    throw putResponse.ErrorException;
                }
                if ((int)putResponse.StatusCode >= 400)
                {
                    throw new Exception("UploadFileAsync failed: " + putResponse.Content);
                }
            }
        }
    }
}
