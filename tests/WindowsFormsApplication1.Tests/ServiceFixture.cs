using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GraphStub;
using Newtonsoft.Json.Linq;
using SharePointOnlineConnector;
using SharePointPOC.Controllers;
using WindowsFormsApplication1.Beans;

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// The Graph stand-in on a free port of 127.0.0.1, the settings pointing at it, and the token,
    /// site and "Documents" drive that the host application would hand to every call.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string SiteUrl = "https://contoso.sharepoint.example/sites/site1/";
        public readonly GraphServer Server;
        public readonly string Work = Path.Combine(Path.GetTempPath(), "sp-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Token, SiteId, DriveId, DriveUrl;

        public ServiceFixture()
        {
            // A page size of 2 makes any listing of more than two entries span several pages, so
            // the tests go through the connector's paging.
            Server = new GraphServer(FreePort(), new StubUser { Id = "user-7", DisplayName = "Test User", PrincipalName = "test.user@contoso.example" }, 2);
            // Two libraries, so the lookup by name has to pick "Documents" rather than the first
            // one.
            Server.AddSite("contoso.sharepoint.example/sites/site1", new[] { "Reports", "Documents" });
            Server.Start();

            Directory.CreateDirectory(Work);
            // These settings are static, so every test in the process uses this server and these
            // files.
            Logger.strLogFilePath = Work + "\\log.txt";
            Globals.SHAREPOINTSITEAPI = Server.BaseUrl + "/v1.0";
            Globals.AUTHORIZEURL = Server.BaseUrl + "/authorize";
            Globals.TOKENURL = Server.BaseUrl + "/token";
            Globals.CLIENTID = "test-client";
            Globals.REDIRECTURI = Server.BaseUrl + "/signed-in";
            Globals.filename = Path.Combine(Work, "folders.xml");

            // getAccessToken returns JSON, and only its "token" field is kept here.
            Token = (string)JObject.Parse(SharePointOperstions.getAccessToken(SiteUrl))["token"];
            SiteId = SharePointOperstions.tokenSiteRoot(SiteUrl, Token);
            JObject drive = JObject.Parse(SharePointOperstions.getAllDrives(Token, SiteId, "Documents"));
            DriveId = (string)drive["id"];
            DriveUrl = (string)drive["webUrl"];
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system choose an unused port; the listener is stopped
            // again so the server can bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Writes a local file under a new folder and returns its full path.
        /// </summary>
        public string LocalFile(string relativePath, string content)
        {
            // A new folder per call keeps files of the same name from different tests apart;
            // relativePath may hold subfolders, which the next line creates.
            string path = Path.Combine(Work, Guid.NewGuid().ToString("N"), relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Upload(string localPath, string pathToUpload)
        {
            // The file's own folder is the base, so only its name is added under pathToUpload:
            // "deep.txt" uploaded to "co/x/y" lands at "co/x/y/deep.txt".
            SharePointOperstions.uploadSimpleFile(localPath, Path.GetDirectoryName(localPath), pathToUpload, DriveId, SiteId, Token, SiteUrl, DriveUrl);
        }

        public Child Item(string path)
        {
            // The tests expect a path that does not exist to give a Child whose id is null, not a
            // null Child.
            return SharePointOperstions.GetItemId(DriveId, path, SiteId, Token, SiteUrl, DriveUrl);
        }

        public string Content(string path)
        {
            using (WebClient client = new WebClient())
            {
                // The content is fetched from the item's downloadUrl, so this also checks that the
                // link the service returns works.
                return client.DownloadString(Item(path).downloadUrl);
            }
        }

        public static string Console(Action action)
        {
            // Console.Out is process-wide, so anything written during the action from elsewhere is
            // captured too; the original writer is put back in finally even when the action
            // throws.
            TextWriter original = System.Console.Out;
            StringWriter captured = new StringWriter();
            System.Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(original);
            }
            return captured.ToString();
        }

        public void Dispose()
        {
            // The server is stopped before the folder that held the log and index files is
            // deleted.
            Server.Stop();
            Directory.Delete(Work, true);
        }
    }
}
