/*
 * Exposes a running Excel instance to the reporting layer: it wraps workbooks and worksheets in
 * client objects, runs caller actions with screen updates, events and calculation switched off,
 * and turns Excel timeouts and busy COM errors into ApplicationClientException. Copying and moving
 * sheets all goes through CopyMoveSheets, which validates input, resolves the source sheet group
 * and target workbook, and picks one of three CopyMove overloads by whether there is a target
 * sheet, a move-to-end request, or neither. Each of those overloads then reads back where Excel
 * placed the sheets. A per-book worksheet cache is filled by EnableReportingSheetCaching, read by
 * GetWorksheetClient, and released by DisableReportingSheetCaching through a consumer counter, so
 * nested enable/disable pairs must stay balanced. Suppression location clients are kept per
 * identity until one of the CleanUp overloads or Dispose releases them.
 */
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using Microsoft.Office.Interop.Excel;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Action = System.Action;
using Dispatcher = System.Windows.Threading.Dispatcher;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;
using IWorksheetClient = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IWorksheetClient;
using IWorksheetClientAsync = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IWorksheetClientAsync;
using IWorkbookClient = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IWorkbookClient;
using IWorkbookClientAsync = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IWorkbookClientAsync;
using IDocumentContainerClient = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IDocumentContainerClient;
using IDocumentContainerClientAsync = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IDocumentContainerClientAsync;
using ISelectionManager = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.ISelectionManager;
using Range = Microsoft.Office.Interop.Excel.Range;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// This class represents the client for Excel application manager.
    /// </summary>
    public sealed partial class ApplicationClient : SpreadsheetApplicationClientCore, ISpreadsheetApplicationClient
    {
        /// <summary>
        /// The window id used for Excel.
        /// </summary>
        private const int ExcelApplicationWindowId = 100;

        /// <summary>
        /// Names of the sheet custom properties that ClearCustomProperties deletes from sheets
        /// moved into another workbook. The set is built once, on first use, and Contains compares
        /// names with case sensitivity.
        /// </summary>
        private static readonly Lazy<HashSet<string>> allCustomPropertyNames = new Lazy<HashSet<string>>(() => new HashSet<string>
        {
            "CurrentId",
            "AdaptiveReportingSheetKey",
            "AdaptivePlanningSheet",
            "AdaptiveCustomXmlPartId"
        });

        /// <summary>
        /// Used by ExecuteOnUIThread to run delegates synchronously on the dispatcher's thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// The Excel object model root. Every workbook and sheet lookup, the cursor, the screen and
        /// calculation settings, and undo go through it.
        /// </summary>
        private readonly ExcelApplication application;

        /// <summary>
        /// Holds one suppression client per workbook identity. Entries are created on demand by
        /// GetSuppressionLocationClient and disposed by CleanUp. This is a plain Dictionary, so
        /// access to it is not synchronized.
        /// </summary>
        private readonly Dictionary<Identity, SuppressionLocationsClient> suppressionLocationClients;

        /// <summary>
        /// Keyed by the book name string that callers pass in. The same name must be used for
        /// enable, lookup and disable, otherwise the entry is missed.
        /// </summary>
        private readonly ConcurrentDictionary<string, WorksheetCache> reportSheetClientsCache;


        /// <inheritdoc />
        public event EventHandler<SheetEventArgs> SheetCalculate;

        /// <inheritdoc />
        public event EventHandler<SheetEventArgs> SheetActivate;

        /// <inheritdoc />
        public DateTimeFormatInfo DateTimeFormatInfo => new CultureInfo(1033).DateTimeFormat;

        /// <inheritdoc />
        public bool HasActiveWorkbook => application.ActiveWorkbook != null;

        /// <inheritdoc />
        public int MaxSheetNameLength => 31;

        /// <inheritdoc />
        public ISpreadsheetRibbonClient RibbonClient { get; }

        /// <inheritdoc />
        public bool IsBusy => !application.Ready || application.IsInEditMode();

        /// <inheritdoc />
        public IRepeatingReportClient RepeatingReportClient => new RepeatingReportClient(DialogClient);

        /// <inheritdoc />
        public ILocationProvider LocationProvider { get; }

        /// <inheritdoc />
        public IDialogClient DialogClient { get; }

        /// <inheritdoc />
        public ISettingsProvider SettingsProvider { get; }

        /// <inheritdoc />
        public IApplicationSettings ApplicationSettings { get; }

        /// <inheritdoc />
        public OfficeConnect.Locations.ILocationManager LocationManager { get; }

        /// <inheritdoc />
        public OfficeConnect.Locations.ILocationManagerAsync LocationManagerAsync => LocationManager;

        /// <summary>
        /// Supplied by the constructor and only exposed by this class.
        /// </summary>
        public IHiddenSheetClient HiddenSheetClient { get; }

        /// <inheritdoc />
        public bool IsCalculationChanging => ExcelCalculationUtility.IsCalculationChanging;

        /// <inheritdoc />
        public IWorkbookClient GetActiveWorkbookClient()
        {
            // ActiveWorkbook is null when Excel has no open workbook, so callers get null rather
            // than a wrapper around nothing.
            var workbook = application.ActiveWorkbook;
            return workbook == null ? null : new WorkbookClient(workbook, this);
        }

        /// <inheritdoc />
        public IEnumerable<IWorkbookClient> GetAllOpenContainerClients()
        {
            // The iterator is lazy: nothing is read from Excel until it is enumerated, and each
            // enumeration creates new WorkbookClient wrappers.
            foreach (Workbook workbook in application.Workbooks)
            {
                yield return new WorkbookClient(workbook, this);
            }
        }

        /// <inheritdoc />
        public bool HasWorkbook(string fullName)
        {
            // Case-sensitive ordinal match on FullName, so a path that differs only in letter case
            // is reported as not open.
            return GetAllOpenContainerClients().Any(c => c.FullName.Equals(fullName, StringComparison.Ordinal));
        }

        /// <inheritdoc />
        public async Task<bool> HasWorkbookAsync(string fullName)
        {
            // HasWorkbookInternal finishes synchronously, so this await never yields; the whole
            // check runs on the calling thread.
            return await HasWorkbookInternal(fullName);
        }

        /// <inheritdoc />
        public void ExecuteWithoutScreenUpdates(Action action)
        {
            // Checked here so a null action fails before the Excel screen settings are touched.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            application.ExecuteWithoutScreenUpdates(action);
        }

        /// <inheritdoc />
        public TResult ExecuteOnUIThread<TResult>(Func<TResult> func)
        {
            Throw.IfNull(func, nameof(func));

            // Dispatcher.Invoke blocks the caller until func has run on the dispatcher thread, and
            // returns its result. Exceptions thrown by func surface at this call.
            return dispatcher.Invoke(func);
        }

        /// <inheritdoc cref="ISpreadsheetApplicationClient" />
        public bool TryExecute(Action action)
        {
            // The result comes from the TryExecute extension on the Excel application, which
            // reports success as a bool.
            return application.TryExecute(action);
        }

        /// <inheritdoc cref="ISpreadsheetApplicationClient" />
        public Task<bool> TryExecuteAsync(Action action)
        {
            // Runs synchronously and wraps the finished result in a Task, so the work is already
            // done when this returns.
            return Task.FromResult(TryExecute(action));
        }

        /// <inheritdoc />
        public override async Task TryExecute(Action action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The same timeout, progress and cancellation values are passed to whichever path is
            // taken. Only the choice of screen-update suppression differs.
            try
            {
                if (suppressScreenUpdates)
                {
                    await application.TryExecuteWithoutScreenUpdates(action, timeout, progressProvider, currentMessage, waitMessage, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await application.TryExecute(action, timeout, progressProvider, currentMessage, waitMessage, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (TimeoutException e)
            {
                // A TimeoutException means Excel did not become available within the timeout. It
                // is logged and rethrown as ApplicationClientException with the original as inner
                // exception; any other exception passes through unchanged.
                Logger.WriteVerbose("Timeout occurred waiting for Excel to become available");

                throw new ApplicationClientException(e.Message, e);
            }
        }

        /// <inheritdoc />
        Task<T> ISpreadsheetApplicationClientAsync.TryExecute<T>(Func<T> func, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            // The generic form is handed to the base class implementation unchanged, so it follows
            // the base class's timeout and exception handling rather than the catch blocks used in
            // this class.
            return base.TryExecute(func, suppressScreenUpdates, timeout, progressProvider, currentMessage, waitMessage, cancellationToken);
        }

        /// <inheritdoc />
        public async Task TryExecuteAsync(Func<Task> action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            // Async counterpart of the Action overload: the awaited delegate runs through the
            // async Excel helpers, and timeouts are translated the same way.
            try
            {
                if (suppressScreenUpdates)
                {
                    await application.TryExecuteWithoutScreenUpdatesAsync(action, timeout, progressProvider, currentMessage, waitMessage, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await application.TryExecuteAsync(action, timeout, progressProvider, currentMessage, waitMessage, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (TimeoutException e)
            {
                // Callers only need to catch ApplicationClientException to detect a timeout,
                // whether the screen-suppressing or the plain path was used.
                Logger.WriteVerbose("Timeout occurred waiting for Excel to become available");

                throw new ApplicationClientException(e.Message, e);
            }
        }

        /// <inheritdoc />
        public async Task TryExecuteAsync(Func<Task> action)
        {
            // This overload does no waiting or retrying. It awaits the action directly and only
            // translates failures.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The catch order matters: the AggregateException filter is tested first, then a bare
            // COMException, then TimeoutException. Each filter rejects exceptions it does not
            // match, and those propagate unchanged.
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (AggregateException e) when (e.Flatten().InnerExceptions.Any(ex => (ex is COMException comEx && (comEx.ErrorCode == -2146777998 || comEx.ErrorCode == -2147417846)) || ex is TimeoutException))
            {
                // Flattening unwraps nested AggregateExceptions, so a matching COM error code or a
                // TimeoutException anywhere inside still qualifies for translation.
                Logger.WriteVerbose("Excel object model couldn't be queried or updated as it is busy. {0}", e);
                throw new ApplicationClientException(e.Message, e);
            }
            catch (COMException e) when (e.ErrorCode == -2146777998 || e.ErrorCode == -2147417846)
            {
                // The same two COM error codes as the aggregate filter, for when the exception is
                // thrown directly and not wrapped.
                Logger.WriteVerbose("Excel object model couldn't be queried or updated as it is busy. {0}", e);
                throw new ApplicationClientException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                // A direct timeout is logged and wrapped the same way as in the other TryExecute
                // overloads.
                Logger.WriteVerbose("Timeout occurred waiting for Excel to become available");
                throw new ApplicationClientException(e.Message, e);
            }
        }

        /// <inheritdoc />
        public IWorkbookClient GetContainerClient(Guid documentId)
        {
            // Each workbook client's document id is compared with the requested one.
            // SingleOrDefault throws InvalidOperationException if two open workbooks match, and
            // the ?? throw covers the case where none match.
            return GetAllOpenContainerClients().SingleOrDefault(c => documentId.Equals(c.GetDocumentId())) ?? throw new InvalidOperationException("No workbook client exists for the given document id: " + documentId);
        }

        /// <inheritdoc />
        public IWorkbookClient GetContainerClient(string fullName)
        {
            // Exact, case-sensitive full-name match. The same single-match rule applies, and no
            // match raises InvalidOperationException.
            return GetAllOpenContainerClients().SingleOrDefault(c => fullName.Equals(c.FullName, StringComparison.Ordinal)) ?? throw new InvalidOperationException("No workbook client exists for the given name: {0}" + fullName);
        }

        /// <inheritdoc />
        public IWorkbookClient GetContainerClient(Identity containerIdentity)
        {
            // Matching uses Identity.Equals on each client's Identity. A null containerIdentity
            // throws NullReferenceException inside the lambda once a workbook is enumerated.
            return GetAllOpenContainerClients().SingleOrDefault(c => containerIdentity.Equals(c.Identity)) ?? throw new InvalidOperationException("No workbook client exists for the given identity: {0}" + containerIdentity);
        }

        /// <inheritdoc />
        public void CleanUp(Identity workbookIdentity)
        {
            // A null identity is rejected before it can reach the Dictionary lookup, which would
            // throw on a null key.
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            // The entry is removed before it is disposed, so a later GetSuppressionLocationClient
            // call for this identity creates a fresh client. An unknown identity is silently
            // ignored.
            if (suppressionLocationClients.TryGetValue(workbookIdentity, out var suppressionClient))
            {
                suppressionLocationClients.Remove(workbookIdentity);
                suppressionClient.Dispose();
            }
        }

        /// <summary>
        /// Creates an ISelectionManager
        /// </summary>
        /// <returns>ISelectionManager</returns>
        public ISelectionManager CreateLocationStateManager()
        {
            // Creates a new manager over the same Excel application on every call; nothing is
            // cached.
            return new ApplicationSelectionManager(application);
        }

        /// <inheritdoc />
        public ISuppressionLocationsClient GetSuppressionLocationClient(Identity identity)
        {
            // Same null guard as CleanUp, for the same Dictionary key reason.
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Lazily creates one client per identity, so repeated calls with an equal Identity
            // return the same instance until CleanUp disposes it.
            if (!suppressionLocationClients.TryGetValue(identity, out var suppressionClient))
            {
                suppressionClient = new SuppressionLocationsClient();
                suppressionLocationClients.Add(identity, suppressionClient);
                return suppressionClient;
            }

            return suppressionClient;
        }

        /// <inheritdoc />
        public IClipboardClient<CopyDefinitionInfo> CreateClipboardClient() => new ClipboardClient();

        /// <inheritdoc />
        public void CleanUp()
        {
            // Every cached client is disposed before the dictionary is emptied, so nothing stays
            // referenced after this.
            foreach (var client in suppressionLocationClients.Values)
            {
                client.Dispose();
            }

            // After clearing, GetSuppressionLocationClient starts creating clients afresh.
            suppressionLocationClients.Clear();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The suppression clients are released before the application window is disposed.
            CleanUp();

            applicationWindow.Dispose();
        }

        /// <summary>
        /// Sheet change handler: it stops the drag-and-drop operation, then reverts the change that
        /// triggered the event.
        /// </summary>
        private void OnSheetChange(object Sh, Range Target)
        {
            StopDragDrop();

            //Ignore a drag and drop operations in Excel, by doing undo on Excel
            application.Undo();
        }

        /// <inheritdoc />
        public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets)
        {
            // A null target sends the request to the last fallback in CopyMoveSheets, so the
            // sheets are copied into a new workbook.
            return CopyMoveSheets(bookName, sheets, null, copy: true);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName)
        {
            // moveToEnd places the copies after the target book's last sheet with Visible equal to
            // -1.
            if (string.IsNullOrEmpty(targetBookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // If targetBookName equals bookName (ignoring case), the copies land at the end of the
            // source book itself.
            return CopyMoveSheets(bookName, sheets, targetBookName, copy: true, moveToEnd: true);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName)
        {
            // Both names are required, because the copies are placed directly before the named
            // sheet.
            if (string.IsNullOrEmpty(targetBookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(targetBookName));
            }

            if (string.IsNullOrEmpty(beforeSheetName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(beforeSheetName));
            }

            // With copyAfterTarget left at its default of false, the copies land before
            // targetSheetName.
            return CopyMoveSheets(bookName, sheets, targetBookName, copy: true, targetSheetName: beforeSheetName);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string targetSheetName, bool copyAfter)
        {
            // General form: copyAfter picks between the After and Before placement relative to
            // targetSheetName.
            if (string.IsNullOrEmpty(targetBookName))
            {
                throw new ArgumentException("The target book name cannot be null or empty.", nameof(targetBookName));
            }

            if (string.IsNullOrEmpty(targetSheetName))
            {
                throw new ArgumentException("The target sheet name cannot be null or empty.", nameof(targetSheetName));
            }

            // The After placement also shifts the computed start index past the sheets that follow
            // the target and do not have Visible equal to -1.
            return CopyMoveSheets(bookName, sheets, targetBookName, copy: true, targetSheetName: targetSheetName, copyAfterTarget: copyAfter);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets)
        {
            // No target workbook means Excel moves the sheets into a new workbook.
            return CopyMoveSheets(bookName, sheets, null, copy: false);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName)
        {
            // Moves are routed like copies; the copy flag only changes the Excel call made and
            // whether custom properties are cleared.
            if (string.IsNullOrEmpty(targetBookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(targetBookName));
            }

            // A move to the end of another workbook also strips the listed custom properties from
            // each moved sheet.
            return CopyMoveSheets(bookName, sheets, targetBookName, copy: false, moveToEnd: true);
        }

        /// <inheritdoc />
        public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName)
        {
            // Both names are required for a before-sheet move.
            if (string.IsNullOrEmpty(targetBookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(targetBookName));
            }

            if (string.IsNullOrEmpty(beforeSheetName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(beforeSheetName));
            }

            // Moved sheets are placed directly before beforeSheetName in the target book.
            return CopyMoveSheets(bookName, sheets, targetBookName, copy: false, targetSheetName: beforeSheetName);
        }

        /// <inheritdoc />
        public void ExecuteAsBusy(Action action)
        {
            // Rejected before the cursor changes, so an invalid call leaves the cursor untouched.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The previous cursor is saved so it can be restored even if the action throws.
            var oldCursor = application.Cursor;
            try
            {
                application.Cursor = XlMousePointer.xlWait;

                action();
            }
            finally
            {
                // Restored in finally, so an exception from the action still leaves Excel's cursor
                // as it was.
                application.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Maps the copy flag and placement side onto the four Excel Copy/Move calls with a Before
        /// or After anchor. The anchor is dynamic, so it may be any sheet type.
        /// </summary>
        private static void CopyMove(Sheets sourceWorksheets, dynamic targetWorksheet, bool copy, bool afterTarget)
        {
            if (copy)
            {
                if (afterTarget)
                {
                    sourceWorksheets.Copy(After: targetWorksheet);
                    return;
                }

                sourceWorksheets.Copy(Before: targetWorksheet);
                return;
            }

            if (afterTarget)
            {
                sourceWorksheets.Move(After: targetWorksheet);
                return;
            }

            sourceWorksheets.Move(Before: targetWorksheet);
        }

        /// <summary>
        /// Deletes only the custom properties whose names are in allCustomPropertyNames; other
        /// properties on the sheet are kept.
        /// </summary>
        private static void ClearCustomProperties(Worksheet sheet)
        {
            // Listed first: deleting while enumerating the live COM collection skips properties.
            var existingCustomProperties = sheet.CustomProperties.OfType<CustomProperty>().Where(p => allCustomPropertyNames.Value.Contains(p.Name)).ToList();

            // The snapshot list is enumerated here, so each Delete call acts on a stable list.
            foreach (var property in existingCustomProperties)
            {
                property.Delete();
            }
        }

        /// <summary>
        /// Handles placement relative to a named anchor sheet, then reads back the index and name
        /// of each inserted sheet.
        /// </summary>
        private static CopyMoveSheetResult CopyMove(Sheets sourceWorksheets, dynamic targetWorksheet, IList<SheetInfo> sheetList, Workbook targetWorkbook, bool copy, bool afterTarget, bool differentWorkbook)
        {
            var results = new List<CopyMoveSheetResultEntry>();

            // The anchor's Index is read after the operation, so it already reflects the sheets
            // inserted before it.
            CopyMove(sourceWorksheets, targetWorksheet, copy, afterTarget);

            // Example for Before: the anchor starts at 3 and 2 sheets are inserted, so it is now
            // at 5; the start index is 5-2=3 and the end index is 4.
            int targetIndex = targetWorksheet.Index;

            // Excel's "After" placement skips hidden sheets that directly follow the target. This
            // loop advances targetIndex past each following sheet whose Visible is not -1, so the
            // block is found where Excel actually put it.
            if (afterTarget)
            {
                // Example: the anchor is at 5, and sheets 6 and 7 do not have Visible equal to -1.
                // targetIndex becomes 7, so 3 sheets after it occupy indices 8 to 10.
                var nextSheet = targetWorksheet.Next;
                while (nextSheet != null && nextSheet.Visible != -1)
                {
                    targetIndex++;
                    nextSheet = nextSheet.Next;
                }
            }
            // n is the number of requested sheets, which sets the width of the index range to read
            // back.
            var n = sheetList.Count;
            // After: the range runs from targetIndex+1 to targetIndex+n. Before: it runs from
            // targetIndex-n to targetIndex-1, the n slots just in front of the shifted anchor.
            var start = afterTarget ? targetIndex + 1 : targetIndex - n;
            var end = afterTarget ? targetIndex + n : targetIndex - 1;
            var info = new StringBuilder();
            for (var i = start; i <= end; i++)
            {
                // Sheets counts chart sheets too, so its index matches the sheets' Index.
                dynamic insertedSheet = targetWorkbook.Sheets[i];
                // Inserted sheets are paired with the input list by position, which relies on
                // Excel keeping the group in the same order as sheetList.
                var sheetInfo = sheetList[i - start];
                // Index and name are read back from Excel because a copy can get a different name
                // from its source, for example when the name is already taken.
                int index = insertedSheet.Index;
                string name = insertedSheet.Name;
                // Only moves into another workbook clear custom properties. Copies, and moves
                // inside one workbook, keep them.
                if (!copy & differentWorkbook)
                {
                    // Remove the workbook info stored in the CustomProperties to avoid
                    // metadata inconsistency if the user copy and paste the sheet (they
                    // questions which may change).
                    ClearCustomProperties(insertedSheet);
                }
                // Each log line pairs the original name with the new position and name.
                info.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", sheetInfo.SheetName, index, name));
                // The entry maps the caller's SheetInfo to the sheet's actual new index and name
                // in the target workbook.
                results.Add(new CopyMoveSheetResultEntry(sheetInfo, new SheetInfo(index, name)));
            }

            var targetBookName = targetWorkbook.Name;
            // A single information entry covers the whole operation once every sheet has been read
            // back.
            Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, info.ToString());
            return new CopyMoveSheetResult(targetBookName, results);
        }

        #region Out of the DLL to VSTO
        /// <summary>
        /// Appends after the last sheet with Visible equal to -1 in the target, and works out from
        /// that anchor's index where the first inserted sheet ended up.
        /// </summary>
        private static CopyMoveSheetResult CopyMove(Sheets sourceWorksheets, IList<SheetInfo> sheetList, Workbook targetWorkbook, bool copy, bool differentWorkbook)
        {
            var results = new List<CopyMoveSheetResultEntry>();

            // If no sheet qualifies, this returns a null sheet and an index of 0.
            var lastInfo = GetLastVisibleSheet(targetWorkbook);
            var targetWorksheet = lastInfo.Sheet;
            var insertIndex = lastInfo.Index; //SheetInfo uses base-1 indexing.

            if (copy)
            {
                // A copy never removes anything, so the first copy sits at the anchor's index plus
                // one. Example: anchor at 4 means the copies start at 5.
                sourceWorksheets.Copy(After: targetWorksheet);
                insertIndex++;
            }
            else
            {
                // For a different workbook, subtracting -1 adds one, so the start is the anchor's
                // index plus one, the same as for a copy.
                sourceWorksheets.Move(After: targetWorksheet);
                // On a move within the workbook, a sheet at or before the anchor leaves a gap when
                // it is taken out, so the anchor's index ends up pointing at the last moved sheet.
                // Example: anchor at 10 with 3 sheets moved gives a start of 8. Sheets moved in
                // from another workbook start right after the anchor, as copies do.
                insertIndex -= differentWorkbook ? -1 : (sheetList.Count - 1);
            }

            // insertIndex + i walks the contiguous block of inserted sheets, pairing each one with
            // the input list by position.
            var info = new StringBuilder();
            for (int i = 0; i < sheetList.Count; i++)
            {
                // Sheets includes chart sheets, so its index matches the sheets' Index.
                dynamic insertedSheet = targetWorkbook.Sheets[insertIndex + i];
                // The position in sheetList and the offset from insertIndex advance together, so
                // index i of the input is paired with sheet insertIndex+i.
                var sheetInfo = sheetList[i];
                int index = insertedSheet.Index;
                string name = insertedSheet.Name;
                // Same rule as the anchored overload: only cross-workbook moves strip the listed
                // properties.
                if (!copy & differentWorkbook)
                {
                    // Remove the workbook info stored in the CustomProperties to avoid
                    // metadata inconsistency if the user copy and paste the sheet (they
                    // questions which may change).
                    ClearCustomProperties(insertedSheet);
                }
                info.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", sheetInfo.SheetName, index, name));
                // Index and name are taken from the sheet Excel returns at the computed position,
                // not from the input.
                results.Add(new CopyMoveSheetResultEntry(sheetInfo, new SheetInfo(index, name)));
            }

            var targetBookName = targetWorkbook.Name;
            // Logged with the target book's name, in the same format as the other overloads.
            Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, info.ToString());
            return new CopyMoveSheetResult(targetBookName, results);
        }

        /// <summary>
        /// Fallback used when there is no anchor sheet and no move-to-end request. Copy or Move
        /// with no arguments makes Excel put the sheets into a new workbook.
        /// </summary>
        private CopyMoveSheetResult CopyMove(Sheets sourceWorksheets, IList<SheetInfo> sheetList, bool copy)
        {
            if (copy)
            {
                // The new workbook is not inspected afterwards, so the results are built from the
                // input alone.
                sourceWorksheets.Copy();
            }
            else
            {
                sourceWorksheets.Move();
            }

            var results = new List<CopyMoveSheetResultEntry>();
            var info = new StringBuilder();
            // Each entry maps a SheetInfo to itself, so the reported index and name are the source
            // values, not positions read back from the new workbook.
            foreach (var sheetInfo in sheetList)
            {
                results.Add(new CopyMoveSheetResultEntry(sheetInfo, sheetInfo));
                info.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", sheetInfo.SheetName, sheetInfo.SheetIndex, sheetInfo.SheetName));
            }

            // The target name is taken from the last entry in Workbooks, which is assumed to be
            // the workbook Excel just created.
            var targetBookName = application.Workbooks[application.Workbooks.Count].Name;
            Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, info.ToString());
            return new CopyMoveSheetResult(targetBookName, results);
        }
        #endregion

        /// <summary>
        /// Scans every sheet, chart sheets included, and keeps the highest Index among those with
        /// Visible equal to -1.
        /// </summary>
        private static (dynamic Sheet, int Index) GetLastVisibleSheet(Workbook book)
        {
            dynamic lastVisibleSheet = null;
            // Starting at 0 means that when no sheet qualifies, the method returns (null, 0).
            int greatestIndex = 0;

            foreach (dynamic sheet in book.Sheets)
            {
                if (sheet.Visible == -1)
                {
                    int currentIndex = sheet.Index;
                    // A strict less-than keeps the first sheet found at the greatest index.
                    if (greatestIndex < currentIndex)
                    {
                        greatestIndex = currentIndex;
                        lastVisibleSheet = sheet;
                    }
                }
            }

            // The index is 1-based, like Excel's Sheet.Index.
            return (lastVisibleSheet, greatestIndex);
        }

        /// <inheritdoc />
        public void EnableReportingSheetCaching(string bookName, IEnumerable<Guid> sheetIds)
        {
            // A null id list is treated as empty, so only the cache reset and counter increment
            // take effect.
            if (sheetIds == null)
            {
                sheetIds = new HashSet<Guid>();
            }

            // Copying into a HashSet removes duplicate ids, so the count check below compares
            // distinct ids.
            var queryableSheetsIds = new HashSet<Guid>(sheetIds);

            // An unknown book leaves the cache and the counter untouched. A later
            // DisableReportingSheetCaching call therefore has nothing to balance.
            var workbook = application.GetWorkbook(bookName);
            if (workbook == null)
            {
                return;
            }

            // GetOrAdd reuses an existing entry, so consumers already holding it see the cleared
            // and refilled dictionary.
            var cacheEntry = reportSheetClientsCache.GetOrAdd(bookName, _ => new WorksheetCache());

            // Remove cached entries to avoid memory leaks because of COM leaking, yet still having enough performance for nagivation.
            // Another consumer might still be using the cache right now, so we can't simply create a new instance.
            cacheEntry.Cache.Clear();

            // Increment counter so that multiple nested invocation (e.g. Refresh within a Refresh) don't conflict with each other.
            cacheEntry.CacheConsumerCounter.Increment();

            // Only Worksheet objects are wrapped; chart sheets in Sheets are skipped by OfType.
            foreach (var worksheetClient in ((IEnumerable)workbook.Sheets).OfType<Worksheet>().Select(s => new WorksheetClient(s)))
            {
                // Sheets whose id is not in the requested set are wrapped to read their id, but
                // are not stored.
                var sheetId = worksheetClient.GetSheetId();
                if (queryableSheetsIds.Contains(sheetId))
                {
                    // The indexer overwrites an existing entry with the same id rather than
                    // throwing.
                    cacheEntry.Cache[sheetId] = worksheetClient;
                }

                // terminates loop as soon as we found all the sheets mentioned
                if (queryableSheetsIds.Count == cacheEntry.Cache.Count)
                {
                    // Example: 2 ids requested and both found after the 3rd sheet, so the
                    // remaining sheets are never wrapped. With no ids requested, 0 equals 0 and
                    // the loop stops after the first sheet.
                    return;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<Guid> EnableReportingSheetCaching(string bookName, IEnumerable<string> sheetNames)
        {
            // Returns the ids that were actually cached, so callers can tell which sheets were
            // found.
            var cachedSheetIds = new HashSet<Guid>();

            // An unknown book returns an empty set and leaves the counter unchanged.
            var workbook = application.GetWorkbook(bookName);
            if (workbook == null)
            {
                return cachedSheetIds;
            }

            var cacheEntry = reportSheetClientsCache.GetOrAdd(bookName, _ => new WorksheetCache());

            // Remove cached entries to avoid memory leaks because of COM leaking, yet still having enough performance for nagivation.
            // Another consumer might still be using the cache right now, so we can't simply create a new instance.
            cacheEntry.Cache.Clear();

            // Increment counter so that multiple nested invocation (e.g. Refresh within a Refresh) don't conflict with each other.
            cacheEntry.CacheConsumerCounter.Increment();

            // If names are given, each name is looked up directly through the Worksheets indexer.
            // Otherwise every worksheet in the book is wrapped.
            IEnumerable<IWorksheetClient> cache = !sheetNames.IsNullOrEmpty()
                ? sheetNames.Select(s => new WorksheetClient(workbook.Worksheets[s]))
                : ((IEnumerable)workbook.Worksheets).Cast<Worksheet>().Select(s => new WorksheetClient(s));

            // The Select is deferred, so each Worksheets lookup happens as the loop reaches it.
            foreach (var worksheetClient in cache)
            {
                var sheetId = worksheetClient.GetSheetId();
                // Sheets with an empty id and protected sheets are wrapped but neither cached nor
                // reported.
                if (sheetId != Guid.Empty && !worksheetClient.IsProtected)
                {
                    cacheEntry.Cache[sheetId] = worksheetClient;
                    cachedSheetIds.Add(sheetId);
                }
            }

            // The returned set lists only the sheets that passed the id and protection filter.
            return cachedSheetIds;
        }

        /// <inheritdoc />
        public void DisableReportingSheetCaching(string bookName)
        {
            // Each call undoes one enable. Example: two nested enables take the counter to 2; the
            // first disable leaves it at 1 and keeps the entry, and the second drops it to 0 and
            // removes it.
            if (reportSheetClientsCache.TryGetValue(bookName, out var cacheEntry))
            {
                cacheEntry.CacheConsumerCounter.Decrement();
                if (cacheEntry.CacheConsumerCounter.Value <= 0)
                {
                    // Removing the entry releases the cached worksheet clients for this book.
                    reportSheetClientsCache.TryRemove(bookName, out _);
                }
            }
        }

        /// <inheritdoc />
        public IWorksheetClient GetWorksheetClient(string bookName, Guid sheetId)
        {
            // A cache hit is returned without touching Excel; a miss falls through to a live scan.
            IWorksheetClient client = null;
            if (reportSheetClientsCache.TryGetValue(bookName, out var cacheEntry))
            {
                // TryGetValue leaves client null when the id is not cached.
                cacheEntry.Cache.TryGetValue(sheetId, out client);
            }

            // Fallback to query worksheet on the fly
            if (client == null)
            {
                // The live scan covers only Worksheet objects and returns the first sheet whose
                // reporting key matches.
                var workbook = application.GetWorkbook(bookName);
                var worksheet = workbook.Sheets.OfType<Worksheet>().FirstOrDefault(s => s.GetReportingSheetKey() == sheetId);
                if (worksheet != null)
                {
                    // This client is not added to the cache, so repeated misses rescan the
                    // workbook each time.
                    client = new WorksheetClient(worksheet);
                }
            }

            // Returns null when the sheet is neither cached nor found in the workbook.
            return client;
        }

        /// <inheritdoc />
        public Task<IWorksheetClientAsync> GetWorksheetClientAsync(string bookName, Guid sheetId)
        {
            // The lookup finishes synchronously before the completed task is returned.
            return Task.FromResult<IWorksheetClientAsync>(GetWorksheetClient(bookName, sheetId));
        }

        /// <inheritdoc />
        public string GetListSeparator()
        {
            // Delegates to the application extension that supplies Excel's list separator.
            return application.GetListSeparator();
        }

        /// <inheritdoc />
        public async Task ExecuteWithoutScreenUpdatesAsync(Func<Task> action)
        {
            // The settings are read and switched off as the synchronous overload does, and
            // restored only when the action's task completes, so screen updates stay off for its
            // whole run without blocking the calling thread while it is awaited.
            bool screenUpdating = application.ScreenUpdating;
            // Event, page-break and calculation settings are captured before any of them change,
            // so the finally block can restore each to its prior value.
            bool enableEvents = application.EnableEvents;
            bool hasActiveSheet = application.ActiveSheet != null;
            // DisplayPageBreaks is read only when there is an active sheet, since the property
            // belongs to the sheet.
            bool displayPageBreaks = hasActiveSheet && application.ActiveSheet.DisplayPageBreaks;
            XlCalculation calculate = application.Calculation;

            try
            {
                // Screen updates and events are switched off first; calculation is set to manual
                // last.
                application.ScreenUpdating = false;
                application.EnableEvents = false;
                if (hasActiveSheet)
                {
                    application.ActiveSheet.DisplayPageBreaks = false;
                }

                // Calculation goes through ExcelCalculationUtility rather than a direct property
                // write.
                ExcelCalculationUtility.SetCalculation(application, XlCalculation.xlCalculationManual);

                // ConfigureAwait(false) means the code after the await, including the restore, can
                // run on another thread.
                await action().ConfigureAwait(false);
            }
            finally
            {
                // Restored in finally, so the settings return even if the action faults.
                application.ScreenUpdating = screenUpdating;
                application.EnableEvents = enableEvents;
                if (hasActiveSheet)
                {
                    // The restore is applied to whatever sheet is active when the action
                    // completes.
                    application.ActiveSheet.DisplayPageBreaks = displayPageBreaks;
                }

                // Calculation is restored last, after screen updating, events and page breaks.
                ExcelCalculationUtility.SetCalculation(application, calculate);
            }
        }

        /// <summary>
        /// Raises SheetCalculate for worksheet calculation events, through the shared sheet-event
        /// helper.
        /// </summary>
        private void FireSheetCalculate(object sheet)
        {
            HandleSheetEvent(sheet, SheetCalculate);
        }

        /// <summary>
        /// Raises SheetActivate for worksheet activation events, through the same helper.
        /// </summary>
        private void FireSheetActivate(object sheet)
        {
            HandleSheetEvent(sheet, SheetActivate);
        }

        /// <summary>
        /// Shared by both events. Anything that is not a Worksheet, such as a chart sheet, raises
        /// no event.
        /// </summary>
        private void HandleSheetEvent(object sheet, EventHandler<SheetEventArgs> eventHandler)
        {
            if (sheet is Worksheet worksheet)
            {
                var worksheetClient = new WorksheetClient(worksheet);

                // A WorksheetClient supplies the sheet and book names for the event args. The ?.
                // skips the call when nobody has subscribed.
                eventHandler?.Invoke(this, new SheetEventArgs(worksheetClient.SheetName, worksheetClient.BookName));
            }
        }

        /// <inheritdoc />
        IWorkbookClientAsync ISpreadsheetApplicationClientAsync.GetActiveWorkbookClient()
        {
            // The async interface gets the same sync implementation, relying on IWorkbookClient
            // being usable as IWorkbookClientAsync.
            return GetActiveWorkbookClient();
        }

        /// <inheritdoc />
        IEnumerable<IWorkbookClientAsync> ISpreadsheetApplicationClientAsync.GetAllOpenContainerClients()
        {
            // Returns the same lazy sequence as the sync method.
            return GetAllOpenContainerClients();
        }

        /// <inheritdoc />
        public Task<IWorkbookClientAsync> GetContainerClientAsync(Guid documentId)
        {
            // Finishes synchronously and throws, rather than faulting the task, when no workbook
            // or more than one matches.
            return Task.FromResult<IWorkbookClientAsync>(GetContainerClient(documentId));
        }

        /// <inheritdoc />
        public Task<IWorkbookClientAsync> GetContainerClientAsync(string fullName)
        {
            // Same synchronous behaviour as the document-id overload, using the case-sensitive
            // full-name match.
            return Task.FromResult<IWorkbookClientAsync>(GetContainerClient(fullName));
        }

        private Task<bool> HasWorkbookInternal(string fullName)
        {
            // Completes synchronously, which is why HasWorkbookAsync never yields.
            return Task.FromResult(HasWorkbook(fullName: fullName));
        }

        /// <summary>
        /// Recreates the application window after it has been destroyed.
        /// </summary>
        private void ApplicationWindowDestroyed(object sender, EventArgs e)
        {
            // The handler is detached before disposal so the old window no longer references this
            // client.
            applicationWindow.Destroyed -= ApplicationWindowDestroyed;
            applicationWindow.Dispose();
            // A replacement window is created with the same fixed id and the same handler
            // attached, so every later destroy is handled the same way.
            applicationWindow = new ExcelApplicationWindow(application, ExcelApplicationWindowId);
            applicationWindow.Destroyed += ApplicationWindowDestroyed;
        }

        private CopyMoveSheetResult CopyMoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, bool copy, string targetSheetName = null, bool copyAfterTarget = false, bool moveToEnd = false)
        {
            // Shared validation for all public copy and move overloads.
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // An empty sheet list is rejected up front, before any Excel call.
            if (sheets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sheets));
            }

            var sheetList = new List<SheetInfo>();
            var info = new StringBuilder();
            // Every name is checked before any sheet is touched, so a bad entry throws without
            // partial work being done.
            foreach (var sheetInfo in sheets)
            {
                if (string.IsNullOrEmpty(sheetInfo.SheetName))
                {
                    throw new ArgumentException("Sheet name can't be null or empty.", nameof(sheets));
                }

                info.AppendLine(sheetInfo.SheetName);

                sheetList.Add(sheetInfo);
            }

            var copyMoveInfo = copy ? "Copying" : "Moving";
            // One information entry records the full request before anything changes in Excel.
            Logger.WriteInformation($"{copyMoveInfo} sheets: {info}\r\nSource book: {bookName}\r\nTarget book: {targetBookName}\r\nTarget sheet: {targetSheetName}\r\n{copyMoveInfo} after: {copyAfterTarget}\r\nMove to end: {moveToEnd}");

            // Path.GetFileName lets callers pass either a full path or a bare name, because
            // Excel's Workbooks indexer takes the file name.
            var workbook = application.Workbooks[Path.GetFileName(bookName)];
            // Indexing Worksheets with an array of names gives one Sheets group, so a single Copy
            // or Move call handles all the sheets together.
            var period = workbook.Worksheets[sheetList.Select(s => s.SheetName).ToArray()];
            Workbook targetWorkbook = null;
            bool differentWorkbook = false;
            // The full strings are compared ignoring case. An equal target means placement within
            // the source book, which never clears custom properties.
            if (bookName.Equals(targetBookName, StringComparison.OrdinalIgnoreCase))
            {
                targetWorkbook = workbook;
            }
            else if (!string.IsNullOrEmpty(targetBookName))
            {
                // Different workbook, so the custom sheet properties are removed from moved sheets
                differentWorkbook = true;
                // The target is looked up by file name, like the source.
                targetWorkbook = application.Workbooks[Path.GetFileName(targetBookName)];
            }

            // With no target workbook, the ?. leaves targetSheet null even if a sheet name was
            // given.
            var targetSheet = string.IsNullOrEmpty(targetSheetName) ? null : targetWorkbook?.Sheets[targetSheetName];
            if (targetSheet != null)
            {
                // First choice: placement relative to a named sheet.
                return CopyMove(period, targetSheet, sheetList, targetWorkbook, copy, copyAfterTarget, differentWorkbook);
            }

            if (moveToEnd && targetWorkbook != null)
            {
                // Second choice: append to the end of the target book, which needs a resolved
                // target workbook.
                return CopyMove(period, sheetList, targetWorkbook, copy, differentWorkbook);
            }

            // Last choice: Excel creates a new workbook for the sheets.
            return CopyMove(period, sheetList, copy);
        }

        /// <summary>
        /// Cache state for one book: how many callers have enabled caching, and the worksheet
        /// clients keyed by sheet id.
        /// </summary>
        private sealed class WorksheetCache
        {
            /// <summary>
            /// Counted with InterlockedCounter, while the dictionary below is a plain Dictionary.
            /// </summary>
            public InterlockedCounter CacheConsumerCounter { get; } = new InterlockedCounter();

            /// <summary>
            /// The dictionary is cleared and refilled in place by each enable call rather than
            /// replaced, so anyone holding this entry sees the new contents.
            /// </summary>
            public Dictionary<Guid, IWorksheetClient> Cache { get; } = new Dictionary<Guid, IWorksheetClient>();
        }
    }
}
