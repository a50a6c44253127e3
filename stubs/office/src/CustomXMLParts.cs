// Stand-in for the Office shared library's CustomXMLParts interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLPartsClass is the
// in-memory implementation.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The custom XML parts of a document.
    /// </summary>
    public interface CustomXMLParts : IEnumerable
    {
        /// <summary>
        /// Gets the number of parts.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds a part.
        /// </summary>
        /// <param name="XML">The XML of the part; an empty part when left out.</param>
        /// <param name="SchemaCollection">Not used by the stand-in.</param>
        /// <returns>The new part.</returns>
        CustomXMLPart Add([Optional] string XML, [Optional] object SchemaCollection);

        /// <summary>
        /// Gets the part with the id.
        /// </summary>
        /// <param name="Id">The id of the part.</param>
        /// <returns>The part, or <c>null</c> when there is none.</returns>
        CustomXMLPart SelectByID(string Id);
    }
}
