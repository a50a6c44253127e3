using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The main application interface implemented by the host spreadsheet.
    /// </summary>
    public interface ISpreadsheetApplicationClient : IApplicationClient<ISpreadsheetRibbonClient, IWorkbookClient>, ISpreadsheetApplicationClientAsync
    {
        /// <summary>
        /// Gets if the spreadsheet has an active workbook.
        /// </summary>
        bool HasActiveWorkbook { get; }

        /// <summary>
        /// Gets the maximum name length for sheets that can be created.
        /// </summary>
        int MaxSheetNameLength { get; }
        /// <summary>
        /// Sheet copy and move client exposed by the application.
        /// </summary>
        ICopyMoveSheetClient CopyMoveSheetClient { get; }

        /// <summary>
        /// Client for repeating report selection.
        /// </summary>
        IRepeatingReportClient RepeatingReportClient { get; }

        /// <summary>
        /// Client for coordinate pivot operations.
        /// </summary>
        ICoordinatePivotClient CoordinatePivotClient { get; }

        /// <summary>
        /// Synchronous provider of the selected locations.
        /// </summary>
        ILocationProvider LocationProvider { get; }

        /// <summary>
        /// Application-wide settings provider.
        /// </summary>
        ISettingsProvider SettingsProvider { get; }

        /// <summary>
        /// Tells whether the host application is busy.
        /// </summary>
        bool IsBusy { get; }

    #region Methods

        /// <summary>
        /// Gets the client for the active workbook
        /// </summary>
        IWorkbookClient GetActiveWorkbookClient();

        /// <summary>
        /// Gets all workbook references that are currently open
        /// </summary>
        IEnumerable<IWorkbookClient> GetAllOpenContainerClients();

        /// <summary>
        /// Gets document properties client
        /// </summary>
        /// <param name="areGroupsSupported">True to presented option to convert selected element as group, otherwise false.</param>
        IDocumentPropertiesClient GetDocumentPropertiesClient(bool areGroupsSupported, bool isSetValuesSupported);

        /// <summary>
        /// Gets the selection properties dialog client.
        /// </summary>
        ISelectionPropertiesClient GetSelectionPropertiesClient();

        /// <summary>
        /// Gets the label definitions dialog client.
        /// </summary>
        ILabelDefinitionsClient GetLabelDefinitionsClient();

        /// <summary>
        /// Runs the action with screen updating turned off for its duration.
        /// </summary>
        void ExecuteWithoutScreenUpdates(Action action);
        /// <summary>
        /// Returns whether the action could be run.
        /// </summary>
        bool TryExecute(Action action);

        /// <summary>
        /// Marshals the function onto the UI thread and returns its result.
        /// </summary>
        TResult ExecuteOnUIThread<TResult>(Func<TResult> func);

        /// <summary>
        /// Some versions of excel need to clean up various resources when user 
        /// closes out the associated workbook.
        /// </summary>
        void CleanUp(Identity workbookIdentity);

        /// <summary>
        /// Gets the <see cref="ISuppressionLocationsClient"/>.
        /// </summary>
        ISuppressionLocationsClient GetSuppressionLocationClient(Identity identity);

        /// <summary>
        /// Cleans up resources for all workbooks, as opposed to the overload that takes one
        /// workbook identity.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Passing a cancellation token source lets the progress display cancel the operation.
        /// </summary>
        IProgressClient GetProgressClient(bool isModal, string title, CancellationTokenSource cancellationTokenSource);
        /// <summary>
        /// Progress display without a cancellation token source.
        /// </summary>
        IProgressClient GetProgressClient(bool isModal, string title);
        /// <summary>
        /// The status info provider supplies detailed keyed progress status to the display.
        /// </summary>
        IProgressClient GetProgressClient(bool isModal, string title, IKeyedDetailedProgressStatusInfoProvider statusInfoProvider, CancellationTokenSource cancellationTokenSource);
        
        /// <summary>
        /// Creates a manager that stores and restores the selection across refreshes.
        /// </summary>
        ISelectionManager CreateLocationStateManager();
        /// <summary>
        /// Creates a clipboard client for copy definition info.
        /// </summary>
        IClipboardClient<CopyDefinitionInfo> CreateClipboardClient();        

        /// <summary>
        /// Dialog client used for application-level prompts.
        /// </summary>
        IDialogClient DialogClient { get; }

        /// <summary>
        /// Marks the start of a drag and drop; each start is expected to be paired with a call to
        /// stop.
        /// </summary>
        void StartDragDrop();

        /// <summary>
        /// Ends a drag and drop started with the start call.
        /// </summary>
        void StopDragDrop();

    #endregion
    #region Sheet Methods

        /// <summary>
        /// Copy selected sheets to active workbook
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets);

        /// <summary>
        /// Copy selected sheets to target workbook
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        /// <param name="targetBookName">Name of the book that will received the copied sheets</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName);

        /// <summary>
        /// Copy selected sheets to target workbook before a sheet
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        /// <param name="targetBookName">Name of the book that will received the copied sheets</param>
        /// <param name="beforeSheetName">Name of the sheet before which the selected sheet will be copied</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName,
                                  string beforeSheetName);

        /// <summary>
        /// Copy selected sheets to target workbook before or after a sheet
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        /// <param name="targetBookName">Name of the book that will received the copied sheets</param>
        /// <param name="targetSheetName">Name of the sheet near where the selected sheet must be copied</param>
        /// <param name="copyAfter">True will copy sheet After and False to copy Before sheet</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName,
                                  string targetSheetName, bool copyAfter);

        /// <summary>
        /// Move selected sheets to active workbook
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets);
        /// <summary>
        /// Move selected sheets to target workbook
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        /// <param name="targetBookName">Name of the book that will received the copied sheets</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName);

        /// <summary>
        /// Move selected sheets to target workbook before a sheet
        /// </summary>
        /// <param name="bookName">Name of the book that has the original sheet</param>
        /// <param name="sheets">The information about sheets to copy</param>
        /// <param name="targetBookName">Name of the book that will received the copied sheets</param>
        /// <param name="beforeSheetName">Name of the sheet before which the selected sheet will be copied</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName,
                                  string beforeSheetName);

        /// <summary>
        /// Disables report sheet caching to file for a book
        /// </summary>
        void DisableReportingSheetCaching(string bookName);

        /// <summary>
        /// Enables report sheet caching for multiple sheets
        /// </summary>
        /// <returns>Collection of sheet identifiers which were successfully cached.</returns>
        IEnumerable<Guid> EnableReportingSheetCaching(string bookName, IEnumerable<string> sheetNames);

        /// <summary>
        /// Enables report sheet caching for multiple sheets
        /// </summary>
        void EnableReportingSheetCaching(string bookName, IEnumerable<Guid> sheetIds);

        /// <summary>
        /// Looks up a worksheet by book name and sheet id.
        /// </summary>
        IWorksheetClient GetWorksheetClient(string bookName, Guid sheetId);
        /// <summary>
        /// Tells whether a workbook with this full name is open.
        /// </summary>
        bool HasWorkbook(string fullName);

    #endregion
    }
}
