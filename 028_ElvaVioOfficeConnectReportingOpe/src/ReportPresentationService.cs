/*
 * Writes the values of one refreshed sheet to its worksheet through the grid presenter, and can
 * hide or show rows according to their suppression flags. UpdateAsync returns an empty result in
 * four cases: an empty refresh, a worksheet client that can't be found, a protected sheet, or a
 * cancellation requested before writing. Otherwise it builds an aggregator from every cell result.
 * With batching on, the aggregator goes to the presenter whole; with batching off, only its first
 * item collection is written. The synchronous Update overloads block on UpdateAsync.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;

    /// <summary>
    /// Provides functions to present refreshed data.
    /// </summary>
    public class ReportPresentationService : IReportPresentationService
    {
        /// <summary>
        /// Used only when the caller doesn't pass a worksheet client.
        /// </summary>
        private readonly IWorkbookClientAsync workbookClient;
        private readonly bool autofitColumns;
        private readonly bool isPresentationBatchingEnabled;
        /// <summary>
        /// Passed to the batch aggregator; not used when batching is off.
        /// </summary>
        private readonly int presentationBatchCellCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportPresentationService"/> class.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="autoFitColumns">if set to <c>true</c> [automatic fit columns].</param>
        /// <param name="isPresentationBatchingEnabled">if set to <c>true</c> [is presentation batching enabled].</param>
        /// <param name="presentationBatchCellCount">The presentation batch cell count.</param>
        /// <exception cref="ArgumentNullException">The workbookClient cannot be null.</exception>
        public ReportPresentationService(IWorkbookClientAsync workbookClient, bool autoFitColumns, bool isPresentationBatchingEnabled, int presentationBatchCellCount)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.autofitColumns = autoFitColumns;
            this.isPresentationBatchingEnabled = isPresentationBatchingEnabled;
            this.presentationBatchCellCount = presentationBatchCellCount;
        }

        /// <inheritdoc/>
        public async Task<ReportPresentationResult> UpdateAsync(Services.CellValueSheetResult sheetRefreshResult)
        {
            // Passes no worksheet client and no usable cancellation, so the client is looked up by
            // sheet id.
            return await this.UpdateAsync(sheetRefreshResult, null, CancellationToken.None).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ReportPresentationResult> UpdateAsync(Services.CellValueSheetResult sheetRefreshResult, IWorksheetClientAsync worksheetClient, CancellationToken cancellationToken)
        {
            // Created first so that each early return hands back a result with no messages.
            var result = new ReportPresentationResult(Enumerable.Empty<ReportMessage>());

            if (sheetRefreshResult == null)
            {
                throw new ArgumentNullException(nameof(sheetRefreshResult));
            }

            if (!sheetRefreshResult.CellResults.Any())
            {
                return result;
            }

            if (worksheetClient == null)
            {
                // Looks up the client by the sheet id carried in the refresh result; a null answer
                // is handled just below.
                worksheetClient = await this.workbookClient.GetWorksheetClientAsync(sheetRefreshResult.SheetId).ConfigureAwait(false);
            }

            if (worksheetClient == null)
            {
                Logger.WriteVerbose($"Sheet with id, '{sheetRefreshResult.SheetId}' couldn't be updated because worksheet client couldn't be retreived.");
                return result;
            }

            var isProtected = await worksheetClient.IsProtectedAsync().ConfigureAwait(false);

            // Protected sheets are left unchanged and produce no messages.
            if (isProtected)
            {
                return result;
            }

            // Cancellation is checked only here, before writing starts; the presenter calls below
            // receive no token.
            if (cancellationToken.IsCancellationRequested)
            {
                return result;
            }

            // Starts empty so the finally block still has a name if GetSheetNameAsync throws.
            var sheetName = string.Empty;

            try
            {
                sheetName = await worksheetClient.GetSheetNameAsync().ConfigureAwait(false);
                TimingEventSource.Log.SubEventStarted(EventType.Refresh, EventType.RefreshAndPresent, sheetName);

                var aggregator = GetCellValueItemAggregator(sheetRefreshResult, this.isPresentationBatchingEnabled, this.presentationBatchCellCount);

                var presenter = worksheetClient.GridPresenter;
                if (this.isPresentationBatchingEnabled)
                {
                    // The whole aggregator goes to the presenter, together with its batches.
                    result = await presenter.UpdateAsync(aggregator, true, this.autofitColumns).ConfigureAwait(false);
                }
                else
                {
                    // Without batching, only the first collection is written; if it is null or
                    // empty, the empty result is kept.
                    var cellValueItemCollection = aggregator.GetCellValueItems()?.FirstOrDefault();
                    if (!cellValueItemCollection.IsNullOrEmpty())
                    {
                        result = await presenter.UpdateAsync(cellValueItemCollection, true, this.autofitColumns).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                TimingEventSource.Log.SubEventCompleted(EventType.Refresh, EventType.RefreshAndPresent, sheetName);
            }

            return result;
        }

        /// <inheritdoc/>
        public ReportPresentationResult Update(Services.CellValueSheetResult sheetRefreshResult)
        {
            // Blocks the calling thread until the async update finishes; GetResult rethrows the
            // original exception rather than an AggregateException.
            return this.UpdateAsync(sheetRefreshResult).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public ReportPresentationResult Update(Services.CellValueSheetResult sheetRefreshResult, IWorksheetClientAsync worksheetClient, CancellationToken cancellationToken)
        {
            return this.UpdateAsync(sheetRefreshResult, worksheetClient, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The batch aggregator receives the sheet's min/max row and column bounds and the batch
        /// cell count. Either kind then receives one CellValueItem for each cell result, in order.
        /// </summary>
        private static ICellValueItemAggregator GetCellValueItemAggregator(Services.CellValueSheetResult sheetResult, bool isGridBatchingEnabled, int batchCellCount)
        {
            ICellValueItemAggregator aggregator = null;
            if (isGridBatchingEnabled)
            {
                aggregator = new CellValueItemBatchAggregator(sheetResult.MinRow, sheetResult.MinColumn, sheetResult.MaxRow, sheetResult.MaxColumn, batchCellCount);
            }
            else
            {
                aggregator = new CellValueItemAggregator();
            }

            foreach (var cellResult in sheetResult.CellResults)
            {
                aggregator.AddItem(new CellValueItem(cellResult.CellAddress, GetCellValue(cellResult)));
            }

            return aggregator;
        }

        /// <summary>
        /// Hides each row whose cells with a row suppression all hold zero (SuppressZero) or no
        /// value (SuppressNull), and shows again the other rows with such cells and the rows of
        /// zeros and blanks only, which an earlier refresh may have hidden. A protected sheet is
        /// skipped, as by the update.
        /// </summary>
        internal static async Task SetRowVisibilityAsync(Services.CellValueSheetResult sheetResult, IWorksheetClientAsync worksheetClient)
        {
            if (await worksheetClient.IsProtectedAsync().ConfigureAwait(false))
            {
                return;
            }

            // A cell counts as null when it has no decimal value and is empty or invalid.
            bool IsSuppressed(Services.CellResult c) => c.SuppressZero || c.SuppressNull;
            bool IsZero(Services.CellResult c) => c.DecimalValue == decimal.Zero;
            bool IsNull(Services.CellResult c) => !c.DecimalValue.HasValue && (c.IsEmpty || c.IsInvalid);

            // Label cells are left out, so they never affect a row's decision.
            var rows = sheetResult.CellResults.Where(c => !c.IsLabel).GroupBy(c => c.CellAddress.Row).ToList();
            // Only a row's suppressed cells decide. For example, a row with a SuppressZero cell at
            // 0, a SuppressNull empty cell and an unsuppressed 5 is hidden.
            var hidden = rows.Where(r => r.Any(IsSuppressed) && r.Where(IsSuppressed).All(c => (c.SuppressZero && IsZero(c)) || (c.SuppressNull && IsNull(c)))).ToList();
            // Except keeps hidden and shown disjoint; a row with no suppressed cells and at least
            // one non-zero, non-null value is left untouched.
            var shown = rows.Except(hidden).Where(r => r.Any(IsSuppressed) || r.All(c => IsZero(c) || IsNull(c)));

            // Column 0 addresses stand for whole rows; rows are hidden before the others are
            // shown.
            await worksheetClient.SetVisibilityAsync(hidden.Select(r => new CellAddress(r.Key, 0)).ToList(), false).ConfigureAwait(false);
            await worksheetClient.SetVisibilityAsync(shown.Select(r => new CellAddress(r.Key, 0)).ToList(), true).ConfigureAwait(false);
        }

        private static CellValue GetCellValue(Services.CellResult cellResult)
        {
            // A decimal value takes precedence over the string value.
            if (cellResult.DecimalValue.HasValue)
            {
                return new CellValue<decimal>(cellResult.DecimalValue.Value);
            }

            // Empty cells are written as a null string, so no text is kept for them.
            return new CellValue<string>(cellResult.IsEmpty ? null : cellResult.StringValue);
        }
    }
}
