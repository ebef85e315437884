/*
 * Holds a token string and a numeric expiry as plain properties.
 */
namespace WindowsFormsApplication1.Beans
{
    public class AccessToken
    {
        public string token { get; set; }
        public long expiry { get; set; }
    }
}
