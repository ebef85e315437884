using System.Collections.Generic;
using WindowsFormsApplication1.Beans;

namespace SharePointPOC.Controllers
{
    public class ClientContextStatic
    {
        /// <summary>
        /// The drive's known items, one entry per parent folder.
        /// </summary>
        public static Dictionary<ParentReferenceDetails, List<Child>> folders = new Dictionary<ParentReferenceDetails, List<Child>>();
    }
}
