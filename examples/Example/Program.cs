// The host application's part, in short: signs in, then calls the document library operations of
// SharePointOperstions on the local files it is given and prints what each returns.
// Usage: Example.exe SITE_URL LOCAL_FILE LOCAL_FOLDER DOWNLOAD_FOLDER SITE_REST_URL
// SITE_REST_URL is where the site's own REST API answers (the stand-in's address and site path).
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WindowsFormsApplication1;
using WindowsFormsApplication1.Beans;

namespace Example
{
    /// <summary>
    /// Runs the library's operations once, in a fixed order, against one site, and prints each
    /// result.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Each step depends on values returned by earlier ones (token, site id, drive id, item
        /// ids), so the calls must stay in this order.
        /// </summary>
        public static void Main(string[] args)
        {
            // The five arguments are read by position, so fewer than five throw
            // IndexOutOfRangeException. The three local paths are made absolute against the
            // current directory.
            string siteUrl = args[0], localFile = Path.GetFullPath(args[1]), localFolder = Path.GetFullPath(args[2]), downloadFolder = Path.GetFullPath(args[3]), siteRestUrl = args[4];
            // filePath is where the uploaded file sits in the library. For a local a.txt uploaded
            // to Projects/2026, it is Projects/2026/a.txt, and the later calls take it in that
            // form.
            string fileName = Path.GetFileName(localFile), filePath = "Projects/2026/" + fileName;

            // getAccessToken returns JSON text whose token property is the bearer token passed to
            // every later call.
            string token = (string)JObject.Parse(SharePointOperstions.getAccessToken(siteUrl))["token"];
            Print("signed in, token", token);
            SiteRoot site = SharePointOperstions.getSiteDetail(token, siteUrl);
            Print("getSiteDetail", JsonConvert.SerializeObject(site));
            string siteid = site.id;

            SharePointOperstions.getAllLists(token, siteid);
            string listId = SharePointOperstions.getDocumentListId(token, siteid);
            Print("getDocumentListId", listId);

            // getAllDrives is given the library name Documents and returns one drive as JSON. Its
            // id and webUrl feed all the item calls below.
            JObject drive = JObject.Parse(SharePointOperstions.getAllDrives(token, siteid, "Documents"));
            Print("getAllDrives", drive.ToString(Formatting.None));
            string driveid = (string)drive["id"], driveUrl = (string)drive["webUrl"];

            // Runs before the uploads that put files into Projects/2026.
            Print("addAnewFolder", JsonConvert.SerializeObject(SharePointOperstions.addAnewFolder(driveid, siteid, "Projects/2026", token, siteUrl, driveUrl)));
            SharePointOperstions.uploadSimpleFile(localFile, Path.GetDirectoryName(localFile), "Projects/2026", driveid, siteid, token, siteUrl, driveUrl);
            SharePointOperstions.uploadSimpleFile(localFolder, Path.GetDirectoryName(localFolder), "Projects", driveid, siteid, token, siteUrl, driveUrl);
            Print("getRootChildren", SharePointOperstions.getRootChildren(driveid, siteid, token, siteUrl, driveUrl));
            // file keeps the uploaded item, and its id is reused by the list item calls further
            // down.
            Child file = SharePointOperstions.GetItemId(driveid, filePath, siteid, token, siteUrl, driveUrl);
            Print("GetItemId", JsonConvert.SerializeObject(file));
            // Looks up the Projects folder's item id first, then lists that folder's children by
            // that id.
            Print("getChildrenById", SharePointOperstions.getChildrenById(SharePointOperstions.GetItemId(driveid, "Projects", siteid, token, siteUrl, driveUrl).id, siteid, token, driveid, siteUrl, driveUrl));
            SharePointOperstions.getAllDocumentFromAList(listId, token, siteid);

            Print("checkOut", SharePointOperstions.checkOut(driveid, siteid, filePath, token, siteUrl, driveUrl));
            Print("GetCheckoutFilesInAFolder", SharePointOperstions.GetCheckoutFilesInAFolder(driveid, "Projects", siteid, token, siteUrl, driveUrl));
            Console.Write("== getUserFileCheckOut: ");
            SharePointOperstions.getUserFileCheckOut(siteRestUrl, new Uri(siteUrl).AbsolutePath.TrimEnd('/') + "/Documents/" + filePath, token);
            Print("checkIn", SharePointOperstions.checkIn(driveid, siteid, filePath, "First review", token, siteUrl, driveUrl));
            Versions versions = SharePointOperstions.getVersionHistory(driveid, siteid, filePath, token, siteUrl, driveUrl);
            Print("getVersionHistory", JsonConvert.SerializeObject(versions));
            // Asks for the modifier of the first entry in the history just fetched. An empty
            // history would throw here.
            Print("getUserIDforAVersion", SharePointOperstions.getUserIDforAVersion(driveid, siteid, filePath, token, versions.value[0].id, siteUrl, driveUrl));
            Print("restoreLastVersion", SharePointOperstions.restoreLastVersion(filePath, driveid, siteid, token, siteUrl, driveUrl));

            // An edit uploaded while checked out, from a copy of the local file, then discarded.
            Print("checkOut", SharePointOperstions.checkOut(driveid, siteid, filePath, token, siteUrl, driveUrl));
            // A fresh folder named by a new GUID under the temp path lets the copy keep the
            // original file name. The upload below therefore targets the same item.
            string editFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(editFolder, fileName), File.ReadAllText(localFile) + "\nan edit to discard");
            // Uploaded while the file is checked out, so the discard that follows has an edit to
            // drop.
            SharePointOperstions.uploadSimpleFile(Path.Combine(editFolder, fileName), editFolder, "Projects/2026", driveid, siteid, token, siteUrl, driveUrl);
            Print("discardCheckOut", SharePointOperstions.discardCheckOut(driveid, siteid, filePath, token, siteUrl, driveUrl));

            // Uses file.id from the earlier GetItemId lookup, and the next call reads the same
            // item back.
            SharePointOperstions.updateListIemFMDependant(siteid, token, "Projects/tree/a.txt", file.id, siteUrl, driveUrl);
            Print("getListIemFMDependant", SharePointOperstions.getListIemFMDependant(siteid, token, file.id, siteUrl, driveUrl));

            SharePointOperstions.getDriveChildren(driveid, siteid, token, siteUrl, driveUrl);
            // Prints the contents of Globals.filename (SHAREPOINT_FOLDERS_FILE, folders.xml in the
            // current directory by default) once getDriveChildren has returned.
            Print("getDriveChildren", File.ReadAllText(SharePointPOC.Controllers.Globals.filename));
            Print("getFolderIdFromName", SharePointOperstions.getFolderIdFromName("2026"));

            SharePointOperstions.downloadSimpleFile("Projects", downloadFolder, driveid, siteid, token, siteUrl, driveUrl);
            // Lists every file under the download folder, subfolders included, so files that were
            // there before the run show up too.
            Print("downloadSimpleFile", string.Join(", ", Directory.GetFiles(downloadFolder, "*", SearchOption.AllDirectories)));
            Print("deleteAFile", SharePointOperstions.deleteAFile(driveid, siteid, "Projects/tree", token, siteUrl, driveUrl));
        }

        /// <summary>
        /// String concatenation prints a null result as an empty string.
        /// </summary>
        private static void Print(string job, object result)
        {
            Console.WriteLine("== " + job + ": " + result);
        }
    }
}
