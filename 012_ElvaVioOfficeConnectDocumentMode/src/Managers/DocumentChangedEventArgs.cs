using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for
    /// the <see cref="IDocumentManager.DocumentChanged"/> event.
    /// </summary>
    public class DocumentChangedEventArgs : DocumentEventArgs
    {
        /// <summary>
        /// Gets the sheets that have changed.
        /// </summary>
        public IEnumerable<Sheet> Sheets { get; }

        /// <summary>
        /// Gets the change type indicating what type of document change occurred.
        /// </summary>
        public DocumentChangeType ChangeType { get; }

        /// <summary>
        /// Gets a value indicating whether all sheets in the document are affected by the change.
        /// </summary>
        public bool AllSheetsAffected
        {
            get
            {
                // Null Sheets means every sheet is affected only for the definition-level change
                // types.
                return this.Sheets == null &&
                       (this.ChangeType == DocumentChangeType.DefinitionAdded
                        || this.ChangeType == DocumentChangeType.DefinitionChanged
                        || this.ChangeType == DocumentChangeType.SheetDefinitionChanged
                        || this.ChangeType == DocumentChangeType.Created
                        || this.ChangeType == DocumentChangeType.Open
                        || this.ChangeType == DocumentChangeType.Refresh
                        || this.ChangeType == DocumentChangeType.ReportDefinitionEdited);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DocumentChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">Document which raised the event.</param>
        /// <param name="changeType">Type of change made in the document.</param>
        public DocumentChangedEventArgs(Document document, DocumentChangeType changeType)
            : base(document)
        {
            this.ChangeType = changeType;

            // For these change types Sheets starts as null; the sheet constructors overwrite it
            // afterwards.
            if(this.ChangeType == DocumentChangeType.DefinitionAdded
                        || this.ChangeType == DocumentChangeType.DefinitionChanged
                        || this.ChangeType == DocumentChangeType.SheetDefinitionChanged)
            {
                this.Sheets = null;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of <see cref="DocumentChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">Document which raised the event.</param>
        /// <param name="sheet">Sheet which changed.</param>
        /// <param name="changeType">Type of change made in the document.</param>
        public DocumentChangedEventArgs(Document document, Sheet sheet, DocumentChangeType changeType)
            : this(document, changeType)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // The chained constructor runs first, so this assignment replaces its null.
            this.Sheets = new[] { sheet };
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DocumentChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">Document which raised the event.</param>
        /// <param name="sheets">Collection of sheets that have changed.</param>
        /// <param name="changeType">Type of change made in the document.</param>
        public DocumentChangedEventArgs(Document document, IEnumerable<Sheet> sheets, DocumentChangeType changeType)
            : this(document, changeType)
        {
            if (sheets == null)
            {
                throw new ArgumentNullException(nameof(sheets));
            }

            this.Sheets = sheets;
        }
    }
}
