using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Contains event data for the set values event.
    /// </summary>
    public class SetValuesEventArgs : EventArgs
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
        /// Gets a value to indicate whether the set values operation is being invoked or completed.
        /// If True, the operation has just been invoked. If False, the operation has just completed.
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetValuesEventArgs"/> class.
        /// </summary>
        /// <param name="identity">The identity of the workbook.</param>
        /// <param name="sheetId">The id of the sheet.</param>
        /// <param name="isEnabled">The value indicates whether set values beginning or ending.</param>
        public SetValuesEventArgs(Identity identity, Guid sheetId, bool isEnabled)
        {
            // The workbook identity is required, so a null identity fails here and every raised
            // event carries one; the sheet id is taken as given, even an empty Guid.
            WorkbookIdentity = Throw.IfNull(identity, nameof(identity));
            SheetId = sheetId;
            // The same event type marks both ends of a write-back: True when it starts, False when
            // it finishes.
            IsEnabled = isEnabled;
        }
    }
}
