// Stand-in for the Document host item of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Word). The runtime and its Office host cannot run here; this stand-in
// wraps an in-memory Word document (Microsoft.Office.Interop.Word) and creates no UI. Shutdown is
// raised by nothing yet: the code closes no document.
using System;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
    /// <summary>
    /// The host item of a Word document.
    /// </summary>
    public class Document
    {
        private readonly _Document document;

        internal Document(_Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Occurs when the document is about to be unloaded.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// Gets a range over the whole text of the document.
        /// </summary>
        public Range Content => this.document.Content;
    }
}
