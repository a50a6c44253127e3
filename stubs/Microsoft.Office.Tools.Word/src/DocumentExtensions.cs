// Stand-in for the document extension methods of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Word), the same as those of Microsoft.Office.Tools.Word.Extensions, which
// some files import instead. The runtime and its Office host cannot run here.
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
    /// <summary>
    /// Extension methods of Word documents.
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Gets the host item of a document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="factory">The factory of the add-in.</param>
        /// <returns>The host item.</returns>
        public static Document GetVstoObject(this _Document document, ApplicationFactory factory)
        {
            return Extensions.DocumentExtensions.GetVstoObject(document, factory);
        }
    }
}
