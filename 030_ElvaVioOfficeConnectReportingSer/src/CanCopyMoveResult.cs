namespace ElvaVio.OfficeConnect.Reporting.Services
{

    /// <summary>
    /// Defines the possible results for cut/copy operations
    /// </summary>
    public enum CanCopyMoveResult
    {
        /// <summary>The default state.</summary>
        None,

        /// <summary>A valid operation.</summary>
        Allowed,

        /// <summary>An invalid operation.</summary>
        NotAllowed,

        /// <summary>The user is attempting to move all Reporting Sheets - an invalid operation</summary>
        MovingAllSheetsNotAllowed,

        /// <summary>The user is attempting to move a Reporting Sheet from one instance to another.</summary>
        InstanceConvert,

        /// <summary>A worksheet location must be removed before the plan sheet is copied.</summary>
        WorksheetLocationMustBeRemovedBeforePlanCopy,

        /// <summary>The user is attempting to move all Reporting Sheets, as <see cref="MovingAllSheetsNotAllowed"/>.</summary>
        MoveAllSheets = MovingAllSheetsNotAllowed
    }
}
