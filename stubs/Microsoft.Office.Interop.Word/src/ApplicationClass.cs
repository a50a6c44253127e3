// Stand-in for the Word application (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class is a plain in-memory model of it: the open documents, the active one
// and its selection, and the application settings. There is no user interface and no rendering.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Application"/>.
    /// </summary>
    public class ApplicationClass : Application
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationClass"/> class, with no document open.
        /// </summary>
        public ApplicationClass()
        {
            this.DocumentsClass = new DocumentsClass(this);
        }

        /// <inheritdoc />
        public Documents Documents => this.DocumentsClass;

        /// <inheritdoc />
        public Document ActiveDocument => this.ActiveDocumentClass;

        /// <inheritdoc />
        public Selection Selection => this.ActiveDocumentClass?.Selection;

        /// <inheritdoc />
        public bool ScreenUpdating { get; set; } = true;

        /// <inheritdoc />
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        /// <inheritdoc />
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

        /// <inheritdoc />
        public Window ActiveWindow => this.ActiveDocumentClass?.ActiveWindow;

        /// <summary>
        /// Gets the version the stand-in presents itself as: that of the current Word.
        /// </summary>
        public string Version => "16.0";

        /// <inheritdoc />
        public string StatusBar { get; set; } = string.Empty;

        /// <inheritdoc />
        public Options Options { get; } = new OptionsClass();

        /// <inheritdoc />
        public WdAlertLevel DisplayAlerts { get; set; } = WdAlertLevel.wdAlertsAll;

        /// <summary>
        /// Gets the open documents.
        /// </summary>
        internal DocumentsClass DocumentsClass { get; }

        /// <summary>
        /// Raises <see cref="DocumentBeforeClose"/>.
        /// </summary>
        /// <returns><c>true</c> when a handler cancelled the closing.</returns>
        internal bool OnDocumentBeforeClose(DocumentClass document)
        {
            bool cancel = false;
            this.DocumentBeforeClose?.Invoke(document, ref cancel);
            return cancel;
        }

        /// <summary>
        /// Raises <see cref="DocumentBeforeSave"/>, as Word does before it writes a document: the
        /// document's Save does, and so does a host program that saves the document to a file.
        /// </summary>
        /// <returns><c>true</c> when a handler cancelled the saving.</returns>
        public bool OnDocumentBeforeSave(Document document, bool saveAsUI)
        {
            bool cancel = false;
            this.DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);
            return cancel;
        }

        /// <summary>
        /// Gets or sets the active document, or <c>null</c> when no document is open.
        /// </summary>
        internal DocumentClass ActiveDocumentClass { get; set; }
    }
}
