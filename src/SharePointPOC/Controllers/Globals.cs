/*
 * Holds configuration for the service calls. Each setting is read from an environment variable
 * once, when the class is first used, and falls back to a built-in default when unset. The path
 * templates take site, drive and item ids through string.Format placeholders.
 */
using System;

namespace SharePointPOC.Controllers
{
    /// <summary>
    /// Settings, read once from environment variables, and the service's address formats. Each
    /// setting defaults to the real service, so a run elsewhere sets the variable to point at it.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Only the value true, in any letter case, turns this on; anything else, unset included,
        /// leaves it false.
        /// </summary>
        public static bool isDebugLog = Setting("SHAREPOINT_DEBUG_LOG", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
        public static string SHAREPOINTSITEAPI = Setting("SHAREPOINT_API", "https://graph.microsoft.com/v1.0");
        public static string AUTHORIZEURL = Setting("SHAREPOINT_AUTHORIZE_URL", "https://login.microsoftonline.com/common/oauth2/authorize");
        public static string TOKENURL = Setting("SHAREPOINT_TOKEN_URL", "https://login.microsoftonline.com/common/oauth2/token");
        /// <summary>
        /// Defaults to empty, so sign-in sends an empty client_id unless SHAREPOINT_CLIENT_ID is
        /// set.
        /// </summary>
        public static string CLIENTID = Setting("SHAREPOINT_CLIENT_ID", "");
        public static string REDIRECTURI = Setting("SHAREPOINT_REDIRECT_URI", "https://login.microsoftonline.com/common/oauth2/nativeclient");
        /// <summary>
        /// A relative name, so it resolves against the current directory.
        /// </summary>
        public static string filename = Setting("SHAREPOINT_FOLDERS_FILE", "folders.xml");

        public static string SHAREPOINTSITEAPILIST = "/sites/{0}/lists";
        public static string SHAREPOINTSITEAPILISTITEMS = "/sites/{0}/lists/{1}/items?expand=fields";
        public static string SHAREPOINTSITEAPIDRIVES = "/sites/{0}/drives";
        public static string SHAREPOINTSITEAPIDRIVESROOTCHILDREN = "/sites/{0}/drives/{1}/root/children";
        public static string CreateFolderRoot = SHAREPOINTSITEAPIDRIVESROOTCHILDREN;
        /// <summary>
        /// Placeholder order differs from the root form: {1} is the item and {2} the drive.
        /// Format(x, s, i, d) gives /sites/s/drives/d/items/i/children.
        /// </summary>
        public static string SHAREPOINTSITEAPIDRIVESROOTITEM = "/sites/{0}/drives/{2}/items/{1}/children";
        public static string CreateFolder = SHAREPOINTSITEAPIDRIVESROOTITEM;
        public static string SHAREPOINTSITEAPIDRIVESROOTDETAIL = "/sites/{0}/drives/{1}/root";
        public static string isCheckOutURL = "/sites/{0}/drives/{2}/items/{1}?$select=publication";
        /// <summary>
        /// {1} is a path relative to the drive root, such as Projects/2026/a.txt.
        /// </summary>
        public static string GetItem = "/sites/{0}/drives/{2}/root:/{1}";

        /// <summary>
        /// An empty value is treated the same as an unset one.
        /// </summary>
        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
