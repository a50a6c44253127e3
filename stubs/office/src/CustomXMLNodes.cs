// Stand-in for the Office shared library's CustomXMLNodes interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLNodesClass is the
// in-memory implementation.
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// A list of nodes of a custom XML part.
    /// </summary>
    public interface CustomXMLNodes : IEnumerable
    {
        /// <summary>
        /// Gets the number of nodes.
        /// </summary>
        int Count { get; }
    }
}
