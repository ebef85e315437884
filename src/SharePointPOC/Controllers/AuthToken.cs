/*
 * Gets OAuth tokens from the configured sign-in endpoints. GetOauthTokens posts either a
 * refresh-token grant or, when it has no refresh token, a code grant whose code
 * GetAuthorizationCode first reads from the authorize endpoint's redirect. Both requests go
 * through Send, which never follows redirects and turns transport errors and 4xx or 5xx statuses
 * into exceptions. Each successful token call also sets the shared static TokenExpiration.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using RestSharp;
using SharePointOnlineConnector;
using SharePointPOC.Controllers.Oauth;

namespace SharePointPOC.Controllers
{
    /// <summary>
    /// Signs in at the settings' authorize and token endpoints for a resource.
    /// </summary>
    public class AuthToken
    {
        /// <summary>
        /// Local time at which the last token obtained here expires. It stays DateTime.MinValue
        /// until GetOauthTokens first succeeds.
        /// </summary>
        public static DateTime TokenExpiration { get; set; }

        /// <summary>
        /// Redeems the refresh token, or, when it is empty, runs the authorization code grant.
        /// </summary>
        public static CodeGrantOauth GetOauthTokens(string refreshToken, string resource)
        {
            RestRequest request = new RestRequest(Method.POST);
            // Null and empty both count as having no refresh token, which starts the full code
            // grant.
            if (string.IsNullOrEmpty(refreshToken))
            {
                request.AddParameter("grant_type", "authorization_code");
                request.AddParameter("code", GetAuthorizationCode(resource));
                // Must equal the redirect_uri sent to the authorize endpoint, where the code was
                // issued.
                request.AddParameter("redirect_uri", Globals.REDIRECTURI);
            }
            else
            {
                request.AddParameter("grant_type", "refresh_token");
                request.AddParameter("refresh_token", refreshToken);
            }
            request.AddParameter("client_id", Globals.CLIENTID);
            request.AddParameter("resource", resource);
            IRestResponse response = Send(Globals.TOKENURL, request);
            CodeGrantOauth tokens = JsonConvert.DeserializeObject<CodeGrantOauth>(response.Content);
            // With expires_in of 3600, the expiry is one hour after now. A missing expires_in
            // leaves 0, so the token counts as expired at once.
            TokenExpiration = DateTime.Now.AddSeconds(tokens.ExpiresIn);
            return tokens;
        }

        /// <summary>
        /// The authorize endpoint answers with a redirect to the redirect URI that carries the code.
        /// </summary>
        private static string GetAuthorizationCode(string resource)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("response_type", "code");
            request.AddParameter("client_id", Globals.CLIENTID);
            request.AddParameter("redirect_uri", Globals.REDIRECTURI);
            request.AddParameter("resource", resource);
            IRestResponse response = Send(Globals.AUTHORIZEURL, request);
            Parameter location = response.Headers.FirstOrDefault(h => h.Name.Equals("Location", StringComparison.OrdinalIgnoreCase));
            // A Location ending in ?code=abc&state=x yields abc. A relative Location makes new Uri
            // throw UriFormatException before the code check.
            string code = location == null ? null : HttpUtility.ParseQueryString(new Uri(location.Value.ToString()).Query)["code"];
            if (string.IsNullOrEmpty(code))
            {
                throw new Exception("The sign-in gave no authorization code: " + response.Content);
            }
            return code;
        }

        private static IRestResponse Send(string url, RestRequest request)
        {
            RestClient client = new RestClient(url);
            // Redirects stay unfollowed so that the authorize call returns the 302 itself, with
            // its Location header. Following the redirect would request the redirect URI instead.
            client.FollowRedirects = false;
            IRestResponse response = client.Execute(request);
            Logger.WriteStringLog("AuthToken:Request:" + url + request.Method + " Response status " + (int)response.StatusCode);
            if (response.ErrorException != null)
            {
                // Transport failures, such as a refused connection, surface as the exception
                // RestSharp captured rather than as a status.
                throw response.ErrorException;
            }
            // Only 400 and above count as failure, so the authorize endpoint's 302 passes through
            // to GetAuthorizationCode.
            if ((int)response.StatusCode >= 400)
            {
                throw new Exception("The sign-in failed: " + response.Content);
            }
            return response;
        }
    }
}
