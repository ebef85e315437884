namespace WindowsFormsApplication1.Beans
{
    /// <summary>
    /// The parent of a drive item. Two references with the same id are the same folder.
    /// </summary>
    public class ParentReferenceDetails
    {
        public string id { get; set; }
        public string path { get; set; }

        public override bool Equals(object obj)
        {
            ParentReferenceDetails other = obj as ParentReferenceDetails;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }
}
