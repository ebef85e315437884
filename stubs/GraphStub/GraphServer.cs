// Stand-in for the Microsoft Graph service (v1.0 and beta paths), its sign-in service (authorize
// and token endpoints) and a site's own REST API, for runs and tests of this project on
// 127.0.0.1. It is not the real service: it keeps its sites, files, versions, check-outs and
// tokens in memory, answers only the calls that SharePointOperstions makes, and signs in the one
// user of its command line without a page or a password. A list item's id is its drive item's id.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphStub
{
    public class StubUser
    {
        public string Id;
        public string DisplayName;
        public string PrincipalName;
    }

    public class StubResponse
    {
        public int Status;
        public JToken Json;
        public byte[] Bytes;
        public string Location;
    }

    public class GraphServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly StubUser user;
        private readonly int pageSize;
        private readonly List<Site> sites = new List<Site>();
        private readonly Dictionary<string, DriveItem> items = new Dictionary<string, DriveItem>();
        private readonly Dictionary<string, string[]> codes = new Dictionary<string, string[]>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();
        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly Dictionary<string, Tuple<DriveItem, MemoryStream>> sessions = new Dictionary<string, Tuple<DriveItem, MemoryStream>>();

        public readonly string BaseUrl;

        public GraphServer(int port, StubUser user, int pageSize)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            this.user = user;
            this.pageSize = pageSize;
        }

        /// <summary>
        /// Adds a site given as host/path, with one empty document library per name.
        /// </summary>
        public Site AddSite(string hostAndPath, IEnumerable<string> libraries)
        {
            int slash = hostAndPath.IndexOf('/');
            Site site = new Site { Host = hostAndPath.Substring(0, slash), Path = hostAndPath.Substring(slash).TrimEnd('/') };
            foreach (string name in libraries)
            {
                Drive drive = new Drive { Name = name, Site = site };
                drive.Root = new DriveItem { Name = "root", IsFolder = true, Drive = drive };
                items[drive.Root.Id] = drive.Root;
                site.Drives.Add(drive);
            }
            sites.Add(site);
            return site;
        }

        public void Start()
        {
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            StubResponse answer;
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // The raw address keeps escaped slashes in names as the client sent them.
                string[] url = context.Request.RawUrl.Split(new[] { '?' }, 2);
                lock (sync)
                {
                    answer = Handle(context.Request.HttpMethod, url[0], url.Length > 1 ? url[1] : "", context.Request.Headers, body.ToArray());
                }
            }
            catch (Exception e)
            {
                answer = Error(500, "generalException", e.Message);
            }
            HttpListenerResponse response = context.Response;
            response.StatusCode = answer.Status;
            if (answer.Location != null)
            {
                response.RedirectLocation = answer.Location;
            }
            byte[] bytes = answer.Bytes ?? new byte[0];
            if (answer.Json != null)
            {
                response.ContentType = "application/json";
                bytes = Encoding.UTF8.GetBytes(answer.Json.ToString(Formatting.None));
            }
            else if (answer.Bytes != null)
            {
                response.ContentType = "application/octet-stream";
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private StubResponse Handle(string method, string path, string query, NameValueCollection headers, byte[] body)
        {
            if (path == "/authorize" && method == "GET")
            {
                return Authorize(HttpUtility.ParseQueryString(query));
            }
            if (path == "/token" && method == "POST")
            {
                return Token(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
            }
            // The download address needs no token and works for as long as the file exists.
            // Graph's download URLs are also pre-authenticated, but they expire after a short
            // time.
            if (path.StartsWith("/download/") && method == "GET")
            {
                DriveItem file;
                return items.TryGetValue(path.Substring(10), out file) && !file.IsFolder
                    ? new StubResponse { Status = 200, Bytes = file.Content } : NotFound();
            }
            if (path.StartsWith("/upload/") && method == "PUT")
            {
                return UploadRange(path.Substring(8), headers["Content-Range"], body);
            }
            string authorization = (headers["Authorization"] ?? "").Split(',')[0].Trim();
            // Every access token that Token issues stays valid for the life of the server, because
            // the expires_in it reports is never checked. The real service rejects expired tokens.
            if (!authorization.StartsWith("Bearer ") || !accessTokens.Contains(authorization.Substring(7)))
            {
                return Error(401, "InvalidAuthenticationToken", "Access token is empty or not valid.");
            }
            path = Uri.UnescapeDataString(path);
            Match m = Regex.Match(path, @"/_api/Web/GetFileByServerRelativeUrl\('(.*)'\)/CheckedOutByUser/LoginName$");
            if (m.Success && method == "GET")
            {
                return CheckedOutByUser(m.Groups[1].Value);
            }
            m = Regex.Match(path, @"^/(v1\.0|beta)(/.*)$");
            return m.Success ? Graph(method, m.Groups[1].Value, m.Groups[2].Value, HttpUtility.ParseQueryString(query), body) : NotFound();
        }

        private StubResponse Authorize(NameValueCollection query)
        {
            string client = query["client_id"], redirect = query["redirect_uri"];
            if (query["response_type"] != "code" || string.IsNullOrEmpty(client) || string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(query["resource"]))
            {
                return new StubResponse { Status = 400, Json = new JObject { ["error"] = "invalid_request", ["error_description"] = "response_type=code, client_id, redirect_uri and resource are required." } };
            }
            string code = Guid.NewGuid().ToString("N");
            codes[code] = new[] { client, redirect };
            return new StubResponse { Status = 302, Location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code };
        }

        private StubResponse Token(NameValueCollection form)
        {
            string[] grant;
            string code = form["code"] ?? "", refresh = form["refresh_token"] ?? "";
            bool granted = false;
            if (form["grant_type"] == "authorization_code" && codes.TryGetValue(code, out grant) && grant[0] == form["client_id"] && grant[1] == form["redirect_uri"])
            {
                granted = codes.Remove(code);
            }
            else if (form["grant_type"] == "refresh_token")
            {
                granted = refreshTokens.Remove(refresh);
            }
            if (!granted)
            {
                return new StubResponse { Status = 400, Json = new JObject { ["error"] = "invalid_grant", ["error_description"] = "The code or refresh token is not valid." } };
            }
            string access = Guid.NewGuid().ToString("N"), next = Guid.NewGuid().ToString("N");
            accessTokens.Add(access);
            refreshTokens.Add(next);
            // Tokens here are random hex strings, not the signed JWTs the real token endpoint
            // issues, so no claims can be read from them.
            return Ok(new JObject { ["access_token"] = access, ["refresh_token"] = next, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
        }

        private StubResponse Graph(string method, string version, string path, NameValueCollection query, byte[] body)
        {
            if (path == "/$batch" && method == "POST")
            {
                return Batch(version, body);
            }
            if (path == "/me" && method == "GET")
            {
                return Ok(new JObject { ["id"] = user.Id, ["displayName"] = user.DisplayName, ["userPrincipalName"] = user.PrincipalName });
            }
            Match m = Regex.Match(path, @"^/sites/([^/:]+):(/.*)$");
            if (m.Success && method == "GET")
            {
                Site found = sites.FirstOrDefault(s => s.Host.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                    && s.Path.Equals(m.Groups[2].Value.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
                return found == null ? NotFound() : Ok(SiteJson(found));
            }
            m = Regex.Match(path, @"^(?:/sites/([^/]+))?/drives/([^/]+)(.*)$");
            if (m.Success)
            {
                Drive drive = sites.SelectMany(s => s.Drives).FirstOrDefault(d => d.Id == m.Groups[2].Value
                    && (!m.Groups[1].Success || d.Site.Id == m.Groups[1].Value));
                return drive == null ? NotFound() : DriveCall(method, drive, m.Groups[3].Value, body);
            }
            m = Regex.Match(path, @"^/sites/([^/]+)(.*)$");
            Site site = m.Success ? sites.FirstOrDefault(s => s.Id == m.Groups[1].Value) : null;
            if (site == null)
            {
                return NotFound();
            }
            string rest = m.Groups[2].Value;
            if (rest == "" && method == "GET")
            {
                return Ok(SiteJson(site));
            }
            if (rest == "/lists" && method == "GET")
            {
                return Ok(new JObject { ["value"] = new JArray(site.Drives.Select(d => new JObject { ["id"] = d.ListId, ["displayName"] = d.Name })) });
            }
            if (rest == "/drives" && method == "GET")
            {
                return Ok(new JObject { ["value"] = new JArray(site.Drives.Select(d => new JObject { ["id"] = d.Id, ["name"] = d.Name, ["webUrl"] = d.WebUrl })) });
            }
            m = Regex.Match(rest, @"^/lists/([^/]+)/items(?:/([^/]+)(/fields)?)?$");
            Drive list = m.Success ? site.Drives.FirstOrDefault(d => d.ListId == m.Groups[1].Value) : null;
            if (list == null)
            {
                return NotFound();
            }
            if (!m.Groups[2].Success && method == "GET")
            {
                List<DriveItem> all = list.Root.Descendants().ToList();
                int skip = int.Parse(query["$skiptoken"] ?? "0");
                JObject page = new JObject { ["value"] = new JArray(all.Skip(skip).Take(pageSize).Select(ListItemJson)) };
                if (skip + pageSize < all.Count)
                {
                    // The skip token here is a plain item offset, whereas Graph's is an opaque
                    // value that must be passed back unchanged.
                    page["@odata.nextLink"] = BaseUrl + "/" + version + "/sites/" + site.Id + "/lists/" + list.ListId + "/items?expand=fields&$skiptoken=" + (skip + pageSize);
                }
                return Ok(page);
            }
            DriveItem listItem;
            if (!m.Groups[2].Success || !items.TryGetValue(m.Groups[2].Value, out listItem) || listItem.Drive != list)
            {
                return NotFound();
            }
            if (!m.Groups[3].Success && method == "GET")
            {
                return Ok(ListItemJson(listItem));
            }
            if (m.Groups[3].Success && method == "PATCH")
            {
                JObject fields;
                try
                {
                    fields = JObject.Parse(Encoding.UTF8.GetString(body));
                }
                catch (JsonException)
                {
                    return Error(400, "invalidRequest", "The body is not JSON.");
                }
                // Any field names are merged in without checking them against the list's columns,
                // whereas Graph rejects fields the list does not define.
                listItem.Fields.Merge(fields);
                return Ok(ListItemJson(listItem)["fields"]);
            }
            return NotFound();
        }

        /// <summary>
        /// The query string never reaches this method, so $select is ignored and every item carries
        /// all its properties. Graph returns only the selected ones.
        /// </summary>
        private StubResponse DriveCall(string method, Drive drive, string rest, byte[] body)
        {
            if (rest.StartsWith("/root:") && method == "GET")
            {
                DriveItem found = ItemByPath(drive, rest.Substring(6));
                return found == null ? NotFound() : Ok(ItemJson(found));
            }
            DriveItem item = drive.Root;
            Match m = Regex.Match(rest, @"^/items/([^/:]+)(.*)$");
            if (m.Success)
            {
                if (!items.TryGetValue(m.Groups[1].Value, out item) || item.Drive != drive)
                {
                    return NotFound();
                }
                rest = m.Groups[2].Value;
            }
            else if (rest.StartsWith("/root"))
            {
                rest = rest.Substring(5);
            }
            else
            {
                return NotFound();
            }

            if (rest == "" && method == "GET")
            {
                return Ok(ItemJson(item));
            }
            if (rest == "" && method == "DELETE" && item.Parent != null)
            {
                item.Parent.Children.Remove(item);
                foreach (DriveItem gone in new[] { item }.Concat(item.Descendants()))
                {
                    items.Remove(gone.Id);
                }
                return new StubResponse { Status = 204 };
            }
            if (rest == "/children" && item.IsFolder && method == "GET")
            {
                return Ok(new JObject { ["value"] = new JArray(item.Children.Select(ItemJson)) });
            }
            if (rest == "/children" && item.IsFolder && method == "POST")
            {
                JObject request = JObject.Parse(Encoding.UTF8.GetString(body));
                string name = (string)request["name"];
                if (item.Children.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    // Only rename avoids the 409 here. Graph also accepts replace, which this stub
                    // treats as a conflict.
                    if ((string)request["@microsoft.graph.conflictBehavior"] != "rename")
                    {
                        return Error(409, "nameAlreadyExists", "An item with the name " + name + " already exists.");
                    }
                    int n = 1;
                    while (item.Children.Any(c => c.Name.Equals(name + " " + n, StringComparison.OrdinalIgnoreCase)))
                    {
                        n++;
                    }
                    name = name + " " + n;
                }
                DriveItem folder = Add(item, name, true);
                return new StubResponse { Status = 201, Json = ItemJson(folder) };
            }
            m = Regex.Match(rest, @"^:/(.+):/content$");
            if (m.Success && item.IsFolder && method == "PUT")
            {
                DriveItem existing = item.Children.FirstOrDefault(c => c.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (existing != null && !existing.IsFolder)
                {
                    Upload(existing, body);
                    return Ok(ItemJson(existing));
                }
                DriveItem file = Add(item, m.Groups[1].Value, false);
                file.AddVersion(body);
                return new StubResponse { Status = 201, Json = ItemJson(file) };
            }
            if (item.IsFolder)
            {
                return Error(400, "invalidRequest", "The item is a folder.");
            }
            if (rest == "/createUploadSession" && method == "POST")
            {
                string session = Guid.NewGuid().ToString("N");
                sessions[session] = Tuple.Create(item, new MemoryStream());
                // The expiration reported here is never enforced, whereas real upload sessions
                // stop accepting ranges once they expire.
                return Ok(new JObject { ["uploadUrl"] = BaseUrl + "/upload/" + session, ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o") });
            }
            if (rest == "/checkout" && method == "POST")
            {
                item.CheckedOut = true;
                item.CheckedOutVersion = item.Versions.Last().Id;
                return new StubResponse { Status = 204 };
            }
            // The request body is ignored, so a check-in comment, which Graph accepts, is dropped.
            if (rest == "/checkin" && method == "POST")
            {
                if (!item.CheckedOut)
                {
                    return Error(400, "invalidRequest", "The file is not checked out.");
                }
                item.CheckedOut = false;
                item.AddVersion(item.Content);
                return new StubResponse { Status = 204 };
            }
            if (rest == "/versions" && method == "GET")
            {
                return Ok(new JObject { ["value"] = new JArray(item.Versions.AsEnumerable().Reverse().Select(v => new JObject
                {
                    ["id"] = v.Id,
                    ["lastModifiedBy"] = new JObject { ["user"] = new JObject { ["id"] = user.Id, ["displayName"] = user.DisplayName } },
                    ["lastModifiedDateTime"] = v.Modified.ToString("o"),
                    ["size"] = v.Content.Length
                })) });
            }
            m = Regex.Match(rest, @"^/versions/([^/]+)/restoreVersion$");
            FileVersion version = m.Success ? item.Versions.FirstOrDefault(v => v.Id == m.Groups[1].Value) : null;
            if (version != null && method == "POST")
            {
                item.AddVersion(version.Content);
                return new StubResponse { Status = 204 };
            }
            return NotFound();
        }

        private StubResponse UploadRange(string session, string contentRange, byte[] body)
        {
            Tuple<DriveItem, MemoryStream> upload;
            if (!sessions.TryGetValue(session, out upload))
            {
                return NotFound();
            }
            MemoryStream received = upload.Item2;
            Match m = Regex.Match(contentRange ?? "", @"^bytes (\d+)-(\d+)/(\d+)$");
            // Any range length is accepted as long as it starts at the bytes received so far.
            // Graph requires every range but the last to be a multiple of 320 KiB.
            if (!m.Success || long.Parse(m.Groups[1].Value) != received.Length || long.Parse(m.Groups[2].Value) - received.Length + 1 != body.Length)
            {
                return Error(416, "invalidRange", "The range does not follow the bytes received so far.");
            }
            received.Write(body, 0, body.Length);
            if (received.Length < long.Parse(m.Groups[3].Value))
            {
                return new StubResponse { Status = 202, Json = new JObject { ["nextExpectedRanges"] = new JArray(received.Length + "-") } };
            }
            sessions.Remove(session);
            Upload(upload.Item1, received.ToArray());
            return new StubResponse { Status = 201, Json = ItemJson(upload.Item1) };
        }

        private StubResponse Batch(string version, byte[] body)
        {
            JArray answers = new JArray();
            // There is no limit on the number of requests, unlike Graph's maximum of 20 per batch.
            // Each inner request runs with an empty body, and the answers keep request order and
            // carry no headers.
            foreach (JObject request in JObject.Parse(Encoding.UTF8.GetString(body))["requests"])
            {
                string[] url = ((string)request["url"]).Split(new[] { '?' }, 2);
                NameValueCollection headers = new NameValueCollection();
                foreach (JProperty header in (request["headers"] as JObject ?? new JObject()).Properties())
                {
                    headers[header.Name] = (string)header.Value;
                }
                StubResponse answer = Handle((string)request["method"], "/" + version + url[0], url.Length > 1 ? "?" + url[1] : "", headers, new byte[0]);
                answers.Add(new JObject { ["id"] = request["id"], ["status"] = answer.Status, ["body"] = answer.Json });
            }
            return Ok(new JObject { ["responses"] = answers });
        }

        private StubResponse CheckedOutByUser(string serverRelativeUrl)
        {
            foreach (Drive drive in sites.SelectMany(s => s.Drives))
            {
                string prefix = drive.Site.Path + "/" + drive.Name;
                if (serverRelativeUrl.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    DriveItem file = ItemByPath(drive, serverRelativeUrl.Substring(prefix.Length));
                    if (file != null && file.CheckedOut)
                    {
                        return Ok(new JObject { ["LoginName"] = user.PrincipalName });
                    }
                }
            }
            return Error(404, "notFound", "The file does not exist or is not checked out.");
        }

        private DriveItem Add(DriveItem parent, string name, bool isFolder)
        {
            DriveItem item = new DriveItem { Name = name, IsFolder = isFolder, Drive = parent.Drive, Parent = parent };
            parent.Children.Add(item);
            items[item.Id] = item;
            return item;
        }

        /// <summary>
        /// New content: only the working copy while the file is checked out, else a new version.
        /// </summary>
        private static void Upload(DriveItem file, byte[] content)
        {
            if (file.CheckedOut)
            {
                file.Content = content;
            }
            else
            {
                file.AddVersion(content);
            }
        }

        private static DriveItem ItemByPath(Drive drive, string path)
        {
            DriveItem item = drive.Root;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                item = item == null ? null : item.Children.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            return item;
        }

        private JObject SiteJson(Site site)
        {
            return new JObject { ["id"] = site.Id, ["name"] = site.Path.Substring(site.Path.LastIndexOf('/') + 1), ["webUrl"] = site.WebUrl };
        }

        private JObject ItemJson(DriveItem item)
        {
            JObject json = new JObject { ["id"] = item.Id, ["name"] = item.Name, ["webUrl"] = item.WebUrl };
            if (item.Parent != null)
            {
                json["parentReference"] = new JObject { ["id"] = item.Parent.Id, ["path"] = "/drive/root:" + item.Parent.Path };
            }
            if (item.IsFolder)
            {
                json["folder"] = new JObject { ["childCount"] = item.Children.Count };
                return json;
            }
            json["file"] = new JObject { ["mimeType"] = MimeMapping.GetMimeMapping(item.Name) };
            json["size"] = item.Content.Length;
            json["@microsoft.graph.downloadUrl"] = BaseUrl + "/download/" + item.Id;
            json["publication"] = new JObject
            {
                ["level"] = item.CheckedOut ? "checkout" : "published",
                ["versionId"] = item.CheckedOut ? item.CheckedOutVersion : item.Versions.Last().Id
            };
            return json;
        }

        private static JObject ListItemJson(DriveItem item)
        {
            JObject fields = (JObject)item.Fields.DeepClone();
            fields["LinkFilenameNoMenu"] = item.Name;
            return new JObject { ["id"] = item.Id, ["fields"] = fields };
        }

        private static StubResponse Ok(JToken json)
        {
            return new StubResponse { Status = 200, Json = json };
        }

        private static StubResponse NotFound()
        {
            return Error(404, "itemNotFound", "The resource could not be found.");
        }

        private static StubResponse Error(int status, string code, string message)
        {
            return new StubResponse { Status = status, Json = new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } } };
        }
    }
}
