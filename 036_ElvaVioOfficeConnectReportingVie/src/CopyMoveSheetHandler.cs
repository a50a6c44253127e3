/*
 * Runs the copy-or-move-sheet flow: a dialog collects the user's choice, the service checks
 * whether that operation is allowed, and only then does the work run while the application shows
 * itself busy. A null dialog result means the user cancelled, and nothing further happens. The
 * check step may show an error or ask the user to confirm before any sheet changes. Three flags in
 * the dialog result then pick one of six service calls: to a new book, to the end of the target
 * book, or before a given sheet, each as either copy or move.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using CanCopyMoveResult = ElvaVio.OfficeConnect.Reporting.Services.CanCopyMoveResult;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    internal static class CopyMoveSheetHandler
    {
        public static void StartCopyMoveSheet(ISpreadsheetApplicationClient applicationClient, IDialogClient dialogClient, ICopyMoveSheetService copySheetMoveService, IApplicationDataStorage applicationDataStorage)
        {
            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }
            if (copySheetMoveService == null)
            {
                throw new ArgumentNullException(nameof(copySheetMoveService));
            }
            if (applicationDataStorage == null)
            {
                throw new ArgumentNullException(nameof(applicationDataStorage));
            }

            var result = applicationClient.CopyMoveSheetClient.ShowDialog(applicationDataStorage);

            // Cancel dialog
            if (result == null)
            {
                return;
            }

            // The copy check passes only the first source sheet's book location, while the move
            // check gets the whole selection.
            var canActionResult = result.CreateCopy
                ? copySheetMoveService.CanCopy(result.SourceSheets.First().BookLocationInfo, result.TargetBook)
                : copySheetMoveService.CanMove(result.SourceSheets, result.TargetBook);
            // A false answer returns before the busy block, so no sheet is touched.
            if (!CanCopyMove(dialogClient, canActionResult))
            {
                return;
            }

            applicationClient.ExecuteAsBusy(() =>
            {
                // ToNewBook is tested first, so it wins over MoveToEnd when both are set; if
                // neither is set, the sheets are placed before TargetBeforeSheet.
                if (result.ToNewBook)
                {
                    if (result.CreateCopy)
                    {
                        copySheetMoveService.Copy(result.SourceSheets);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets);
                    }
                }
                else if (result.MoveToEnd)
                {
                    // Here the target is the whole book rather than a sheet within it.
                    if (result.CreateCopy)
                    {
                        copySheetMoveService.Copy(result.SourceSheets, result.TargetBook);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets, result.TargetBook);
                    }
                }
                else
                {
                    if (result.CreateCopy)
                    {
                        copySheetMoveService.Copy(result.SourceSheets, result.TargetBeforeSheet);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets, result.TargetBeforeSheet);
                    }
                }
            });
        }

        private static bool CanCopyMove(IDialogClient dialogClient, CanCopyMoveResult result)
        {
            // This result is always refused, and the user sees a message instead of a prompt.
            if (result == CanCopyMoveResult.MoveAllSheets)
            {
                dialogClient.ShowMessage(Resources.MovingAllVisibleSheetsError);
                return false;
            }
            // Answering No cancels; Yes, like any other result value, falls through to true.
            if (result == CanCopyMoveResult.WorksheetLocationMustBeRemovedBeforePlanCopy && !dialogClient.GetYesNoInput(Resources.CopySheetDifferentInstanceMessage))
            {
                return false;
            }

            return true;
        }
    }
}
