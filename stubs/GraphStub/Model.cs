// Stand-in data of the Microsoft Graph stand-in (stubs/GraphStub): sites, their document
// libraries and the libraries' files and folders, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GraphStub
{
    public class Site
    {
        public string Id = Guid.NewGuid().ToString();
        public string Host;
        public string Path;
        public List<Drive> Drives = new List<Drive>();

        public string WebUrl { get { return "https://" + Host + Path; } }
    }

    /// <summary>
    /// A document library: one drive and the list that holds the same items.
    /// </summary>
    public class Drive
    {
        public string Id = Guid.NewGuid().ToString();
        public string ListId = Guid.NewGuid().ToString();
        public string Name;
        public Site Site;
        public DriveItem Root;

        public string WebUrl { get { return Site.WebUrl + "/" + Uri.EscapeDataString(Name); } }
    }

    public class FileVersion
    {
        public string Id;
        public byte[] Content;
        public DateTime Modified = DateTime.UtcNow;
    }

    /// <summary>
    /// A file or folder. A file keeps its versions, newest last, and its working content, which
    /// differs from the newest version only while it is checked out.
    /// </summary>
    public class DriveItem
    {
        public string Id = Guid.NewGuid().ToString();
        public string Name;
        public bool IsFolder;
        public Drive Drive;
        public DriveItem Parent;
        public List<DriveItem> Children = new List<DriveItem>();
        public List<FileVersion> Versions = new List<FileVersion>();
        public byte[] Content = new byte[0];
        public bool CheckedOut;
        public string CheckedOutVersion;
        public JObject Fields = new JObject();

        /// <summary>
        /// The path under the drive's root: "" for the root, "/a/b.txt" below it.
        /// </summary>
        public string Path { get { return Parent == null ? "" : Parent.Path + "/" + Name; } }

        public string WebUrl
        {
            get { return Drive.WebUrl + string.Concat(Path.Split('/').Skip(1).Select(s => "/" + Uri.EscapeDataString(s))); }
        }

        public IEnumerable<DriveItem> Descendants()
        {
            return Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }

        public void AddVersion(byte[] content)
        {
            Content = content;
            Versions.Add(new FileVersion { Id = (Versions.Count + 1) + ".0", Content = content });
        }
    }
}
