/*
 * Shows the copy or move dialog for the sheets selected in the active workbook. It turns the
 * user's choice into a CopyMoveSheetDialogResult holding those sheets as sources and the copy
 * flag, plus an optional destination. It returns null if there is no active workbook. It also
 * returns null, after showing a message, if the workbook or any selected sheet is not a reporting
 * one, and when the dialog is cancelled. The destination is either a position before a named sheet
 * in the chosen book, the chosen book alone, or absent when no book was picked.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// Represents an interaction with the user to copy or move a report sheet.
    /// </summary>
    public class CopyMoveSheetClient : ICopyMoveSheetClient
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        public CopyMoveSheetClient(ISpreadsheetApplicationClient applicationClient, IWindowInfoProvider parentWindowInfoProvider)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        public CopyMoveSheetDialogResult ShowDialog(IApplicationDataStorage applicationDataStorage)
        {
            // Check all selected sheets are Reporting Sheets.
            IWorkbookClient workbookClient = applicationClient.GetActiveWorkbookClient();
            // A missing workbook returns before the storage argument is validated, so a null
            // storage goes unreported in that case.
            if (workbookClient == null)
            {
                return null;
            }

            if (applicationDataStorage == null)
            {
                throw new ArgumentNullException(nameof(applicationDataStorage));
            }

            // A selected sheet whose worksheet client cannot be found counts as non-reporting
            // through the ?? false fallback.
            if (!workbookClient.IsReportingWorkbook ||
                !workbookClient.SelectedSheetNames.All(s => workbookClient.GetWorksheetClient(s)?.IsReportingSheet ?? false))
            {
                applicationClient.DialogClient.ShowMessage(Strings.CannotOpenCopyMoveMessage);
                return null;
            }

            var viewModel = new CopyMoveSheetViewModel(applicationClient, applicationDataStorage);
            var window = new CopyMoveSheetWindow
            {
                DataContext = viewModel
            };

            // GetValueOrDefault turns a null result into false, so only an explicit confirmation
            // goes on.
            if (!window.ShowDialog(parentWindowInfoProvider.WindowHandle).GetValueOrDefault())
            {
                return null;
            }

            // Pass back source information.
            if (string.IsNullOrEmpty(viewModel.SelectedBook))
            {
                // With no book selected, the result carries no destination, only the sources and
                // the copy flag.
                return new CopyMoveSheetDialogResult(GetSourceSheets(workbookClient), viewModel.CreateCopy);
            }

            // Construct a destination in a form that's usable by the command processor.
            if (!string.IsNullOrEmpty(viewModel.BeforeSheet))
            {
                // The target position is identified by the before-sheet's name, with sheet id 0,
                // inside the selected book.
                return new CopyMoveSheetDialogResult(
                    GetSourceSheets(workbookClient),
                    new SheetLocationInfo(new SheetInfo(0, viewModel.BeforeSheet), viewModel.SelectedBook),
                    viewModel.CreateCopy);
            }

            // A book was chosen but no before-sheet, so the destination is the book as a whole.
            return new CopyMoveSheetDialogResult(GetSourceSheets(workbookClient), new BookLocationInfo(viewModel.SelectedBook), viewModel.CreateCopy);
        }

        /// <summary>
        /// Each selected sheet becomes a location with its sheet id, index and name in the active
        /// workbook. Because Select is deferred, the worksheet clients are looked up only when the
        /// caller enumerates the result.
        /// </summary>
        private static IEnumerable<SheetLocationInfo> GetSourceSheets(IWorkbookClient workbookClient)
        {
            return workbookClient.SelectedSheetNames.Select(s =>
            {
                IWorksheetClient worksheetClient = workbookClient.GetWorksheetClient(s);
                return new SheetLocationInfo(new SheetInfo(worksheetClient.GetSheetId(), worksheetClient.Index, s),
                    workbookClient.FullName);
            });
        }
    }
}
