using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharePointOnlineConnector;
using SharePointPOC.Controllers;
using WindowsFormsApplication1.Beans;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// xUnit builds one fixture for the whole class and disposes of it after the last test, so
        /// the server, token and drive are shared by every test here.
        /// </summary>
        private readonly ServiceFixture f;

        public ServiceTests(ServiceFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Listings come back as JSON with a "Value" array; First throws when no entry has the
        /// name, which fails the test.
        /// </summary>
        private JObject Folder(string json, string name)
        {
            return (JObject)JObject.Parse(json)["Value"].First(c => (string)c["name"] == name);
        }

        private string Start(string home, string tokenUrl)
        {
            // Runs the built program under mono from the test output folder; the path is quoted so
            // spaces in it survive.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsFormsApplication1.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // With XDG_CONFIG_HOME removed and HOME replaced, the program's per-user files, its
            // log among them, land under the given folder, where the test searches for them.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            start.EnvironmentVariables["HOME"] = home;
            // MONO_IOMAP=all makes mono map Windows-style paths, with backslashes and any letter
            // case, onto the file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["SHAREPOINT_DEBUG_LOG"] = "true";
            start.EnvironmentVariables["SHAREPOINT_API"] = Globals.SHAREPOINTSITEAPI;
            start.EnvironmentVariables["SHAREPOINT_AUTHORIZE_URL"] = Globals.AUTHORIZEURL;
            // The token URL comes in as an argument, so a test can point the program at a port
            // where nothing listens.
            start.EnvironmentVariables["SHAREPOINT_TOKEN_URL"] = tokenUrl;
            start.EnvironmentVariables["SHAREPOINT_CLIENT_ID"] = Globals.CLIENTID;
            start.EnvironmentVariables["SHAREPOINT_REDIRECT_URI"] = Globals.REDIRECTURI;
            using (Process program = Process.Start(start))
            {
                // All output is read before waiting for the exit, because waiting first could
                // block while the child fills the pipe.
                string printed = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                // The program must exit with 0 even when sign-in fails; it reports the reason on
                // its output instead.
                Assert.Equal(0, program.ExitCode);
                return printed;
            }
        }

        [Fact]
        public void StartSignsInForTheProgramsSiteOrPrintsWhyItCouldNot()
        {
            string home = Path.Combine(f.Work, "home");
            // A working sign-in prints nothing, and the log has to record the POST to the token
            // URL with status 200.
            Assert.Equal("", Start(home, Globals.TOKENURL).Trim());
            string log = File.ReadAllText(Directory.GetFiles(home, "FM_SPOnline_LogFile_*.txt", SearchOption.AllDirectories).Single());
            Assert.Contains("AuthToken:Request:" + Globals.TOKENURL + "POST Response status 200", log);

            // FreePort returns a port with no listener, so the connection is refused and the
            // printed reason must say so.
            Assert.Contains("refused", Start(Path.Combine(f.Work, "home2"), "http://127.0.0.1:" + ServiceFixture.FreePort() + "/token"));
        }

        [Fact]
        public void SignInGivesTokenWithExpiryOrEmptyWhenRefused()
        {
            JObject token = JObject.Parse(SharePointOperstions.getAccessToken(ServiceFixture.SiteUrl));
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The expiry is in Unix seconds; the range accepts 3500 to 3700 seconds after now, a
            // lifetime near 3600 seconds with room for clock and run time.
            Assert.InRange((long)token["expiry"], now + 3500, now + 3700);
            Assert.Equal("user-7", SharePointOperstions.getCurrentUser((string)token["token"]).id);

            // An empty client id is expected to be refused, and getAccessToken then returns an
            // empty string; the finally block restores the id because the other tests use it.
            Globals.CLIENTID = "";
            try
            {
                Assert.Equal("", SharePointOperstions.getAccessToken(ServiceFixture.SiteUrl));
            }
            finally
            {
                Globals.CLIENTID = "test-client";
            }
        }

        [Fact]
        public void SiteResolvesWithTheSignedInUserAndAnUnknownSiteGivesEmpty()
        {
            // getSiteDetail returns the site together with the signed-in user's email and display
            // name.
            SiteRoot site = SharePointOperstions.getSiteDetail(f.Token, ServiceFixture.SiteUrl);
            Assert.Equal(f.SiteId, site.id);
            Assert.Equal("test.user@contoso.example", site.userdetails.email);
            Assert.Equal("Test User", site.userdetails.displayName);

            // An unknown site gives an empty id from tokenSiteRoot and null from getSiteDetail.
            Assert.Equal("", SharePointOperstions.tokenSiteRoot("https://contoso.sharepoint.example/sites/nosuch", f.Token));
            Assert.Null(SharePointOperstions.getSiteDetail(f.Token, "https://contoso.sharepoint.example/sites/nosuch"));
        }

        [Fact]
        public void DocumentsListIsReadOverEveryPage()
        {
            // Five files, so with a page size of 2 the document list spans at least three pages
            // and each name below shows that every page was read.
            for (int i = 0; i < 5; i++)
            {
                f.Upload(f.LocalFile("paged" + i + ".txt", "page"), "paging");
            }
            // Debug logging is on only around getAllLists, so its response reaches the log, where
            // the second library "Reports" must appear.
            Globals.isDebugLog = true;
            SharePointOperstions.getAllLists(f.Token, f.SiteId);
            Globals.isDebugLog = false;
            Assert.Contains("\"displayName\":\"Reports\"}", File.ReadAllText(Logger.strLogFilePath));
            string listId = SharePointOperstions.getDocumentListId(f.Token, f.SiteId);
            // getAllDocumentFromAList prints its results, with each name right after
            // "DocumentName"; the output is captured to check them.
            string printed = ServiceFixture.Console(() => SharePointOperstions.getAllDocumentFromAList(listId, f.Token, f.SiteId));
            for (int i = 0; i < 5; i++)
            {
                Assert.Contains("DocumentNamepaged" + i + ".txt", printed);
            }
        }

        [Fact]
        public void ListItemFieldIsSetAndRead()
        {
            f.Upload(f.LocalFile("main.txt", "main"), "fields");
            string id = f.Item("fields/main.txt").id;
            // The path is stored in the item's fmDependents field and read back through
            // getListIemFMDependant as part of its "fields" object.
            SharePointOperstions.updateListIemFMDependant(f.SiteId, f.Token, "fields/dependent.txt", id, ServiceFixture.SiteUrl, f.DriveUrl);
            JObject item = JObject.Parse(SharePointOperstions.getListIemFMDependant(f.SiteId, f.Token, id, ServiceFixture.SiteUrl, f.DriveUrl));
            Assert.Equal("fields/dependent.txt", (string)item["fields"]["fmDependents"]);
        }

        [Fact]
        public void DriveIsFoundByNameInAnyCase()
        {
            // The drive name is matched without regard to case; an unknown name gives an empty
            // string.
            JObject drive = JObject.Parse(SharePointOperstions.getAllDrives(f.Token, f.SiteId, "DOCUMENTS"));
            Assert.Equal(f.DriveId, (string)drive["id"]);
            Assert.EndsWith("/sites/site1/Documents", (string)drive["webUrl"]);
            Assert.Equal("", SharePointOperstions.getAllDrives(f.Token, f.SiteId, "Missing"));
        }

        [Fact]
        public void BrowsingShowsFoldersFilesAndCheckOutState()
        {
            string local = f.LocalFile("browse/inner/keep.txt", "keep");
            for (int i = 1; i <= 16; i++)
            {
                // ".." from the "inner" folder puts f1 to f16 in "browse", which then holds 17
                // entries, so with a page size of 2 its listing spans nine pages.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(local), "..", "f" + i + ".txt"), "file " + i);
            }
            // The "browse" folder itself is uploaded: its parent is the base and "" the target, so
            // it lands at the drive's root as "browse" with "inner" below it.
            SharePointOperstions.uploadSimpleFile(Path.GetDirectoryName(Path.GetDirectoryName(local)), Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(local))), "", f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.True(SharePointOperstions.checkOut(f.DriveId, f.SiteId, "browse/f16.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));

            JObject root = Folder(SharePointOperstions.getRootChildren(f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl), "browse");
            Assert.Equal("FOLDER", (string)root["contentType"]);
            string listing = SharePointOperstions.getChildrenById((string)root["id"], f.SiteId, f.Token, f.DriveId, ServiceFixture.SiteUrl, f.DriveUrl);
            JObject held = Folder(listing, "f16.txt"), free = Folder(listing, "f1.txt");
            Assert.True((bool)held["isCheckedOut"]);
            Assert.Equal("user-7", (string)held["isCheckedOutByUserId"]);
            // After one upload and a check-out, the listing is expected to show two versions with
            // "2.0" as the newest.
            Assert.Equal("2.0", (string)held["lastVersion"]["id"]);
            Assert.Equal(2, held["versions"]["value"].Count());
            Assert.False((bool)free["isCheckedOut"]);
            // A file's content type is its extension in capitals with the dot, while a folder's is
            // "FOLDER"; folderPath uses a backslash and starts with one.
            Assert.Equal(".TXT", (string)free["contentType"]);
            Assert.Equal("\\browse", (string)free["folderPath"]);
            Assert.False((bool)Folder(listing, "inner")["isFile"]);

            // The leading slash is accepted, while serverRelativeURL comes back without it.
            Child file = f.Item("/browse/f16.txt");
            Assert.True(file.isCheckedOut);
            Assert.Equal("browse/f16.txt", file.serverRelativeURL);
            Assert.Equal("file 16", f.Content("browse/f16.txt"));
            Assert.Equal("checkout", SharePointOperstions.checkIfFileIsCheckedOut(file.id, f.SiteId, f.Token, f.DriveId, ServiceFixture.SiteUrl, f.DriveUrl).level);
            Assert.Equal("FOLDER", SharePointOperstions.GetRootDetail(f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl).contentType);
        }

        [Fact]
        public void FolderTreeIsIndexedAsXmlAndMap()
        {
            SharePointOperstions.addAnewFolder(f.DriveId, f.SiteId, "index/indexA/indexB", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            SharePointOperstions.addAnewFolder(f.DriveId, f.SiteId, "index/indexC", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            SharePointOperstions.getDriveChildren(f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            // The tree is read twice; the Single and the count of 2 below would fail if the second
            // pass added entries already in the XML index or the folder map.
            SharePointOperstions.getDriveChildren(f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);

            // Globals.filename is the XML index of the folder tree that getDriveChildren writes.
            XElement index = XDocument.Load(Globals.filename).Descendants("folder").Single(e => (string)e.Attribute("name") == "index");
            Assert.Equal(new[] { "indexA", "indexB", "indexC" }, index.Descendants("folder").Select(e => (string)e.Attribute("name")).OrderBy(n => n));
            Assert.Equal("indexA", (string)index.Descendants("folder").Single(e => (string)e.Attribute("name") == "indexB").Parent.Attribute("name"));
            // getFolderIdFromName finds a folder by its bare name, which here is unique in the
            // drive.
            Assert.Equal(f.Item("index/indexA").id, SharePointOperstions.getFolderIdFromName("indexA"));
            string indexId = f.Item("index").id;
            // The map holds the direct subfolders of each folder: "index" has exactly indexA and
            // indexC.
            Assert.Equal(2, ClientContextStatic.folders.Single(entry => entry.Key.id == indexId).Value.Count);
        }

        [Fact]
        public void CheckedOutFilesAreFoundInTheWholeSubtreeWithTheirUser()
        {
            f.Upload(f.LocalFile("deep.txt", "deep"), "co/x/y");
            f.Upload(f.LocalFile("top.txt", "top"), "co");
            // Only the file two levels down is checked out, so a result holding just it shows the
            // search goes through the whole subtree and skips files that are not out.
            SharePointOperstions.checkOut(f.DriveId, f.SiteId, "co/x/y/deep.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);

            JArray found = (JArray)JObject.Parse(SharePointOperstions.GetCheckoutFilesInAFolder(f.DriveId, "co", f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl))["Value"];
            Assert.Equal("deep.txt", (string)found.Single()["name"]);
            Assert.Equal("user-7", (string)found.Single()["isCheckedOutByUserId"]);
            // "/" searches the whole drive; Contains is used because other tests leave their own
            // files checked out there.
            JArray whole = (JArray)JObject.Parse(SharePointOperstions.GetCheckoutFilesInAFolder(f.DriveId, "/", f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl))["Value"];
            Assert.Contains("deep.txt", whole.Select(c => (string)c["name"]));
        }

        [Fact]
        public void FolderPathIsCreatedLevelByLevelReusingExistingLevels()
        {
            // Each missing level is created in turn, and the returned Child is the deepest folder.
            Child made = SharePointOperstions.addAnewFolder(f.DriveId, f.SiteId, "mk/one/two", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal(f.Item("mk/one/two").id, made.id);
            // Leading and trailing slashes are accepted, and the existing "mk/one" is reused, so
            // "mk" still has one child.
            SharePointOperstions.addAnewFolder(f.DriveId, f.SiteId, "/mk/one/three/", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            string listing = SharePointOperstions.getChildrenById(f.Item("mk").id, f.SiteId, f.Token, f.DriveId, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal("one", (string)JObject.Parse(listing)["Value"].Single()["name"]);
            Assert.NotNull(f.Item("mk/one/three").id);
            Assert.Equal("single", SharePointOperstions.addAnewFolder(f.DriveId, f.SiteId, "single", f.Token, ServiceFixture.SiteUrl, f.DriveUrl).name);
        }

        [Fact]
        public void FilesAndFolderTreesUploadToTheirPaths()
        {
            // 3,277,800 characters; the download below must return all of them unchanged.
            string big = new string('x', 320 * 1024 * 10 + 1000);
            f.Upload(f.LocalFile("big.txt", big), "up");
            Assert.Equal(big, f.Content("up/big.txt"));
            // "/" as the target puts the file at the drive's root.
            f.Upload(f.LocalFile("atroot.txt", "root file"), "/");
            Assert.Equal("root file", f.Content("atroot.txt"));

            // "tree" holds "sub/b.txt" and, after the next line, "a.txt"; its parent is the base,
            // so the folder lands as "up/tree" with the same layout.
            string tree = Path.GetDirectoryName(Path.GetDirectoryName(f.LocalFile("tree/sub/b.txt", "b")));
            File.WriteAllText(Path.Combine(tree, "a.txt"), "a");
            SharePointOperstions.uploadSimpleFile(tree, Path.GetDirectoryName(tree), "up", f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal("a", f.Content("up/tree/a.txt"));
            Assert.Equal("b", f.Content("up/tree/sub/b.txt"));
        }

        [Fact]
        public void DownloadWritesFilesAndTreesOnlyInsideTheFolder()
        {
            f.Upload(f.LocalFile("one.txt", "one"), "dl");
            f.Upload(f.LocalFile("two.txt", "two"), "dl/sub");
            string target = Path.Combine(f.Work, "download");
            // The local file is written under the target folder at its drive path, "dl/one.txt".
            SharePointOperstions.downloadSimpleFile("dl/one.txt", target, f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal("one", File.ReadAllText(Path.Combine(target, "dl", "one.txt")));

            // An item whose name climbs out of its folder, as the service could list it.
            RestSharp.RestRequest put = new RestSharp.RestRequest(string.Format("/sites/{0}/drives/{1}/items/{2}:/..%2F..%2F..%2Fescaped.txt:/content", f.SiteId, f.DriveId, f.Item("dl/sub").id), RestSharp.Method.PUT);
            put.AddParameter("text/plain", "out", RestSharp.ParameterType.RequestBody);
            SharePointContextUser.Login(f.Token).Execute(SharePointContextUser.AddHeaderValus(put, f.Token));
            string tree = Path.Combine(f.Work, "tree");
            // Downloading "dl" must still write "sub/two.txt", but nothing named "escaped.txt" may
            // appear anywhere under the working folder.
            SharePointOperstions.downloadSimpleFile("dl", tree, f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal("two", File.ReadAllText(Path.Combine(tree, "dl", "sub", "two.txt")));
            Assert.Empty(Directory.GetFiles(f.Work, "escaped.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public void DeleteRemovesAnItemAndFailsForAMissingOne()
        {
            f.Upload(f.LocalFile("gone.txt", "gone"), "del");
            // Deleting the folder "del" removes its file too; a second delete of the now missing
            // folder returns false.
            Assert.True(SharePointOperstions.deleteAFile(f.DriveId, f.SiteId, "del", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
            Assert.Null(f.Item("del/gone.txt").id);
            Assert.False(SharePointOperstions.deleteAFile(f.DriveId, f.SiteId, "del", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
        }

        [Fact]
        public void CheckInKeepsTheEditAndDiscardBringsBackTheContentFromBefore()
        {
            string local = f.LocalFile("doc.txt", "before");
            f.Upload(local, "cico");
            // Checking in a file that is not checked out fails.
            Assert.False(SharePointOperstions.checkIn(f.DriveId, f.SiteId, "cico/doc.txt", "not out", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));

            Assert.True(SharePointOperstions.checkOut(f.DriveId, f.SiteId, "cico/doc.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
            File.WriteAllText(local, "discarded");
            // While the file is out, the upload changes only its working content, which the
            // discard then throws away, bringing back "before" and ending the check-out.
            f.Upload(local, "cico");
            Assert.True(SharePointOperstions.discardCheckOut(f.DriveId, f.SiteId, "cico/doc.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
            Assert.Equal("before", f.Content("cico/doc.txt"));
            Assert.False(f.Item("cico/doc.txt").isCheckedOut);

            SharePointOperstions.checkOut(f.DriveId, f.SiteId, "cico/doc.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            File.WriteAllText(local, "kept");
            f.Upload(local, "cico");
            // Checking in keeps the content uploaded while the file was out.
            Assert.True(SharePointOperstions.checkIn(f.DriveId, f.SiteId, "cico/doc.txt", "reviewed", f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
            Assert.Equal("kept", f.Content("cico/doc.txt"));
        }

        [Fact]
        public void VersionsNameTheirUserAndTheOneBeforeTheNewestIsRestored()
        {
            string local = f.LocalFile("ver.txt", "first");
            f.Upload(local, "ver");
            File.WriteAllText(local, "second");
            f.Upload(local, "ver");

            Versions versions = SharePointOperstions.getVersionHistory(f.DriveId, f.SiteId, "ver/ver.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            // After two uploads the history lists three ids, newest first.
            Assert.Equal(new[] { "3.0", "2.0", "1.0" }, versions.value.Select(v => v.id));
            string user = SharePointOperstions.getUserIDforAVersion(f.DriveId, f.SiteId, "ver/ver.txt", f.Token, "2.0", ServiceFixture.SiteUrl, f.DriveUrl);
            Assert.Equal("user-7", (string)JObject.Parse(user)["user"]["id"]);
            // A version that does not exist gives an empty string rather than a user.
            Assert.Equal("", SharePointOperstions.getUserIDforAVersion(f.DriveId, f.SiteId, "ver/ver.txt", f.Token, "9.0", ServiceFixture.SiteUrl, f.DriveUrl));

            // The version before the newest is restored, whose content is expected to read
            // "first"; a folder path gives false.
            Assert.True(SharePointOperstions.restoreLastVersion("ver/ver.txt", f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
            Assert.Equal("first", f.Content("ver/ver.txt"));
            Assert.False(SharePointOperstions.restoreLastVersion("ver", f.DriveId, f.SiteId, f.Token, ServiceFixture.SiteUrl, f.DriveUrl));
        }

        [Fact]
        public void CheckOutHolderComesFromTheSitesRestApi()
        {
            f.Upload(f.LocalFile("held.txt", "held"), "holder");
            string api = f.Server.BaseUrl + "/sites/site1";
            // Before the check-out the printed response holds an "error" member; afterwards its
            // LoginName is the signed-in user's principal name.
            Assert.Contains("\"error\"", ServiceFixture.Console(() => SharePointOperstions.getUserFileCheckOut(api, "/sites/site1/Documents/holder/held.txt", f.Token)));
            SharePointOperstions.checkOut(f.DriveId, f.SiteId, "holder/held.txt", f.Token, ServiceFixture.SiteUrl, f.DriveUrl);
            string printed = ServiceFixture.Console(() => SharePointOperstions.getUserFileCheckOut(api, "/sites/site1/Documents/holder/held.txt", f.Token));
            Assert.Equal("test.user@contoso.example", (string)JObject.Parse(printed)["LoginName"]);
        }
    }
}
