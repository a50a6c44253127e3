using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Contains event data for the event raised when the pending changes of a sheet are updated.
    /// </summary>
    public class HasPendingChangesEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the identity of the workbook.
        /// </summary>
        public Identity WorkbookIdentity { get; }

        /// <summary>
        /// Gets the id of the sheet.
        /// </summary>
        public Guid SheetId { get; }

        /// <summary>
        /// Gets a value indicating whether the sheet had pending changes before the update.
        /// </summary>
        public bool HadPendingChanges { get; }

        /// <summary>
        /// Gets a value indicating whether the sheet has pending changes after the update.
        /// </summary>
        public bool HasPendingChanges { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HasPendingChangesEventArgs"/> class.
        /// </summary>
        /// <param name="identity">The identity of the workbook.</param>
        /// <param name="sheetId">The id of the sheet.</param>
        /// <param name="hadPendingChanges">Whether the sheet had pending changes before the update.</param>
        /// <param name="hasPendingChanges">Whether the sheet has pending changes after the update.</param>
        public HasPendingChangesEventArgs(Identity identity, Guid sheetId, bool hadPendingChanges, bool hasPendingChanges)
        {
            WorkbookIdentity = identity;
            SheetId = sheetId;
            HadPendingChanges = hadPendingChanges;
            HasPendingChanges = hasPendingChanges;
        }
    }
}
