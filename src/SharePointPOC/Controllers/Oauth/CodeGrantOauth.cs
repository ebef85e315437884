using Newtonsoft.Json;

namespace SharePointPOC.Controllers.Oauth
{
    /// <summary>
    /// What is kept of the token endpoint's answer.
    /// </summary>
    public class CodeGrantOauth
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
