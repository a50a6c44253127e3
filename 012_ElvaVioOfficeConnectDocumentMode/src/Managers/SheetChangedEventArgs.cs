using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for
    /// the <see cref="IDocumentManager.SheetChanged"/> event.
    /// </summary>
    public class SheetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="Sheet"/> that raised the event.
        /// </summary>
        public Sheet Sheet { get; }

        /// <summary>
        /// Gets the <see cref="Document"/> that raised the event.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Sheet"/>'s reporting ranges and intersections have changed 
        /// and must be recalculated. <c>true</c> by default.
        /// </summary>
        public bool ReportingIntersectionsChanged { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="SheetChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="sheet">The <see cref="Sheet"/> that raised the event.</param>
        /// <param name="document">The <see cref="Document"/> that the sheet belongs to.</param>
        public SheetChangedEventArgs(Sheet sheet, Document document) :
            this(sheet, document, true)
        {}

        /// <summary>
        /// Initializes a new instance of <see cref="SheetChangedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="sheet">The <see cref="Sheet"/> that raised the event.</param>
        /// <param name="document">The <see cref="Document"/> that the sheet belongs to.</param>
        /// <param name="reportingIntersectionsChanged">Value indicating if reporting intersections 
        /// have changed and must be recalculated.
        /// When the extender has changes the document and required resorting. e.g. Activity
        /// Plugin Activates, Refreshes or Deletes data and changes the document. Setting this to False
        /// will not require Document Manager to recalculate Reporting Intersection but is accurate
        /// data has persisted into the excel workbook.</param>
        public SheetChangedEventArgs(Sheet sheet, Document document, bool reportingIntersectionsChanged)
        {
            this.Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
            // The two-argument constructor passes true, so recalculation is requested unless a
            // caller opts out.
            this.ReportingIntersectionsChanged = reportingIntersectionsChanged;
        }
    }
}
