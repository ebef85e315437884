using System.Collections.Generic;
using RestSharp;
using RestSharp.Authenticators;

namespace SharePointPOC.Controllers
{
    /// <summary>
    /// The signed-in clients of the service and the headers that every request carries.
    /// </summary>
    public class SharePointContextUser
    {
        public static RestClient Login(string token)
        {
            return CreateClient(Globals.SHAREPOINTSITEAPI, token);
        }

        /// <summary>
        /// The same client on the service's beta path.
        /// </summary>
        public static RestClient Login2(string token)
        {
            return CreateClient(Globals.SHAREPOINTSITEAPI.Replace("/v1.0", "/beta"), token);
        }

        private static RestClient CreateClient(string baseUrl, string token)
        {
            RestClient client = new RestClient(baseUrl);
            client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(token, "Bearer");
            return client;
        }

        public static RestRequest AddHeaderValus(RestRequest request, string token)
        {
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");
            return request;
        }

        /// <summary>
        /// The same headers for one request inside a $batch body.
        /// </summary>
        public static Dictionary<string, string> AddHeaderValusJSON(string token)
        {
            return new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + token },
                { "Accept", "application/json" }
            };
        }
    }
}
