/*
 * A plain holder whose constructor sets, in parameter order, the folder id, the visited flag, the
 * name, the Child itself, and the isInitial and writeEnd flags. All of these properties stay
 * settable afterwards.
 */
namespace WindowsFormsApplication1.Beans
{
    /// <summary>
    /// A folder waiting on the stack of the drive walk.
    /// </summary>
    public class QueueItem
    {
        public string id { get; set; }
        public bool visited { get; set; }
        public string name { get; set; }
        public Child child { get; set; }
        public bool isInitial { get; set; }
        public bool writeEnd { get; set; }

        public QueueItem(string id, bool visited, string name, Child child, bool isInitial, bool writeEnd)
        {
            this.id = id;
            this.visited = visited;
            this.name = name;
            this.child = child;
            this.isInitial = isInitial;
            this.writeEnd = writeEnd;
        }
    }
}
