// Stand-in for the Document host item of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Word). The runtime and its Office host cannot run here; this stand-in
// wraps an in-memory Word document (Microsoft.Office.Interop.Word) and creates no UI: its
// ContentControlAfterAdd is the document's own, and Shutdown is raised when the document closes.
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
            if (document is DocumentClass documentClass)
            {
                documentClass.Closed += (sender, e) => this.Shutdown?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the document is about to be unloaded.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// Occurs when a content control is added to the document.
        /// </summary>
        public event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd
        {
            add => ((DocumentEvents2_Event)this.document).ContentControlAfterAdd += value;
            remove => ((DocumentEvents2_Event)this.document).ContentControlAfterAdd -= value;
        }

        /// <summary>
        /// Gets a range over the whole text of the document.
        /// </summary>
        public Range Content => this.document.Content;
    }
}
