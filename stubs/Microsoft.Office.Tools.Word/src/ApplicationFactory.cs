// Stand-in for the ApplicationFactory of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Word). The runtime and its Office host cannot run here; this stand-in
// gives each Word document its one host item.
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
    /// <summary>
    /// Creates the host items of Word documents.
    /// </summary>
    public class ApplicationFactory
    {
        private readonly ConditionalWeakTable<_Document, Document> documents = new ConditionalWeakTable<_Document, Document>();

        /// <summary>
        /// Gets the host item of a document, created on first use.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The host item.</returns>
        internal Document GetVstoObject(_Document document)
        {
            return this.documents.GetValue(document, d => new Document(d));
        }
    }
}
