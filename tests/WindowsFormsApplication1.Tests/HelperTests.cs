/*
 * Tests the connector's static helpers that need no server: choosing the site that encloses a
 * path, the debug and error log writer, turning URL paths into local and relative paths, and
 * converting XML to dictionaries and objects to XML. The log test changes the static log path and
 * debug flag, checks what reaches the file, and restores both in a finally block. The assembly
 * attribute below turns off parallel test runs, so tests that change these static settings one
 * after another do not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharePointOnlineConnector;
using SharePointPOC.Controllers;
using WindowsFormsApplication1;
using WindowsFormsApplication1.Beans;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ClosestEnclosingSiteIsTheDeepestSiteAboveThePath()
        {
            // "teamwork" begins with the characters of "team" but is a different segment, so
            // expecting "site1" shows the match must work on whole path segments, not on string
            // prefixes.
            ChildSitesDetails[] sites =
            {
                new ChildSitesDetails { id = "root", webUrl = "https://contoso.sharepoint.example/" },
                new ChildSitesDetails { id = "site1", webUrl = "https://contoso.sharepoint.example/sites/site1" },
                new ChildSitesDetails { id = "team", webUrl = "https://contoso.sharepoint.example/sites/site1/team" }
            };
            List<string> paths = new List<string>();
            // GetPaths fills the list it is given with the candidate paths of the file, and
            // doesExistinArray returns the id of the deepest listed site whose URL fits one of
            // them.
            SharePointOperstions.GetPaths("/sites/site1/teamwork/Documents/a.docx", paths);
            Assert.Equal("site1", SharePointOperstions.doesExistinArray(sites, paths));

            // The same list is filled again, so it is emptied first to keep the earlier path's
            // entries out of the second lookup.
            paths.Clear();
            SharePointOperstions.GetPaths("/other/Documents/a.docx", paths);
            // A path under no listed site falls back to the root site; with no sites at all the
            // lookup gives null.
            Assert.Equal("root", SharePointOperstions.doesExistinArray(sites, paths));
            Assert.Null(SharePointOperstions.doesExistinArray(new ChildSitesDetails[0], paths));
        }

        [Fact]
        public void DebugEntriesAreWrittenOnlyWhileOnAndErrorsWithTheirFields()
        {
            // A unique folder per run means the log read back below holds only this test's
            // entries; the finally block deletes the whole folder.
            string folder = Path.Combine(Path.GetTempPath(), "sp-log-" + Guid.NewGuid().ToString("N")), path = folder + "\\log.txt";
            // Both statics are shared with every other test, so their old values are saved here
            // and put back in the finally block.
            string previousPath = Logger.strLogFilePath;
            bool previousDebug = Globals.isDebugLog;
            // The path is set through an instance property, while the static field is what gets
            // saved and restored.
            new Logger().LogFilePath = path;
            try
            {
                // With debug logging off, WriteStringLog is expected to return false and write
                // nothing.
                Globals.isDebugLog = false;
                Assert.False(Logger.WriteStringLog("hidden entry"));
                Globals.isDebugLog = true;
                Assert.True(Logger.WriteStringLog("shown entry"));
                try
                {
                    throw new InvalidOperationException("broken thing");
                }
                catch (Exception e)
                {
                    // The exception is really thrown, so it carries a stack trace and a method
                    // name, both of which the log must show.
                    Assert.True(Logger.ErrorRoutine(e));
                }

                string log = File.ReadAllText(path);
                Assert.DoesNotContain("hidden entry", log);
                // The labels are padded with different amounts of spaces, so these strings must
                // match the logger's padding exactly.
                Assert.Contains("Source        : shown entry", log);
                Assert.Contains("Method        : DebugEntriesAreWrittenOnlyWhileOnAndErrorsWithTheirFields", log);
                Assert.Contains("Error        : broken thing", log);
                Assert.Contains("Stack Trace    : at WindowsFormsApplication1.Tests.HelperTests", log);
                // An exception that was never thrown has no stack trace, and ErrorRoutine is
                // expected to return false for it; the write after it shows a failed write leaves
                // the logger usable, as the null entry and the write after that show again.
                Assert.False(Logger.ErrorRoutine(new Exception("never thrown")));
                Assert.True(Logger.WriteStringLog("after an unwritten error"));
                Assert.False(Logger.WriteStringLog(null));
                Assert.True(Logger.WriteStringLog("after an unwritten entry"));
            }
            finally
            {
                // Restored even when an assertion fails, so later tests see the old log path and
                // debug setting.
                Logger.strLogFilePath = previousPath;
                Globals.isDebugLog = previousDebug;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UrlPathsBecomeLocalAndRelativePaths()
        {
            // "%20" becomes a space and "/" becomes "\", but "%41" is kept as written, so only
            // some escapes are decoded: "My%20Docs/a%41.txt" gives "My Docs\a%41.txt".
            Assert.Equal("My Docs\\a%41.txt", SharePointOperstions.replaceCharacters("My%20Docs/a%41.txt"));
            // The base is cut off and the remaining segments are joined with the platform
            // separator: "/base/x y/f.txt" with base "/base" gives "x y" and "f.txt" combined.
            Assert.Equal(Path.Combine("x y", "f.txt"), SharePointOperstions.GetRelativePath("/base/x y/f.txt", "/base"));
            Assert.True(SharePointOperstions.FileOrDirectoryExists(Path.GetTempPath()));
            Assert.False(SharePointOperstions.FileOrDirectoryExists(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
        }

        [Fact]
        public void XmlBecomesADictionaryAndObjectsBecomeXml()
        {
            // Each element becomes a dictionary keyed by its name; its attributes become keys, its
            // child elements a sequence of such dictionaries under "_value", its text a string
            // under "_value", and an element with neither gets no "_value" key.
            Dictionary<string, object> data = SharePointOperstions.GetXmlData(XElement.Parse("<folder name='a'><folder name='b'/><file>t</file></folder>"));
            Dictionary<string, object> folder = (Dictionary<string, object>)data["folder"];
            Assert.Equal("a", folder["name"]);
            List<Dictionary<string, object>> children = ((IEnumerable<Dictionary<string, object>>)folder["_value"]).ToList();
            Assert.Equal("b", ((Dictionary<string, object>)children[0]["folder"])["name"]);
            Assert.False(((Dictionary<string, object>)children[0]["folder"]).ContainsKey("_value"));
            Assert.Equal("t", ((Dictionary<string, object>)children[1]["file"])["_value"]);

            // ToXML writes each property of the object as an element named after it.
            Assert.Contains("<level>checkout</level>", SharePointOperstions.ToXML(new Publication { level = "checkout", versionId = "2.0" }));
        }
    }
}
