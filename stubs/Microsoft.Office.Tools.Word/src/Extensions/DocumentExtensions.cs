// Stand-in for the document extension methods of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Word.Extensions). The runtime and its Office host cannot run here; this
// stand-in hands the call to the ApplicationFactory.
using System;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word.Extensions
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
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return factory.GetVstoObject(document);
        }
    }
}
