using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WindowsFormsApplication1.Beans;
using SharePointPOC.Controllers;
using System.Dynamic;
using System.Web;
using System.Diagnostics;
using System.Threading;
using SharePointOnlineConnector;
using Version = WindowsFormsApplication1.Beans.Version;
using Oauth = SharePointPOC.Controllers.Oauth;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Holds only static members and keeps no state of its own; the one shared state it touches is
    /// ClientContextStatic.folders.
    /// </summary>
    public class SharePointOperstions
    {
        
        /// <summary>
        /// Only the %20 escape is decoded, and every forward slash becomes a backslash, so
        /// "a%20b/c" becomes "a b\c". Other percent escapes are left as they are.
        /// </summary>
        public static string replaceCharacters(string value)
        {
            value = value.Replace("%20", " ");
            value = value.Replace('/', '\\');
            return value;
        }
        /// <summary>
        /// Resolves the site in two steps. tokenSiteRoot turns the URL into a site id, the site is
        /// then fetched as sites/{id}, and the current user from /me is attached to the result.
        /// Returns null when the id cannot be resolved or when any step throws.
        /// </summary>
        public static SiteRoot getSiteDetail(string token, string siteit)
        {
            try
            {
                Logger.WriteStringLog("SiteRoot:");
                Logger.WriteStringLog("SiteRoot hostname:" + siteit);
                string site = "";
                site = tokenSiteRoot(siteit, token);
                // tokenSiteRoot returns an empty string for an unknown site or a failed lookup, so
                // no second request is sent in those cases.
                if(!string.IsNullOrEmpty(site))
                {

                    RestRequest request = new RestRequest( "sites/" + site, Method.GET);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("getSiteDetail Request:" + Globals.SHAREPOINTSITEAPI + request.Method + " ");
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("getSiteDetail:Response" + response.Content);
                    var responseJson = JsonConvert.DeserializeObject<SiteRoot>(response.Content);
                    // This is a separate /me request. If it throws, the catch below discards the
                    // site details that were already parsed and the method returns null.
                    responseJson.userdetails = getCurrentUser(token);
                    return responseJson;
                }


            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the path part of an absolute URI. A string that is not an absolute URI makes the
        /// Uri constructor throw, and the result is then an empty string.
        /// </summary>
        public static string getPathOfAURI(string site)
        {
            try
            {
                Uri myUri = new Uri(site);
                string path = myUri.LocalPath; // "/Photos/index.htm"
                return path;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /// <summary>
        /// The outer loop runs over the paths in their stored order, so the first path that matches
        /// any site wins, whatever its position in finalArray. GetPaths stores parents deepest
        /// first, so with its output the nearest matching ancestor is chosen. Returns null for a
        /// null or empty array, or when nothing matches.
        /// </summary>
        public static string doesExistinArray(ChildSitesDetails[] finalArray, IList<string> allIntermediatePath)
        {
            if (finalArray != null && finalArray.Length != 0)
            {
                for (int pathIndex = 0; pathIndex < allIntermediatePath.Count; pathIndex++)
                {
                    for (int siteIndex = 0; siteIndex < finalArray.Length; siteIndex++)
                    {
                        string webUrl = finalArray[siteIndex].webUrl;
                        if (getPathOfAURI(webUrl).Equals(allIntermediatePath.ElementAt(pathIndex)))
                        {
                            Logger.WriteStringLog("tokenSiteRoot:Stopping At " + webUrl);
                            return finalArray[siteIndex].id;
                        }
                    }
                }
            }
            return null;
        }
        public static string getAccessToken(string site)
        {
            Uri myUri = new Uri(site);
            string scheme = myUri.Scheme;    // "http"
            string host = myUri.DnsSafeHost; // "www.contoso.com"
            string path = myUri.LocalPath; // "/Photos/index.htm"
            Logger.WriteStringLog("getAccessToken:Complete Path " + path);
            string host_ = scheme + "://" + host;
            try
            {
                Oauth.CodeGrantOauth tokenResponse = AuthToken.GetOauthTokens(string.Empty, host_);
                // The expiry is read from the static AuthToken.TokenExpiration after the token
                // call and stored as Unix seconds beside the token. The pair is returned as JSON,
                // or an empty string if anything throws.
                AccessToken token = new AccessToken { token = tokenResponse.AccessToken, expiry = new DateTimeOffset(AuthToken.TokenExpiration).ToUnixTimeSeconds() };
                return Utils.ToJsonString(token);
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return "";

        }
        /// <summary>
        /// Asks for the site by host and path in the form /sites/{host}:{path}. For host "h" and
        /// path "/sites/team" the request is "/sites/h:/sites/team". Returns the site id, or an
        /// empty string when the site is rejected or the call throws.
        /// </summary>
        public static string tokenSiteRoot(string site, string token)
        {

            try
            {
                Uri myUri = new Uri(site);
                string host = myUri.DnsSafeHost; // "www.contoso.com"
                string path = myUri.LocalPath; // "/Photos/index.htm"
                Logger.WriteStringLog("tokenSiteRoot:Complete Path " + path);
                Logger.WriteStringLog("SiteRoot:");
                string url = string.Format("/sites/{0}:{1}", host, path);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + url + request.Method + " ");
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    // The concatenation binds before ??, so the fallback never applies. A null
                    // body is logged as "response:" and then makes the Contains check below throw,
                    // which ends in the empty-string return.
                    Logger.WriteStringLog("response:" + response.Content ?? "");

                    // Any occurrence of the text "error" in the body counts as a failure, not only
                    // an error object.
                    if (response.Content.Contains("error"))
                    {
                        Logger.WriteStringLog("response:Invalid site");
                        return "";
                    }
                    else
                    {
                        Logger.WriteStringLog("response:valid site");
                        var responseJson = JsonConvert.DeserializeObject<SiteRoot>(response.Content);
                        return responseJson.id;
                    }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /// <summary>
        /// Walks up the path one parent at a time and appends each parent to the list, deepest
        /// first. On Windows "\a\b\c" adds "\a\b", "\a" and then "\"; the call that receives "\"
        /// stops. A path ending in "/" is not walked at all. GetDirectoryName also turns forward
        /// slashes into backslashes, so "/a/b" yields "\a" and "\".
        /// </summary>
        public static void GetPaths(string strPath, IList<string> allIntermediatePath)
        {
            try
            {
                if (strPath.EndsWith("/") || strPath.Equals("\\") || strPath == null)
                {
                    return;
                }
                else
                {
                    Logger.WriteStringLog("GetPaths:Currently Parsing " + strPath);
                  
                    string parentPath = Path.GetDirectoryName(strPath);
                    allIntermediatePath.Add(parentPath);
                    GetPaths(parentPath, allIntermediatePath);

                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Uses the SharePoint REST endpoint rather than Graph, so it builds its own RestClient
        /// against the given host with a bearer authenticator instead of the shared client. The
        /// login name that comes back is only logged and printed. Nothing is returned.
        /// </summary>
        public static void getUserFileCheckOut(string host, string folderRelativepath, string token)
        {
            try
            {
                RestClient client = new RestClient(host);
                client.AddHandler("application/json", new Utils.SharePointJsonDeserializer());
                client.Authenticator = new RestSharp.Authenticators.OAuth2AuthorizationRequestHeaderAuthenticator(token);
                // The server-relative path is placed between single quotes in the URL exactly as
                // given.
                string url = string.Format("/_api/Web/GetFileByServerRelativeUrl('{0}')/CheckedOutByUser/LoginName", folderRelativepath);
                var request = new RestRequest(url, Method.GET);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                request  = SharePointContextUser.AddHeaderValus(request, token);
                request.AddHeader("Accept", "*/*");
                request.AddHeader("Authorization", "Bearer " + token);
                IRestResponse response = client.Execute(request);
                Logger.WriteStringLog("getUserFileCheckOut:Response" + response.Content);
                Console.WriteLine(response.Content);
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Fetches the site's lists through the Globals.SHAREPOINTSITEAPILIST template and logs the
        /// raw response.
        /// </summary>
        public static void getAllLists(string token,string siteid)
        {
            try
            {

                string url = string.Format(Globals.SHAREPOINTSITEAPILIST, siteid);
                RestRequest request = new RestRequest(url,Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getAllLists:Response" + response.Content);
                var responseJson = JsonConvert.DeserializeObject<Lists>(response.Content);

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Returns the id of the first list whose displayName is exactly "Documents". The match is
        /// case-sensitive. Returns an empty string if no list matches or the call fails.
        /// updateListIemFMDependant and getListIemFMDependant make this extra request on every
        /// call.
        /// </summary>
        public static string getDocumentListId(string token, string siteid)
        {
            try
            {
                string url = string.Format(Globals.SHAREPOINTSITEAPILIST, siteid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getDocumentListId:Response" + response.Content);
                var responseJson = JsonConvert.DeserializeObject<Lists>(response.Content);
                for (int i = 0; i < responseJson.value.Length; i++)
                {
                    if (responseJson.value[i].displayName == "Documents")
                    {
                        return responseJson.value[i].id;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /// <summary>
        /// Reads every page of the list's items. After each page, the $skiptoken from that page's
        /// nextLink is appended to the base URL for the next request. All items are gathered before
        /// their LinkFilenameNoMenu values are printed.
        /// </summary>
        public static void getAllDocumentFromAList(string id, string token, string siteid)
        {
            try
            {
                var listDetailsResponses = new List<ListDetailResponse>();
                string url = string.Format(Globals.SHAREPOINTSITEAPILISTITEMS, siteid,id);
                RestRequest request = null;
                string nextToken = "";
                IRestResponse response = null;
                string urlToUse = url;
                do
                {
                    // Resets to the base URL on every pass, so each page request carries only the
                    // newest skip token and tokens do not pile up.
                    urlToUse = url;
                    // The first pass has no response yet and asks for the first page without a
                    // token.
                    if (response != null)
                    {
                        if (response.Content.Contains("odata.nextLink"))
                        {
                            nextToken = readResponseforNextLink(response.Content);
                            if (nextToken != null && nextToken != "")
                            {
                                urlToUse = url + "&" + nextToken;
                            }
                        }
                    }
                    request = new RestRequest(urlToUse, Method.GET);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + urlToUse + request.Method + " ");
                    response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("getAllDocumentFromAList:Response" + response.Content);

                    var responseJson = JsonConvert.DeserializeObject<ListResponse>(response.Content);
                    listDetailsResponses.AddRange(responseJson.value);
                } while (response.Content.Contains("odata.nextLink"));


                ListDetailResponse[] lists = listDetailsResponses.ToArray();
                for (int i = 0; i < lists.Length; i++)
                {
                    Console.WriteLine("DocumentName" + lists[i].fields.LinkFilenameNoMenu);
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
        }
        public static string readResponseforNextLink(string response)
        {
            using (var _output = Utils.GenerateStreamFromString(response))
            {
                using (var reader = new StreamReader(_output))
                {
                    JObject _result = JObject.Parse(reader.ReadToEnd());
                    string val = _result["@odata.nextLink"].ToString();
                    var index = val.IndexOf("$skiptoken=");
                    return val.Substring(index);
                }
            }
        }
        /// <summary>
        /// Returns the first drive whose name matches name, ignoring case by comparing upper-cased
        /// strings, as a JSON string. Returns an empty string if none matches or the call fails,
        /// including a null name, which throws on ToUpper.
        /// </summary>
        public static string getAllDrives(string token, string siteid, string name)
        {
            try
            {
                Logger.WriteStringLog("getAllDrives:" + siteid + " " + name);
                string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVES, siteid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getAllDrives:Response" + response.Content);
                var responseJson = JsonConvert.DeserializeObject<Drives>(response.Content);

                for (int i = 0; i < responseJson.value.Length; i++)
                {
                    if (responseJson.value[i].name.ToUpper() == name.ToUpper())
                    {
                        string s = Utils.ToJsonString(responseJson.value[i]);
                        Logger.WriteStringLog("getAllDrives:" + s);
                        return s;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return "";
        }
        /// <summary>
        /// Writes the drive's folder tree as nested XML to Globals.filename. The root's children
        /// are read first: folders go onto a stack and files go straight into the shared folder
        /// map. The overload below then walks the stack. Always returns an empty string.
        /// </summary>
        public static string getDriveChildren(string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
                // Created outside the try, so a failure to open the output file reaches the caller
                // rather than the catch.
                XmlWriter xmlWriter = XmlWriter.Create(Globals.filename);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("root");
            xmlWriter.WriteStartElement("folders");

            try
            {
                string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTCHILDREN, siteid, driveid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getDriveChildren:Response" + response.Content);
                var allchildren = JsonConvert.DeserializeObject<Children>(response.Content);
                // A Stack, not a queue, so folders are handled last in, first out, which makes the
                // walk depth-first.
                Stack<QueueItem> queue = new Stack<QueueItem>();

                for (int i = 0; i < allchildren.value.Length; i++)
                {
                    Console.WriteLine("DocumentItemName" + allchildren.value[i].name);


                    if (allchildren.value[i].folder != null)
                    {
                        queue.Push(new QueueItem(allchildren.value[i].id, false, allchildren.value[i].name, allchildren.value[i], true, false));
                    }
                    else
                    {
                        fillMap(allchildren.value[i].parentReference, allchildren.value[i]);
                    }
                }



                getDriveChildren(queue, xmlWriter, token, siteid, driveid, siteweburl, driveweburl);


            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }


            // This closes "folders". WriteEndDocument then closes "root" and any element a failed
            // walk left open, so the document is still finished after an exception.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();

            return "";
        }
        /// <summary>
        /// Lists the drive root's children and fills in each one's checkout state, then its
        /// versions, then its path fields. The result is returned as
        /// {"Key":"folders","Value":[...]}. When the call fails, Value is null. An empty root also
        /// gives null, because the bulk checkout step returns null for no children and the later
        /// .value access throws into the catch.
        /// </summary>
        public static string getRootChildren(string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
            dynamic jsonPassed = new ExpandoObject();
            Child[] arrChild = null;
            try
            {
                string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTCHILDREN, siteid, driveid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getRootChildren:Response" + response.Content);
                var allchildren = JsonConvert.DeserializeObject<Children>(response.Content,Utils.getJsonSettings());
                // Must run before getUserIDforAVersionBulk, which matches versions against the
                // CheckedOutVersion set here.
                allchildren = checkIfFileIsCheckedOutBulkCheckout(allchildren, token, siteid, driveid, siteweburl, driveweburl);
                allchildren = getUserIDforAVersionBulk(driveid, siteid, allchildren, token, siteweburl, driveweburl);
                arrChild = new Child[allchildren.value.Length];
                for (int i = 0; i < allchildren.value.Length; i++)
                {
                    Console.WriteLine("DocumentItemName" + allchildren.value[i].name);
                    // singleNode is false because the bulk call above has already set
                    // isCheckedOut, so no checkout request is sent per item.
                    arrChild[i] = fillJsonCustomPref(allchildren.value[i], siteid, token, false, driveid, siteweburl, driveweburl);
                }
                
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            PassValueChild passValueChild = new PassValueChild
            {
                Key = "folders",
                Value = arrChild
            };
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(passValueChild);
        }
        /// <summary>
        /// Turns an element into {name: {attributes..., "_value": ...}}, recursing into child
        /// elements. For &lt;a x="1"&gt;&lt;b&gt;t&lt;/b&gt;&lt;/a&gt; the result is {"a": {"x":
        /// "1", "_value": [{"b": {"_value": "t"}}]}}. An element with children gets an unevaluated
        /// sequence as _value, text content gets a string, and a self-closed element gets no
        /// _value. An attribute named "_value" collides with the added key, and Add throws.
        /// </summary>
        public static Dictionary<string, object> GetXmlData(XElement xml)
        {
            var attr = xml.Attributes().ToDictionary(d => d.Name.LocalName, d => (object)d.Value);
            if (xml.HasElements) attr.Add("_value", xml.Elements().Select(e => GetXmlData(e)));
            else if (!xml.IsEmpty) attr.Add("_value", xml.Value);
            return new Dictionary<string, object> { { xml.Name.LocalName, attr } };
        }

        public static Child fillJsonCustomPref(Child json, string siteid, string token , bool singleNode, string driveid , string siteweburl, string driveweburl )
        {
            if(json.webUrl == null)
            {
                json.webUrl = "";
            }
            if (json.folder != null)
            {

                // Replace removes the drive URL wherever it occurs, not only at the start.
                string serverrelativeUrl = json.webUrl.Replace(driveweburl, "");
                serverrelativeUrl = serverrelativeUrl.Replace("//", "/");
                serverrelativeUrl = serverrelativeUrl.Substring(1, serverrelativeUrl.Length - 1);
                json.serverRelativeURL = serverrelativeUrl;
                json.isFile = false;
                // For a folder, folderPath is its parent. A top-level folder "A" has an empty
                // directory name, so its folderPath is "\".
                json.folderPath = "\\" + replaceCharacters(Path.GetDirectoryName(json.serverRelativeURL));
                json.contentType = "FOLDER";
                // Only single-item lookups pay for this extra checkout request. Listing callers
                // pass false and set the flag in bulk.
                if (singleNode)
                {
                    Publication publication = SharePointOperstions.checkIfFileIsCheckedOut(json.id, siteid, token, driveid, siteweburl, driveweburl);
                    // A missing or failed lookup gives a null or empty-level publication, and both
                    // count as not checked out.
                    if (publication != null && publication.level == "checkout")
                    {
                        json.isCheckedOut = true;
                        json.CheckedOutVersion = publication.versionId;
                    }
                    else
                    {
                        json.isCheckedOut = false;

                    }

                }

            }
            else
            {
                string serverrelativeUrl = json.webUrl.Replace(driveweburl, "");
                serverrelativeUrl = serverrelativeUrl.Replace("//", "/");
                serverrelativeUrl = serverrelativeUrl.Substring(1, serverrelativeUrl.Length - 1);
                json.serverRelativeURL = serverrelativeUrl;
                json.isFile = true;
                json.file.filename = SharePointOperstions.replaceCharacters(Path.GetFileName(json.serverRelativeURL));
                json.folderPath = "\\" + SharePointOperstions.replaceCharacters(Path.GetDirectoryName(json.serverRelativeURL));
                // The extension comes from the item name, upper-cased with its dot. A name without
                // an extension gives an empty contentType.
                json.contentType = Path.GetExtension(json.name).ToUpper();
                if (singleNode)
                {
                    Publication publication = SharePointOperstions.checkIfFileIsCheckedOut(json.id, siteid, token, driveid, siteweburl, driveweburl);

                    if (publication != null && publication.level == "checkout")
                    {
                        json.isCheckedOut = true;
                        json.CheckedOutVersion = publication.versionId;
                    }
                    else
                    {
                        json.isCheckedOut = false;
                    }
                }
            }
            return json;
        }

        /// <summary>
        /// Attaches version lists in bulk, then, for each child, records the first version returned
        /// as lastVersion. The version whose id equals CheckedOutVersion becomes checkedOutVersion,
        /// and the id of the user who last modified it becomes isCheckedOutByUserId.
        /// CheckedOutVersion must already have been set by checkIfFileIsCheckedOutBulkCheckout;
        /// otherwise no version matches. A null input stays null.
        /// </summary>
        public static Children getUserIDforAVersionBulk(string driveid, string siteid, Children c, string token, string siteweburl, string driveweburl)
        {

            c = getVersionHistoryBulkHistory(c, token, driveid, siteid, siteweburl, driveweburl);
            for (int i = 0; c!= null && i < c.value.Length; i++)
            {
                Versions versions = c.value[i].versions;
                for (int j = 0; versions != null && versions.value != null && j < versions.value.Length; j++)
                {
                    if (j == 0)
                    {
                        c.value[i].lastVersion = versions.value[j];
                    }
                    if (versions.value[j].id == c.value[i].CheckedOutVersion)
                    {

                        c.value[i].checkedOutVersion = versions.value[j];
                        c.value[i].isCheckedOutByUserId = versions.value[j].lastModifiedBy.user.id;

                    }
                }
            }
            return c;
        }


        /// <summary>
        /// Looks the path up, reads its versions and returns the lastModifiedBy of the version
        /// whose id equals publishid, as JSON. Returns an empty string when nothing matches.
        /// </summary>
        public static string getUserIDforAVersion(string driveid, string siteid, string path, string token, string publishid, string siteweburl, string driveweburl)
        {
            Logger.WriteStringLog("getUserIDforAVersion:" + driveid + " " + siteid + " " + path + " " + publishid);
            Versions versions = getVersionHistory(driveid, siteid, path, token, siteweburl, driveweburl);
            for (int i = 0; versions != null && versions.value != null && i < versions.value.Length; i++)
            {
                if (versions.value[i].id == publishid)
                {
                    return Utils.ToJsonString(versions.value[i].lastModifiedBy);

                }
            }
            return "";

        }
        /// <summary>
        /// Lists one folder's children by item id and enriches them the same way getRootChildren
        /// does: checkout state, then versions, then path fields. Returns null on failure and for
        /// an empty folder, because the bulk steps yield null there.
        /// </summary>
        public static Child[] getChildrenByIdImpl(string ItemId, string siteid, string token, string driveid, string siteweburl, string driveweburl)
        {
            Child[] arrChild = null;
            try
            {
                var swatch = new Stopwatch();

                swatch.Start();
                string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTITEM, siteid, ItemId,driveid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("getChildrenByIdImpl:Response" + response.Content);
                var allchildren = JsonConvert.DeserializeObject<Children>(response.Content);
                swatch.Stop();
                // The stopwatch is restarted without a reset, so each logged time is the total
                // since the first Start, not the time of that phase alone.
                Logger.WriteStringLog(String.Format("Time Taken-->{0} getChildrenByIdImpl reponse only",swatch.ElapsedMilliseconds));
                swatch.Start();
                allchildren = checkIfFileIsCheckedOutBulkCheckout(allchildren, token, siteid, driveid, siteweburl, driveweburl);
                swatch.Stop();
                Logger.WriteStringLog(String.Format("Time Taken-->{0} checkIfFileIsCheckedOutBulkCheckout reponse only", swatch.ElapsedMilliseconds));
                swatch.Start();
                allchildren = getUserIDforAVersionBulk(driveid, siteid, allchildren, token, siteweburl, driveweburl);
                swatch.Stop(); 
                Logger.WriteStringLog(String.Format("Time Taken-->{0} getUserIDforAVersionBulk reponse only", swatch.ElapsedMilliseconds));
                swatch.Start();
                if (allchildren != null)
                {
                    arrChild = new Child[allchildren.value.Length];
                    for (int i = 0; i < allchildren.value.Length; i++)
                    {
                        Console.WriteLine("DocumentItemName" + allchildren.value[i].name);
                        arrChild[i] = fillJsonCustomPref(allchildren.value[i], siteid, token, false, driveid, siteweburl, driveweburl);
                    }
                }



                swatch.Stop();
                Logger.WriteStringLog(String.Format("Time Taken-->{0} fillJsonCustomPref reponse only", swatch.ElapsedMilliseconds));
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            
            return arrChild;
        }
        /// <summary>
        /// Same data as getChildrenByIdImpl, serialized as {"Key":"folders","Value":[...]} and
        /// logged.
        /// </summary>
        public static string getChildrenById(string ItemId, string siteid, string token, string driveid, string siteweburl, string driveweburl)
        {
            Child[] arrChild = getChildrenByIdImpl(ItemId, siteid, token, driveid, siteweburl, driveweburl);
            PassValueChild passValueChild = new PassValueChild
            {
                Key = "folders",
                Value = arrChild
            };
            var serializer = new JavaScriptSerializer();
            string s = serializer.Serialize(passValueChild);
            Logger.WriteStringLog("getChildrenById:" + s);

            return s;
        }



        /// <summary>
        /// Sends one checkout-state GET per child through $batch and writes isCheckedOut and
        /// CheckedOutVersion back onto the same Children object, which is also returned. Returns
        /// null for null or empty input, and on any failure, which then drops every result.
        /// </summary>
        public static Children checkIfFileIsCheckedOutBulkCheckout(Children allchildren, string token, string siteid, string driveid,string siteweburl, string driveweburl)
        {
            try
            {
                BulkRequestPOJOList requestList = new BulkRequestPOJOList();
                List<BulkRequestPOJO[]> finalchunks = new List<BulkRequestPOJO[]>();


                
                if (allchildren != null && allchildren.value.Length != 0)
                {
                    requestList.requests = new BulkRequestPOJO[allchildren.value.Length];

                    for (int i = 0; i < allchildren.value.Length; i++)
                    {
                        BulkRequestPOJO request = new BulkRequestPOJO();
                        // Request ids are the 1-based child index as text ("1", "2", ...), so each
                        // batch response can be matched back to its child whatever order the
                        // responses arrive in.
                        request.id = (i + 1) + "";
                        request.method = BulkRequestPOJO.getRequestType(BulkRequestPOJO.RequestTypes.GET);
                        request.headers = SharePointContextUser.AddHeaderValusJSON(token);
                        request.url = string.Format(Globals.isCheckOutURL, siteid, allchildren.value[i].id, driveid);
                        requestList.requests[i] = request;
                    }
                    // Splits the requests into groups of 15. Because the bound is inclusive, a
                    // count that is a multiple of 15 also yields a trailing empty group: 30
                    // requests give 15, 15 and 0, while 31 give 15, 15 and 1.
                    for (int i = 0; i <= requestList.requests.Length; i =i + 15)
                    {
                        finalchunks.Add(requestList.requests.Skip(i).Take(15).ToArray());
                    }




                    BulkResponsePOJOList finalresponse = new BulkResponsePOJOList();
                    List<BulkResponsePOJO> finalResponseAsList = new List<BulkResponsePOJO>();
                    int count = finalchunks.Count;
                    for (int i = 0; count > 0 && i < count; i++)
                    {


                        BulkRequestPOJOList reqToUpload = new BulkRequestPOJOList();
                        reqToUpload.requests = finalchunks[i];
                        // Stops at the empty trailing group described above, so no empty batch is
                        // sent.
                        if (reqToUpload.requests.Length == 0)
                        {
                            break;
                        }


                        string s = new JavaScriptSerializer().Serialize(reqToUpload);
                        Logger.WriteStringLog("checkIfFileIsCheckedOutBulkCheckout: chunk" + i + s);
                        var request = new RestRequest("/$batch", Method.POST);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + s + request.Method + " ");
                        request.RequestFormat = DataFormat.Json;
                        request.AddParameter("application/json", s, ParameterType.RequestBody);
                        IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("checkIfFileIsCheckedOutBulkCheckout:Response chunk" + i + response.Content);
                        var json = JsonConvert.DeserializeObject<BulkResponsePOJOList>(response.Content);


                        for (int j = 0; json.responses != null && j < json.responses.Length; j++)
                        {
                            finalResponseAsList.Add(json.responses[j]);


                        }

                    }
                    finalresponse.responses = finalResponseAsList.ToArray();


                    for (int i = 0; i < finalresponse.responses.Length; i++)
                    {
                        // Maps the response id back to the child's array index: "7" becomes 6. A
                        // non-numeric id throws here and the whole call returns null.
                        int actualIndex = int.Parse(finalresponse.responses[i].id);
                        actualIndex--;

                        var result = finalresponse.responses[i].body;
                        // A response without a publication body, such as an error response, leaves
                        // the child marked as not checked out.
                        if (result != null && result.ContainsKey("publication"))
                        {

                            Publication publication = JsonConvert.DeserializeObject<Publication>(result["publication"].ToString());

                            if (publication != null && publication.level == "checkout")
                            {
                                allchildren.value[actualIndex].CheckedOutVersion = publication.versionId;
                                allchildren.value[actualIndex].isCheckedOut = true;
                            }
                            else
                            {
                                allchildren.value[actualIndex].isCheckedOut = false;

                            }

                        }
                        else
                        {
                            allchildren.value[actualIndex].isCheckedOut = false;
                        }






                    }



                    return allchildren;
                }




            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return null;
        }
        /// <summary>
        /// Asks for one item's publication state. Returns an empty Publication with level "" when
        /// the body cannot be parsed or the call throws. A parsed body without a publication
        /// returns null, which is why callers check for both.
        /// </summary>
        public static Publication checkIfFileIsCheckedOut(string itemid, string siteid, string token, string driveid, string siteweburl, string driveweburl)
        {
            try
            {
                string url = string.Format(Globals.isCheckOutURL, siteid, itemid, driveid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("checkIfFileIsCheckedOut:Response" + response.Content);
                var checkOutPOJO = JsonConvert.DeserializeObject<PublicationBean>(response.Content);
                if (checkOutPOJO == null)
                {
                    return new Publication { level = "", versionId = "" };
                }
                else
                {
                    return checkOutPOJO.publication;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return new Publication { level = "", versionId = "" };
        }


        /// <summary>
        /// Creates every missing folder along a slash-separated path, one segment at a time, and
        /// returns the item found at the full path afterwards. Empty segments are dropped, so
        /// "/a//b/" becomes ["a", "b"]. A one-segment path is created straight under the drive
        /// root, and the response for that creation is returned without the final lookup. Returns
        /// null if the final lookup throws.
        /// </summary>
        public static Child addAnewFolder(string driveid, string siteid, string folderRelativepath, string token, string siteweburl, string driveweburl)
        {
           
            try
            {
                Logger.WriteStringLog("addAnewFolder:folderRelativepath" + folderRelativepath);
                string prefix = "/";

                var folders = folderRelativepath.Split('/');
                folders = folders.Where(val => "" != val).ToArray();
                for (int i = 0; folders.Length != 0 && i < folders.Length; i++)
                {
                    Logger.WriteStringLog("addAnewFolder folders in path :" + folders[i]+"\n ");
                }
                try
                {

                    if (folders.Length == 1)
                    {
                        string url = string.Format(Globals.CreateFolderRoot, siteid, driveid);
                        RestRequest request = new RestRequest(url, Method.POST);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("Request:" + url + request.Method + " ");
                        request.RequestFormat = DataFormat.Json;
                        // Builds the body {"name": "x", "folder": { },
                        // "@microsoft.graph.conflictBehavior": "rename"}. With "rename", a name
                        // clash makes the service choose another name rather than fail. The folder
                        // name is placed in the JSON without escaping.
                        string body = "{ " + "\"name\":" + " \"" + folders[0] + "\"" + ",  " + "\"folder\":" + " { }, " + "\"@microsoft.graph.conflictBehavior\": \"rename\"" + "}";
                        request.AddParameter("application/json", body, ParameterType.RequestBody);
                        IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("addAnewFolder:Response" + response.Content);
                        var responseJson = JsonConvert.DeserializeObject<Child>(response.Content);
                        fillMap(responseJson.parentReference, responseJson);
                        return responseJson;


                    }


                    // The prefix grows as "/x", then "/x/" after the check, then "/x/y", and so
                    // on. For "x/y/z" where only x exists: "/x" is found and skipped, y is created
                    // under the parent found for "/x/y", which is "/x", and z is then created
                    // under "/x/y".
                    for (int i = 0; folders.Length != 0 && i < folders.Length; i++)
                    {
                        string currentFolder = folders[i];
                        prefix += currentFolder;
                        Logger.WriteStringLog("addAnewFolder current path :" + prefix + " ");
                        Child detailroot;
                        if (prefix == "/")
                        {
                            detailroot = GetRootDetail(driveid, siteid, token, siteweburl, driveweburl);
                        }
                        else
                        {
                            detailroot = getItem(prefix, siteid, token, driveid, siteweburl, driveweburl);
                        }



                        // An existing segment is detected by a non-null id and only extends the
                        // prefix. Missing items come back with no id, so they fall through to
                        // creation below.
                        if (detailroot.id != null)
                        {

                            if (string.IsNullOrEmpty(prefix))
                            {
                                prefix = "/";
                            }
                            if (prefix != "/")
                            {
                                prefix = prefix + "/";
                            }
                            Logger.WriteStringLog("addAnewFolder updating current path :" + prefix + " ");
                            continue;
                        }

                        Child parent = GetParentDetail(driveid, siteid, prefix, token, siteweburl, driveweburl);
                        string url = string.Format(Globals.CreateFolder, siteid, parent.id, driveid);
                        RestRequest request = new RestRequest(url, Method.POST);
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        Logger.WriteStringLog("addAnewFolder Request:" + url + request.Method + " ");
                        request.RequestFormat = DataFormat.Json;
                        string body = "{ " + "\"name\":" + " \"" + currentFolder + "\"" + ",  " + "\"folder\":" + " { }, " + "\"@microsoft.graph.conflictBehavior\": \"rename\"" + "}";
                        request.AddParameter("application/json", body, ParameterType.RequestBody);
                        IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("addAnewFolder:Response" + response.Content);
                        var responseJson = JsonConvert.DeserializeObject<Child>(response.Content);
                        fillMap(responseJson.parentReference, responseJson);

                        if (string.IsNullOrEmpty(prefix))
                        {
                            prefix = "/";
                        }
                        if (prefix != "/")
                        {
                            prefix = prefix + "/";
                        }
                        Logger.WriteStringLog("addAnewFolder updating current path :" + prefix + " ");
                    }
                    
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.WriteLine(e.Message);
                }
                Child folder = getItem(folderRelativepath, siteid, token, driveid, siteweburl, driveweburl);
                Logger.WriteStringLog("addAnewFolder:returning folder id" + folder.id + "  " + folder.serverRelativeURL);
                return folder;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Fetches the drive root and marks it as a folder with a checkout lookup of its own.
        /// Unlike other lookups, it does not fill serverRelativeURL or folderPath. Returns null if
        /// the request or parsing fails.
        /// </summary>
        public static Child GetRootDetail(string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
            Child root = null;
            try
            {
                string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTDETAIL, siteid, driveid);
                RestRequest request = new RestRequest(url, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + url + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                Logger.WriteStringLog("GetRootDetail:Response" + response.Content);
                root = JsonConvert.DeserializeObject<Child>(response.Content);
                //Default
                if (root != null)
                {
                    root.isFile = false;
                    root.contentType = "FOLDER";
                    Publication publication = SharePointOperstions.checkIfFileIsCheckedOut(root.id, siteid, token, driveid, siteweburl, driveweburl);

                    if (publication != null && publication.level == "checkout")
                    {
                        root.isCheckedOut = true;
                        root.CheckedOutVersion = publication.versionId;
                    }
                    else
                    {
                        root.isCheckedOut = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return root;
        }


        /// <summary>
        /// Turns a child path into its parent path and looks that up. "/a/b" becomes "\a" and then
        /// "/a"; "/a" becomes "\" and then "/", which GetItemId treats as the drive root. Returns
        /// null when that fails.
        /// </summary>
        public static Child GetParentDetail(string driveid, string siteid, string childUrl, string token, string siteweburl, string driveweburl)
        {
            Child parentReference = null;
            try
            {
                string parentUrl = Path.GetDirectoryName(childUrl);
                parentUrl = parentUrl.Replace("\\", "/");
                parentReference = GetItemId(driveid, parentUrl, siteid, token, siteweburl, driveweburl);
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return parentReference;
        }


        /// <summary>
        /// Walks the folder tree depth-first from the given path and collects every file marked as
        /// checked out. Subfolders go onto the stack; files that are not checked out are skipped.
        /// The result is serialized as {"Key":"folders","Value":[...]}. A null starting item throws
        /// outside the inner try, and the exception reaches the caller.
        /// </summary>
        public static string WalkDirectoryTreeCheckout(string driveid, string folderRelativepath, string siteid, string token, string siteweburl, string driveweburl)
        {
            Stack<Child> items = new Stack<Child>();
            // Starts with 100 slots and grows by each folder's child count plus 2 before that
            // folder's children are added, so count can never pass the array length. The array is
            // trimmed to count at the end.
            Child[] itemsToAdd = new Child[100];
            int count = 0;
            Child item = GetItemId(driveid, folderRelativepath, siteid, token, siteweburl, driveweburl);
            items.Push(item);
            while (items.Count > 0)
            {
                Child currentitem = items.Pop();
                Logger.WriteStringLog("WalkDirectoryTreeCheckout:" + currentitem.name);
                Child[] allChild = null;
                try
                {
                    allChild = getChildrenByIdImpl(currentitem.id, siteid, token, driveid, siteweburl, driveweburl);
                    if (allChild != null && allChild.Length != 0)
                    {
                        Array.Resize(ref itemsToAdd, itemsToAdd.Length + allChild.Length + 2);
                        for (int j = 0; j < allChild.Length; j++)
                        {
                             allChild[j] = fillJsonCustomPref(allChild[j], siteid, token, false, driveid, siteweburl, driveweburl);
                            if (allChild[j].isCheckedOut == true && allChild[j].isFile == true)
                            {
                                Logger.WriteStringLog("WalkDirectoryTreeCheckout: this is a checkout file" + allChild[j].name);
                                itemsToAdd[count] = allChild[j];
                                count++;
                                
                                
                            }
                            else if (allChild[j].isFile != true)
                            {
                                Logger.WriteStringLog("WalkDirectoryTreeCheckout: this is a directory" + allChild[j].name);
                                items.Push(allChild[j]);
                            }


                        }
                    }
                    
                }
                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.WriteLine(e.Message);
                }
            }
            Array.Resize(ref itemsToAdd, count);
            PassValueChild passValueChild = new PassValueChild
            {
                Key = "folders",
                Value = itemsToAdd
            };
            var serializer = new JavaScriptSerializer();
            string s = serializer.Serialize(passValueChild);
            Logger.WriteStringLog("WalkDirectoryTreeCheckout: final output" + s);

            return s;



        }




    /// <summary>
    /// Returns null instead of throwing when the walk fails, for example when the starting path
    /// cannot be resolved.
    /// </summary>
    public static string GetCheckoutFilesInAFolder(string driveid, string folderRelativepath, string siteid, string token, string siteweburl, string driveweburl)
        {
            try
            {
                Logger.WriteStringLog("GetCheckoutFilesInAFolder:" + folderRelativepath);
                return WalkDirectoryTreeCheckout(driveid, folderRelativepath, siteid, token, siteweburl, driveweburl);
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Resolves a drive-relative path to a Child. A root path such as "/" or "" goes to
        /// GetRootDetail. Any other path is fetched with getItem and, when a name comes back,
        /// filled with path fields and a checkout lookup. When no name comes back, the unfilled
        /// object is returned, and callers test its id or name to detect a missing item. Returns
        /// null if something throws.
        /// </summary>
        public static Child GetItemId(string driveid, string folderRelativepath, string siteid, string token, string siteweburl, string driveweburl)
        {
            try
            {
                // The drive's root has no path under itself for fillJsonCustomPref to cut.
                if (folderRelativepath.Trim('/') == "")
                {
                    return GetRootDetail(driveid, siteid, token, siteweburl, driveweburl);
                }
                Child child = getItem(folderRelativepath, siteid, token, driveid, siteweburl, driveweburl);
                if (child.name != null)
                {
                    child = fillJsonCustomPref(child, siteid, token, true, driveid, siteweburl, driveweburl);
                }
                return child;
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return null;
        }
        public static Child getItem(string name, string siteid, string token, string driveid, string siteweburl, string driveweburl)
        {
            string url = string.Format(Globals.GetItem, siteid, name,driveid);
            RestRequest request = new RestRequest(url, Method.GET);
            request = SharePointContextUser.AddHeaderValus(request, token);
            Logger.WriteStringLog("Request:" + url + request.Method + " ");
            IRestResponse response = SharePointContextUser.Login(token).Execute(request);
            Logger.WriteStringLog("getItem:Response" + response.Content);
            var json = JsonConvert.DeserializeObject<Child>(response.Content);
            if (json.file != null)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();

                dynamic item = serializer.DeserializeObject(response.Content);

                json.downloadUrl = item["@microsoft.graph.downloadUrl"];
            }
            return json;
        }
        /// <summary>
        /// Sets the fmDependents field of one item in the "Documents" list with a PATCH.
        /// JsonConvert.ToString quotes and escapes data, so a"b is sent as {"fmDependents":
        /// "a\"b"}. The response is only logged. Failures are not caught here.
        /// </summary>
        public static void updateListIemFMDependant(string siteid, string token, string data, string id, string siteweburl, string driveweburl)
        {
            string listId = getDocumentListId(token, siteid);
            string body = "{" + "\"fmDependents\"" + ": " + JsonConvert.ToString(data) + "}";
            string url = string.Format("/sites/{0}/lists/{1}/items/{2}/fields", siteid, listId, id);
            RestRequest request = new RestRequest(url, Method.PATCH);
            request = SharePointContextUser.AddHeaderValus(request, token);
            Logger.WriteStringLog("Request:" + url + request.Method + " ");
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = SharePointContextUser.Login2(token).Execute(request);
            Logger.WriteStringLog("updateListIemFMDependant:Response" + response.Content);
        }
        /// <summary>
        /// Returns the whole list item with all its fields expanded, converted to JSON, not only
        /// fmDependents.
        /// </summary>
        public static string getListIemFMDependant(string siteid, string token, string id, string siteweburl, string driveweburl)
        {
            string listId = getDocumentListId(token, siteid);
            
            string url = string.Format("/sites/{0}/lists/{1}/items/{2}?expand=fields", siteid, listId, id);
            RestRequest request = new RestRequest(url, Method.GET);
            request = SharePointContextUser.AddHeaderValus(request, token);
            Logger.WriteStringLog("Request:" + url + request.Method + " ");
            IRestResponse response = SharePointContextUser.Login2(token).Execute(request);
            Logger.WriteStringLog("getListIemFMDependant:Response" + response.Content);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            dynamic item = serializer.DeserializeObject(response.Content);

            return Utils.ToJsonString(item);


        }

        /// <summary>
        /// Reads the signed-in user from /me and takes the email from userPrincipalName. A body
        /// without these keys throws KeyNotFoundException, and getSiteDetail catches that.
        /// </summary>
        public static UserDetail getCurrentUser(string token)
        {
            Logger.WriteStringLog("getCurrentUser:");
            string url = "/me";
            RestRequest request = new RestRequest(url, Method.GET);
            request = SharePointContextUser.AddHeaderValus(request, token);
            Logger.WriteStringLog("Request:" + url + request.Method + " ");
            IRestResponse response = SharePointContextUser.Login(token).Execute(request);
            Logger.WriteStringLog("getCurrentUser:After response");
            Logger.WriteStringLog("getCurrentUser:Response" + response.Content);
            UserDetail userDetail = new UserDetail();
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            dynamic item = serializer.DeserializeObject(response.Content);
          
           userDetail.displayName = item["displayName"];
            userDetail.id = item["id"];
            userDetail.email = item["userPrincipalName"];
            return userDetail;
        }

        /// <summary>
        /// Compares name with the last segment of each parent reference's path in the shared map
        /// and returns the id of the first match. A path without "/" is compared as a whole.
        /// Dictionary enumeration order is not defined, so when several parents end in the same
        /// name, which id comes back is not fixed. Returns null for no match or an empty map.
        /// </summary>
        public static string getFolderIdFromName(string name)
        {
            if (ClientContextStatic.folders != null)
            {
                foreach (var item in ClientContextStatic.folders)
                {
                    int index = item.Key.path.LastIndexOf("/");
                    if (item.Key.path.Substring(index + 1) == name)
                    {
                        return item.Key.id;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each folder passes through the stack twice. The first pop fetches its children, opens a
        /// folder element with its name and id, pushes a closing entry for the same folder and then
        /// its subfolders on top of it. The closing entry is popped only after every subfolder
        /// above it has been handled, and then it closes the element, so the XML nesting mirrors
        /// the folder tree. Files only go into the shared map.
        /// </summary>
        public static string getDriveChildren(Stack<QueueItem> allchildren, XmlWriter xmlWriter, string token, string siteid, string driveid, string siteweburl, string driveweburl)
        {
            try
            { 
            while (allchildren.Count != 0)
            {
                QueueItem item = allchildren.Pop();
                if (item.visited == false && item.writeEnd == false)
                {
                    string url = string.Format(Globals.SHAREPOINTSITEAPIDRIVESROOTITEM, siteid, item.id, driveid);
                    RestRequest request = new RestRequest(url, Method.GET);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + url + request.Method + " ");
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("getDriveChildren:Response" + response.Content);
                    var childrenJson = JsonConvert.DeserializeObject<Children>(response.Content);
                    xmlWriter.WriteStartElement("folder");
                    xmlWriter.WriteAttributeString("name", item.name);
                    xmlWriter.WriteAttributeString("id", item.id);

                    if(item.isInitial == true)
                    {
                        fillMap(item.child.parentReference, item.child);
                        item.writeEnd = true;

                    }
                        // The closing entry is pushed before the subfolders so that it sits
                        // beneath them on the stack.
                        allchildren.Push(new QueueItem(item.id, true, item.name, item.child, item.isInitial,true));
                        for (int i = 0; i < childrenJson.value.Length; i++)
                    {
                        if (childrenJson.value[i].folder != null)
                        {
                            allchildren.Push(new QueueItem(childrenJson.value[i].id, false, childrenJson.value[i].name, childrenJson.value[i], true, false));
                        }
                        else
                        {
                            // for files we just put them in map
                            fillMap(childrenJson.value[i].parentReference, childrenJson.value[i]);
                        }
                    }


                }
                else
                {
                    // Reached only by closing entries, so every end element matches the start
                    // element written for the same folder.
                    xmlWriter.WriteEndElement();
                }
            }

            
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }


            return "";
        }
        /// <summary>
        /// Adds the child to the list kept for its parent, creating the list on first use and
        /// skipping a child already present. Whether two parents share one entry, and what counts
        /// as a duplicate child, depend on how ParentReferenceDetails and Child compare equal. A
        /// null parent makes the dictionary throw ArgumentNullException.
        /// </summary>
        public static void fillMap(ParentReferenceDetails parent, Child child)
        {

            if (ClientContextStatic.folders.ContainsKey(parent))
            {
                List<Child> list = ClientContextStatic.folders[parent];
                if (!list.Contains(child))
                {
                    list.Add(child);
                }
            }
            else
            {

                ClientContextStatic.folders[parent] = new List<Child>();
                List<Child> list = ClientContextStatic.folders[parent];
                if (!list.Contains(child))
                {
                    list.Add(child);
                }
            }
        }
        public static void writeAFile(JObject o, Child child)
        {
            
        }
        /// <summary>
        /// Serializes any object with XmlSerializer for its runtime type. Since StringWriter
        /// reports UTF-16, the XML declaration names utf-16. A null object throws on GetType.
        /// </summary>
        public static string ToXML(Object o)
        {
            StringWriter stringwriter = new System.IO.StringWriter();
            var serializer = new System.Xml.Serialization.XmlSerializer(o.GetType());
            serializer.Serialize(stringwriter, o);
            return stringwriter.ToString();
        }
        public static void writeAFolder(JObject o, Child child)
        {

        }







        public static bool FileOrDirectoryExists(string name)
        {
            return (Directory.Exists(name) || File.Exists(name));
        }
        /// <summary>
        /// Uploads a local file, or a whole local folder, to pathToUpload in the drive. The
        /// existence check uses backslashes and the later steps use forward slashes. A single file
        /// is passed on with pathToUpload as both the target and the folder to create. A folder is
        /// walked by WalkDirectoryTree, relative to basePath. A path that does not exist does
        /// nothing. Always returns null.
        /// </summary>
        public static Child uploadSimpleFile(string path, string basePath, string pathToUpload, string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
            try
            {
                //should be complete local path
                if (SharePointOperstions.FileOrDirectoryExists(path.Replace("/", "\\")))
                {
                    path = path.Replace("\\", "/");

                    GetItemId(driveid, pathToUpload, siteid, token, siteweburl, driveweburl);
                    if ((File.GetAttributes(path) & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        string parentUrl = GetRelativePath(Path.GetDirectoryName(path), basePath);
                        parentUrl = parentUrl.Replace("\\", "/");
                        parentUrl = pathToUpload;
                        Logger.WriteStringLog("upload:" + path + " " + pathToUpload + " " + driveid + "  " + siteid + " " + basePath);
                        uploadSimpleFileImpl(path, pathToUpload, driveid, siteid, token, parentUrl, siteweburl, driveweburl);
                    }
                    else
                    {
                        WalkDirectoryTree(path, driveid, siteid, token, pathToUpload, path, basePath, siteweburl, driveweburl);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return null;
        }
        /// <summary>
        /// Uploads one local file. It makes sure the folder dirrelativepath exists, creating it
        /// when the lookup has no name, and finds or creates the drive item. The content is then
        /// handed to LargeFileUpload with that item's id. Returns a fresh lookup of the folder, not
        /// of the file. A local path that does not exist returns an empty Child without any
        /// request. Exceptions are not caught here.
        /// </summary>
        public static Child uploadSimpleFileImpl(string path, string pathToUpload, string driveid, string siteid, string token , string dirrelativepath, string siteweburl, string driveweburl)
        {
            if (SharePointOperstions.FileOrDirectoryExists(path.Replace("/", "\\")))
            {
                path = path.Replace("\\", "/");
                dirrelativepath = dirrelativepath.Replace("\\", "/");
                
                Logger.WriteStringLog("uploadSimpleFileImpl:" + path + " " + dirrelativepath + " " + siteid + " " + driveid + " " + siteid + " " + pathToUpload);

                string actualPath;
                Child folder = GetItemId(driveid, dirrelativepath, siteid, token, siteweburl, driveweburl);
                if (folder.name == null)
                {
                    Logger.WriteStringLog("uploadSimpleFileImpl:parent id is null add new folder");
                    folder = addAnewFolder(driveid, siteid, dirrelativepath, token, siteweburl, driveweburl);
                    actualPath = dirrelativepath;
                    Logger.WriteStringLog("uploadSimpleFileImpl:" + path + " " + folder.id + " " + siteid + " " + driveid + " " + siteid + " " + actualPath + " " + dirrelativepath);
                }


                FileInfo fileInfo = new FileInfo(path);
                string fileName = Path.GetFileName(path);
                
                string itemPath = pathToUpload;
                // When the target path does not already end with the file name, the name is
                // appended to form the item path.
                if (Path.GetFileName(pathToUpload) != fileName)
                {
                    // "T/docs" with "a.txt" becomes "T/docs/a.txt", while "T/docs/a.txt" is kept
                    // as it is.
                    itemPath = pathToUpload + "/" + fileName;
                }
                Child fil = GetItemId(driveid, itemPath, siteid, token, siteweburl, driveweburl);




                // A missing item comes back without an id. It is created first by a PUT with no
                // body, so that LargeFileUpload has an item id to write to.
                if (fil.id == null)
                {
                    // Placeholders: {0} site, {3} drive, {1} folder id and {2} file name, so site
                    // "s", drive "d", folder "f1" and name "a.txt" give
                    // "/sites/s/drives/d/items/f1:/a.txt:/content".
                    string requestpath = string.Format("/sites/{0}/drives/{3}/items/{1}:/{2}:/content", siteid, folder.id, fileInfo.Name.Trim(),driveid);
                    RestRequest request = new RestRequest(requestpath, Method.PUT);
                    Logger.WriteStringLog("uploadSimpleFileImpl adding new file:" + path + " " + folder.id + " " + siteid + " " + driveid + " " + siteid + "  " + dirrelativepath);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + requestpath + request.Method + " ");
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("uploadSimpleFileImpl:Response" + response.Content);
                    fil = JsonConvert.DeserializeObject<Child>(response.Content);
                }
                else
                {
                    fil = GetItemId(driveid, itemPath, siteid, token, siteweburl, driveweburl);
                    Logger.WriteStringLog("uploadSimpleFileImpl gettng item id");
                }
                Logger.WriteStringLog("uploadSimpleFileImpl:" + path + " " + fil.id + " " + siteid + " " + driveid + " " + siteid + " ");
                LargeFileUpload.UploadFileAsync(path, fil.id, token, siteid, driveid, pathToUpload);
                //After uploading all the flder should refresh themselves
                fil = GetItemId(driveid, dirrelativepath, siteid, token, siteweburl, driveweburl);
                return fil;

            }
            else
            {
                return new Child();
            }
        }
        /// <summary>
        /// Restores the second entry in the version list returned for the item, the one after the
        /// entry that getUserIDforAVersionBulk treats as the latest. It needs at least two
        /// versions. Success means a 204 reply without an error object. A body that is not JSON
        /// makes Parse throw and ends in false.
        /// </summary>
        public static bool restoreLastVersion(string path, string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
            try
            {
                Child file = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
                Versions versions = getVersionHistory(driveid, siteid, path, token, siteweburl, driveweburl);
                if (file != null && versions != null && versions.value != null && versions.value.Length > 1)
                {
                    Version versionToRestoreFrom = versions.value[1];

                    string url = string.Format("/sites/{0}/drives/{3}/items/{1}/versions/{2}/restoreVersion", siteid, file.id, versionToRestoreFrom.id, driveid);
                    RestRequest request = new RestRequest(url, Method.POST);
                    Logger.WriteStringLog("Request:" + url + request.Method + " ");
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    // The POST carries no body, so the length is set to zero explicitly.
                    request.AddHeader("Content-Length", "0");
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("restoreLastVersion:Response" + response.Content);
                    // Handle error response
                    JToken t;
                    if (response != null && !string.IsNullOrEmpty(response.Content) && JObject.Parse(response.Content).TryGetValue("error", out t))
                    {
                        return false;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }

            return false;
        }
        /// <summary>
        /// Looks up the remote folder and calls addAnewFolder only when the lookup reports isFile
        /// as false. For a path that is already a folder, that call finds every segment and returns
        /// the folder. A null lookup result throws here.
        /// </summary>
        public static Child uploadFolder(string path, string pathToUpload, string driveid, string siteid, string token, string siteweburl, string driveweburl)
        {
            Child folder = GetItemId(driveid, pathToUpload, siteid, token, siteweburl, driveweburl);
            if (folder.isFile == false)
            {
                folder = addAnewFolder(driveid, siteid, pathToUpload, token, siteweburl, driveweburl);
            }
            return folder;
        }
        /// <summary>
        /// Makes filespec relative to folder through Uri.MakeRelativeUri and returns it with
        /// backslashes and unescaped characters. "C:\base\sub\a.txt" against "C:\base" gives
        /// "sub\a.txt". Text up to the last "..\" is cut off, so "C:\other\x" gives "other\x", and
        /// "C:\base" against itself, once the slash is added, gives "base".
        /// </summary>
        public static string GetRelativePath(string filespec, string folder)
        {
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            string filepath = Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));

            int pos = filepath.LastIndexOf("..\\", StringComparison.Ordinal);
            if (pos != -1)
            {
                filepath = filepath.Substring(pos + 3);

            }
            return filepath;
        }


        private static void WalkDirectoryTree(string root, string driveid, string siteid, string token, string pathToUpload, string path, string basePath, string siteweburl, string driveweburl)
        {
            Stack<string> dirs = new Stack<string>();
            dirs.Push(root);
            while (dirs.Count > 0)
            {
                string currentDir = dirs.Pop();

                var parentFileInfo = new DirectoryInfo(currentDir);
                string parentUrl = GetRelativePath(parentFileInfo.FullName, basePath);
                parentUrl = parentUrl.Replace("\\", "/");
                parentUrl = pathToUpload + "/" + parentUrl;
                GetItemId(driveid, parentUrl, siteid, token, siteweburl, driveweburl);
                uploadFolder(parentFileInfo.FullName, parentUrl, driveid, siteid, token, siteweburl, driveweburl);


                string[] subDirs = null;
                try
                {
                    subDirs = System.IO.Directory.GetDirectories(currentDir);
                }

                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.WriteLine(e.Message);
                }



                string[] files = null;
                try
                {
                    files = System.IO.Directory.GetFiles(currentDir);
                }

                catch (Exception e)
                {
                    Logger.ErrorRoutine(e);
                    Console.WriteLine(e.Message);
                }
                // If GetFiles failed, files is null and this foreach throws, which ends the
                // walk. The same applies to subDirs further below.
                foreach (string file in files)
                {
                    // Each file has its own try, so one failed upload is logged and the rest of
                    // the folder still goes up.
                    try
                    {
                        var fileInfo = new FileInfo(file);

                        string parent = Path.GetDirectoryName(fileInfo.FullName);
                        // Still uses backslashes at this point; uploadSimpleFileImpl turns them
                        // into forward slashes.
                        string actualPath = pathToUpload + "/" + GetRelativePath(parent, basePath);

                        string prefix = GetRelativePath(fileInfo.FullName, basePath);
                        prefix = prefix.Replace("\\", "/");
                        prefix = pathToUpload + "/" + prefix;
                        GetItemId(driveid, prefix, siteid, token, siteweburl, driveweburl);
                        Logger.WriteStringLog("WalkDirectoryTree:" + fileInfo.FullName + " " + prefix + " " + driveid + " " + siteid + " " + actualPath + " " + basePath);
                        uploadSimpleFileImpl(fileInfo.FullName, prefix, driveid, siteid, token, actualPath, siteweburl, driveweburl);

                    }
                    catch (Exception e)
                    {
                        Logger.ErrorRoutine(e);
                        Console.WriteLine(e.Message);
                    }
                }

                foreach (string str in subDirs)
                    dirs.Push(str);
            }
        }
        /// <summary>
        /// Downloads a drive file, or every file below a drive folder, under pathToDownload. Each
        /// file is placed by its own folderPath within the drive, not relative to the folder that
        /// was asked for: pathToDownload "C:\dl", folderPath "\A\B" and name "x.txt" give
        /// "C:\dl\A\B\x.txt". Subfolders are handled by recursing on their serverRelativeURL. An
        /// empty folder yields no array and the loop throws into the catch, so nothing is written.
        /// </summary>
        public static void downloadSimpleFile(string path, string pathToDownload, string driveid, string siteid, string token , string siteweburl, string driveweburl)
        {
            try
            {
                path = path.Replace("\\", "/");
                Child child = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
                if (child != null && child.isFile == true)
                {
                    string folderToCreateLocal = pathToDownload + child.folderPath;
                    folderToCreateLocal = folderToCreateLocal.Replace("/", "\\");
                    string fileToCreateLocal = (folderToCreateLocal + "\\" + child.file.filename).Replace("/", "\\");
                    // A name or folder path containing ".." could resolve outside the download
                    // folder. Such items are skipped before any directory is created.
                    if (!IsInsideFolder(pathToDownload, fileToCreateLocal))
                    {
                        Logger.WriteStringLog("downloadSimpleFile:skipping item outside download folder " + fileToCreateLocal);
                        return;
                    }
                    System.IO.Directory.CreateDirectory(folderToCreateLocal);
                    folderToCreateLocal = fileToCreateLocal;
                    downloadSimpleFileImpld(child.downloadUrl, folderToCreateLocal, driveid, siteid, token, child, siteweburl, driveweburl);
                }
                else if (child != null && child.isFile != true)
                {
                    Child[] arrChild = getChildrenByIdImpl(child.id, siteid, token, driveid, siteweburl, driveweburl);
                                          
                        foreach (var item in arrChild)

                    {
                       
                        if (item != null && item.isFile == true)
                        {
                            string folderToCreateLocal = pathToDownload + item.folderPath;
                            folderToCreateLocal = folderToCreateLocal.Replace("/", "\\");
                            string fileToCreateLocal = (folderToCreateLocal + "\\" + item.file.filename).Replace("/", "\\");
                            if (!IsInsideFolder(pathToDownload, fileToCreateLocal))
                            {
                                Logger.WriteStringLog("downloadSimpleFile:skipping item outside download folder " + fileToCreateLocal);
                                continue;
                            }
                            System.IO.Directory.CreateDirectory(folderToCreateLocal);
                            folderToCreateLocal = fileToCreateLocal;
                            downloadSimpleFileImpld(item.downloadUrl, folderToCreateLocal, driveid, siteid, token, item, siteweburl, driveweburl);
                        }else
                        {
                            downloadSimpleFile(item.serverRelativeURL, pathToDownload, driveid, siteid, token, siteweburl, driveweburl);
                        }

                    }

                }


            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test, so "C:\dl\..\x" becomes
        /// "C:\x" and fails against "C:\dl\". The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            // An empty base resolves to the root of the current drive. A trailing separator is
            // added so that "C:\dl" does not also match "C:\dl2".
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "\\" : baseFolder.Replace("/", "\\"));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// With a download URL, the content is fetched from it. Without one, that null url is
        /// passed to Utils.WriteTextAsync together with the target path.
        /// </summary>
        public static void downloadSimpleFileImpld(string url, string pathToDownload, string driveid, string siteid, string token, Child parentid, string siteweburl, string driveweburl)
        {
            if (url != null)
            {
                Utils.downladFileFromURL(url, pathToDownload);
            }
            else
            {
                Utils.WriteTextAsync(url, pathToDownload);
                
             
            }


        }

        /// <summary>
        /// Deletes the item at the path. It returns true only for a 204 reply without an error
        /// object, and false for a missing item, an error body or any exception.
        /// </summary>
        public static bool deleteAFile(string driveid, string siteid, string path, string token, string siteweburl, string driveweburl)
        {
            try
            {
                Logger.WriteStringLog("deleteAFile:" + driveid + " " + path);
                 
                    Child item = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
                // item is dereferenced here before the null check below, so a null lookup
                // result throws and is caught.
                Logger.WriteStringLog("deleteAFile:" + driveid + " " + item.id);
                if (item != null)
                    {
                        Logger.WriteStringLog("deleteAFile:parent id is not null");
                        string requestpath = string.Format("/sites/{0}/drives/{2}/items/{1}", siteid, item.id, driveid);
                        RestRequest request = new RestRequest(requestpath, Method.DELETE);
                        Logger.WriteStringLog("Request:" + requestpath + request.Method + " ");
                        request = SharePointContextUser.AddHeaderValus(request, token);
                        IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                        Logger.WriteStringLog("deleteAFile:Response" + response.Content);
                        JToken t;
                        if(response != null && !string.IsNullOrEmpty(response.Content) && JObject.Parse(response.Content).TryGetValue("error", out t))
                        {
                            return false;
                        }else if(response.StatusCode.Equals(HttpStatusCode.NoContent))
                        {
                            return true;
                        }else
                        {
                            return false;
                        }

                    }

                }
            
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Checks the item at the path in with the given comment. The comment is JSON-escaped, so
        /// say "hi" is sent as {"comment": "say \"hi\""}. It returns true only for a 204 reply
        /// without an error object.
        /// </summary>
        public static bool checkIn(string driveid, string siteid, string path, string comment, string token, string siteweburl, string driveweburl)
        {
            try
            {
                Logger.WriteStringLog("checkIn:" + driveid + " " + path + " " + siteid + "  ");
                Child item = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
                Logger.WriteStringLog("checkIn:" + driveid + " " + path + " " + siteid + "  ");
                if (item != null)
                    {

                    string url = string.Format("/sites/{0}/drives/{2}/items/{1}/checkin", siteid, item.id, driveid);
                    RestRequest request = new RestRequest(url, Method.POST);
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    Logger.WriteStringLog("Request:" + url + request.Method + " ");
                    string body = "{ " + "\"comment\"" + ":" + " " + JsonConvert.ToString(comment) + "}";
                    request.AddParameter("application/json", body, ParameterType.RequestBody);
                    IRestResponse response = SharePointContextUser.Login2(token).Execute(request);
                    Logger.WriteStringLog("checkIn:Response" + response.Content);

                    // Handle error response
                    JToken t;
                    if (response != null && !string.IsNullOrEmpty(response.Content) && JObject.Parse(response.Content).TryGetValue("error", out t))
                    {
                        return false;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                    }

               
            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);

            }
            return false;
        }


        /// <summary>
        /// Undoes a checkout by checking the item in and then restoring the version before that
        /// check-in, so the content returns to its state before the checkout. It returns true only
        /// if both steps succeed. The comment is a fixed text plus a timestamp whose hours are on a
        /// 12-hour clock without an AM/PM marker.
        /// </summary>
        public static bool discardCheckOut(string driveid, string siteid, string path, string token, string siteweburl, string driveweburl)
        {
            Child child = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
            Logger.WriteStringLog("discardCheckOut:" + driveid + " " + path + " " + siteid + "  ");
            if (child != null)
            {
                string comment = "Checkin to cancel checkout/Enregistrement pour annuler la commande/Einchecken, um das Auschecken abzubrechen/チェックインをキャンセルするには、チェックインしてください" + DateTime.Now.ToString("yyyy, MM, dd, hh, mm, ss");
                // checkIn and restoreLastVersion each look the path up again, so the child fetched
                // above only guards against a null lookup.
                bool isCheckedIn = checkIn(driveid, siteid, path, comment, token, siteweburl, driveweburl);
                if (isCheckedIn)
                {

                    if (SharePointOperstions.restoreLastVersion(path, driveid, siteid, token, siteweburl, driveweburl))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                
            }
            return false;

        }

        /// <summary>
        /// Checks the item at the path out. This URL has no /sites prefix and addresses the drive
        /// directly. It returns true only for a 204 reply without an error object.
        /// </summary>
        public static bool checkOut(string driveid, string siteid, string path, string token, string siteweburl, string driveweburl)
        {
            try
            {
                Logger.WriteStringLog("checkOut:" + driveid + " " + siteid + "  " + path);
                Child item = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
                if (item != null)
                {
                    string url = string.Format( "/drives/{0}/items/{1}/checkout", driveid, item.id);
                    RestRequest request = new RestRequest(url, Method.POST);
                    Logger.WriteStringLog("Request:" + url + request.Method + " ");
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    IRestResponse response = SharePointContextUser.Login2(token).Execute(request);
                    Logger.WriteStringLog("checkOut:Response" + response.Content);
                    // Handle error response
                    JToken t;
                    if (response != null && !string.IsNullOrEmpty(response.Content) && JObject.Parse(response.Content).TryGetValue("error", out t))
                    {
                        return false;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends one chunk of version requests as a single $batch POST and returns the parsed
        /// responses. An empty chunk returns null without a request, and so does any failure.
        /// getVersionHistoryBulkHistory runs it on worker threads.
        /// </summary>
        public static BulkResponsePOJOList getVersionHistoryBulkImpl(string token, string driveid, string siteid , BulkRequestPOJO[] chunks)
        {
            try
            {
                BulkRequestPOJOList requestList = new BulkRequestPOJOList();
                BulkResponsePOJOList finalresponse = new BulkResponsePOJOList();
                requestList.requests = chunks;



                if (requestList.requests.Length != 0)
                {
                    string s = new JavaScriptSerializer().Serialize(requestList);
                    Logger.WriteStringLog("getVersionHistoryBulkHistory: chunk" + driveid + " "+ s + " " + siteid + "  ");
                    var request = new RestRequest("/$batch", Method.POST);
                    Logger.WriteStringLog("Request:" + s + request.Method + " ");
                    request = SharePointContextUser.AddHeaderValus(request, token);
                    request.RequestFormat = DataFormat.Json;
                    request.AddParameter("application/json", s, ParameterType.RequestBody);
                    IRestResponse response = SharePointContextUser.Login(token).Execute(request);
                    Logger.WriteStringLog("getVersionHistoryBulkHistory:Response chunk" + response.Content);
                    var json = JsonConvert.DeserializeObject<BulkResponsePOJOList>(response.Content);
                    return json;
                }


            }
            catch (Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return null;
        }


        /// <summary>
        /// Fetches the version list of every child through $batch. The chunks of 15 run on one
        /// thread each, and their results are mapped back to the children by request id. Returns
        /// the same Children object, or null for empty input or on any failure.
        /// </summary>
        public static Children getVersionHistoryBulkHistory(Children allchildren, string token, string driveid, string siteid, string siteweburl, string driveweburl)
        {
            Logger.WriteStringLog("getVersionHistoryBulkHistory:" + driveid + "  " + siteid + "  ");

            try
            {
                if (allchildren != null && allchildren.value.Length != 0)
                {
                    List<BulkRequestPOJO[]> finalchunks = new List<BulkRequestPOJO[]>();
                    BulkRequestPOJOList requestList = new BulkRequestPOJOList();
                    List<BulkResponsePOJO> finalResponseAsList = new List<BulkResponsePOJO>();
                    requestList.requests = new BulkRequestPOJO[allchildren.value.Length];
                    for (int i = 0; i < allchildren.value.Length; i++)
                    {
                        BulkRequestPOJO request = new BulkRequestPOJO();
                        request.id = (i + 1) + "";
                        request.method = BulkRequestPOJO.getRequestType(BulkRequestPOJO.RequestTypes.GET);
                        request.headers = SharePointContextUser.AddHeaderValusJSON(token);
                        request.url = string.Format("/sites/{0}/drives/{2}/items/{1}/versions", siteid,allchildren.value[i].id,driveid);
                        requestList.requests[i] = request;
                    }
                    // Same inclusive grouping as in the checkout batch. Here a trailing empty
                    // group produces a null response, and the loop below skips it.
                    for (int i = 0; i <= requestList.requests.Length; i = i + 15)
                    {
                        finalchunks.Add(requestList.requests.Skip(i).Take(15).ToArray());
                    }


                    //Multithreded approach
                    List<Thread> threads = new List<Thread>();
                    List<BulkResponsePOJOList> responses = new List<BulkResponsePOJOList>();
                    foreach(BulkRequestPOJO[] chunks in finalchunks)
                    {
                        
                        // The foreach variable is scoped to each iteration, so every thread's
                        // lambda captures its own chunk.
                        Thread t = new Thread(()=> {
                            BulkResponsePOJOList currentresponse = getVersionHistoryBulkImpl(token,driveid,siteid,chunks);
                            // Several threads add to the list at once, so each add is locked on
                            // the list itself.
                            lock (responses)
                            {
                                responses.Add(currentresponse);
                            }
                        });
                        t.Start();
                        threads.Add(t);
                    }
                    
                    // All threads are joined before any result is read, so responses is complete
                    // and no longer shared.
                    foreach (Thread t in threads)
                    {
                        t.Join();
                    }


                    foreach (BulkResponsePOJOList response in responses)
                    {
                        for (int j = 0; response != null && response.responses != null && j < response.responses.Length; j++)
                        {
                            finalResponseAsList.Add(response.responses[j]);


                        }


                        // Walks every response collected so far and maps each back by its id: "3"
                        // becomes index 2. The versions of each child are stored on that child.
                        for (int i = 0; i < finalResponseAsList.Count; i++)
                        {
                            int actualIndex = int.Parse(finalResponseAsList[i].id);
                            actualIndex--;

                            // A folder's versions request answers with an error body that has no value.
                            var versionString = finalResponseAsList[i].body["value"]?.ToString();
                            Versions versions = new Versions();

                // An empty array means the item has no versions; it gets an empty Versions just as
                // a missing value does.
                if (!string.IsNullOrEmpty(versionString) && versionString != "[]")
                {
                                List<Version> listVersion = JsonConvert.DeserializeObject<List<Version>>(versionString);
                                versions.value = listVersion.ToArray();
                                allchildren.value[actualIndex].versions = versions;
                            }
                            else
                            {
                                allchildren.value[actualIndex].versions = new Versions();
                            }





                        }
                    }

                    return allchildren;
                }

            }catch(Exception e)
            {
                Logger.ErrorRoutine(e);
                Console.WriteLine(e.Message);
            }
            return null;
        }
            
        /// <summary>
        /// Resolves the path with GetItemId, which also sends a checkout request, and then reads
        /// the item's versions. Returns null when the lookup returns null. A failed versions
        /// request or unparsable body is not caught here.
        /// </summary>
        public static Versions getVersionHistory(string driveid, string siteid, string path, string token, string siteweburl, string driveweburl)
        {
            Logger.WriteStringLog("getVersionHistory:"+ driveid + " " + path + " " + siteid + "  ");
            Child item = GetItemId(driveid, path, siteid, token, siteweburl, driveweburl);
            if (item != null)
            {

                string requestpath = string.Format("/sites/{0}/drives/{2}/items/{1}/versions", siteid, item.id, driveid);
                RestRequest request = new RestRequest(requestpath, Method.GET);
                request = SharePointContextUser.AddHeaderValus(request, token);
                Logger.WriteStringLog("Request:" + requestpath + request.Method + " ");
                IRestResponse response = SharePointContextUser.Login2(token).Execute(request);
                Logger.WriteStringLog("getVersionHistory:Response" + response.Content);
                return JsonConvert.DeserializeObject<Versions>(response.Content);

            }
            return null;
        }
        
    }

}
