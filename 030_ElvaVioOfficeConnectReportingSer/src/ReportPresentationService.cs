/*
 * Writes the computed cell values of a refreshed report sheet into its worksheet. Update turns
 * each cell result into a decimal or string value with label or default formatting and collects
 * them in an aggregator. The grid presenter then receives either the whole aggregator when
 * batching is enabled or only its first collection of items otherwise. Sheets with no results, no
 * reachable worksheet client or protection are left untouched.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ReportPresentationService : IReportPresentationService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly bool autofitColumns;
        private readonly bool isPresentationBatchingEnabled;
        private readonly int presentationBatchCellCount;

        /// <summary>
        /// The batch cell count is only used when batching is enabled.
        /// </summary>
        public ReportPresentationService(IWorkbookClient workbookClient, bool autoFitColumns, bool isPresentationBatchingEnabled, int presentationBatchCellCount)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            autofitColumns = autoFitColumns;
            this.isPresentationBatchingEnabled = isPresentationBatchingEnabled;
            this.presentationBatchCellCount = presentationBatchCellCount;
        }

        public void Update(SheetResult sheetRefreshResult)
        {
            Update(sheetRefreshResult, null, CancellationToken.None);
        }

        /// <summary>
        /// A null worksheet client is looked up from the workbook by sheet id. Cancellation is
        /// checked once, before anything is written; a request arriving later does not stop the
        /// update.
        /// </summary>
        public void Update(SheetResult sheetRefreshResult, IWorksheetClient worksheetClient, CancellationToken cancellationToken)
        {
            if (sheetRefreshResult == null)
            {
                throw new ArgumentNullException(nameof(sheetRefreshResult));
            }

            if (!sheetRefreshResult.CellResults.Any())
            {
                return;
            }

            if (worksheetClient == null)
            {
                worksheetClient = workbookClient.GetWorksheetClient(sheetRefreshResult.SheetId);
            }

            if (worksheetClient == null)
            {
                Logger.WriteVerbose(string.Format(CultureInfo.CurrentCulture, "Sheet with id, '{0}' couldn't be updated because worksheet client couldn't be retreived.", sheetRefreshResult.SheetId));
                return;
            }

            // Protected worksheets are skipped without logging.
            if (worksheetClient.IsProtected)
            {
                return;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                var eventTypeOuter = EventType.RefreshSheetApplyToWorksheet;
                var eventTypeInner = EventType.RefreshSheetApplyToWorksheetChanges;
                var eventName = worksheetClient.SheetName;
                TimingEventSource.Log.SubEventStarted(eventTypeOuter, eventTypeInner, eventName);

                var aggregator = GetCellValueItemAggregator(sheetRefreshResult, isPresentationBatchingEnabled, presentationBatchCellCount);
                var excelGridPresenter = worksheetClient.GridPresenter;
                // With batching the presenter receives the aggregator itself. Without batching
                // only the first collection from GetCellValueItems is written, and nothing is
                // written if that is null or empty.
                if (isPresentationBatchingEnabled)
                {
                    excelGridPresenter.Update(aggregator, overwrite: true, autoFitColumns: autofitColumns);
                }
                else
                {
                    var cellValueCollection = aggregator.GetCellValueItems()?.FirstOrDefault();

                    if (!cellValueCollection.IsNullOrEmpty())
                    {
                        excelGridPresenter.Update(cellValueCollection, overwrite: true, autoFitColumns: autofitColumns);
                    }
                }
            }
            finally
            {
                TimingEventSource.Log.SubEventCompleted(EventType.RefreshSheetApplyToWorksheet, EventType.RefreshSheetApplyToWorksheetChanges, worksheetClient.SheetName);
            }
        }

        /// <summary>
        /// The batching aggregator is given the sheet result's bounding rows and columns and the
        /// batch cell count; the plain one takes no settings. Every cell result is added with Label
        /// formatting when it is a label and Default formatting otherwise.
        /// </summary>
        private static ICellValueItemAggregator GetCellValueItemAggregator(SheetResult sheetResult, bool isGridBatchingEnabled, int batchCellCount)
        {
            var aggregator = default(ICellValueItemAggregator);
            if (isGridBatchingEnabled)
            {
                aggregator = new CellValueItemBatchAggregator(sheetResult.MinRow, sheetResult.MinColumn, sheetResult.MaxRow, sheetResult.MaxColumn, batchCellCount);
            }
            else
            {
                aggregator = new CellValueItemAggregator();
            }

            foreach (var edit in sheetResult.CellResults)
            {
                var cellFormatting = CellFormatting.Default;
                if (edit.IsLabel)
                {
                    cellFormatting = CellFormatting.Label;
                }

                aggregator.AddItem(new CellValueItem(edit.CellAddress, GetCellValue(edit), cellFormatting));
            }

            return aggregator;
        }

        /// <summary>
        /// A decimal value takes precedence. Otherwise the string value is used, and a result
        /// marked empty yields a null string even if StringValue is set.
        /// </summary>
        private static CellValue GetCellValue(CellResult cellResult)
        {
            if (cellResult.DecimalValue != null)
            {
                return new CellValue<decimal>(cellResult.DecimalValue.GetValueOrDefault());
            }

            return new CellValue<string>(cellResult.IsEmpty ? null : cellResult.StringValue);
        }
    }
}
