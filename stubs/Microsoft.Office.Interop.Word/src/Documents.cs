// Stand-in for the Documents interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; DocumentsClass is the
// in-memory implementation. Only the members the code calls are declared, and Add, with which the
// host (the add-in's host example) opens a document.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The open documents of the application.
    /// </summary>
    public interface Documents : IEnumerable
    {
        /// <summary>
        /// Gets the number of open documents.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Creates a new empty document, which becomes the active document.
        /// </summary>
        /// <returns>The new document.</returns>
        Document Add();
    }
}
