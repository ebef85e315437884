using Newtonsoft.Json;

namespace WindowsFormsApplication1.Beans
{
    /// <summary>
    /// A drive item as the service lists it, with the state that the operations fill in. Two
    /// children with the same id are the same item.
    /// </summary>
    public class Child
    {
        public string id { get; set; }
        public string name { get; set; }
        public string webUrl { get; set; }
        public FolderFacet folder { get; set; }
        public FileFacet file { get; set; }
        public ParentReferenceDetails parentReference { get; set; }
        [JsonProperty("@microsoft.graph.downloadUrl")]
        public string downloadUrl { get; set; }
        public string serverRelativeURL { get; set; }
        public string folderPath { get; set; }
        public string contentType { get; set; }
        public bool isFile { get; set; }
        public bool isCheckedOut { get; set; }
        public string CheckedOutVersion { get; set; }
        public Version checkedOutVersion { get; set; }
        public string isCheckedOutByUserId { get; set; }
        public Version lastVersion { get; set; }
        public Versions versions { get; set; }

        public override bool Equals(object obj)
        {
            Child other = obj as Child;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }
}
