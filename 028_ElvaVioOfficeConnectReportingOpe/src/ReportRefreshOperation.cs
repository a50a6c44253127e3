/*
 * Refreshes report sheets in the current workbook and writes each sheet's results into the
 * workbook as they arrive. The caller's cancellation source is registered in a tracker keyed by
 * workbook identity. The tracker is shared with the two refresh feature objects, and their
 * availability is updated just after registration and again after removal. Results are read from
 * the refresh client's async stream one at a time. Each sheet result is rendered, recorded on its
 * sheet definition, marked in progress, and has its messages routed through the message helper.
 * The sheet-id overload drops empty ids and delegates to the scope overload.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.Services;
    using ElvaVio.OfficeConnect.Reporting.Services.Client;

    /// <summary>
    /// Report Refresh command
    /// </summary>
    public class ReportRefreshOperation
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly IDocumentManager documentManager;
        private readonly IProgressClient progressClient;
        private readonly IReportMessageClient messageClient;
        private readonly RefreshMessageHelper refreshMessageHelper;
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly IFeatureAvailabilityClient featureAvailabilityClient;
        private readonly IReportRefreshClient refreshClient;
        /// <summary>
        /// Maps a workbook identity to the cancellation source of its running refresh. The second
        /// constructor lets callers pass in an instance, so one tracker can be shared across
        /// operations.
        /// </summary>
        private readonly ConcurrentTracker<Identity, CancellationTokenSource> refreshTracker;
        private readonly IFeatureEnablement[] refreshFeatures;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportRefreshOperation(
            IWorkbookClientAsync workbookClient,
            IDocumentManager documentManager,
            IProgressClient progressClient,
            IReportMessageClient messageClient,
            ISpreadsheetApplicationClientAsync applicationClient,
            IFeatureAvailabilityClient featureAvailabilityClient,
            IReportRefreshClient refreshClient)
            : this(workbookClient, documentManager, progressClient, messageClient, applicationClient, featureAvailabilityClient, refreshClient, new ConcurrentTracker<Identity, CancellationTokenSource>())
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportRefreshOperation(
            IWorkbookClientAsync workbookClient,
            IDocumentManager documentManager,
            IProgressClient progressClient,
            IReportMessageClient messageClient,
            ISpreadsheetApplicationClientAsync applicationClient,
            IFeatureAvailabilityClient featureAvailabilityClient,
            IReportRefreshClient refreshClient,
            ConcurrentTracker<Identity, CancellationTokenSource> refreshTracker)
        {
            this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.progressClient = Throw.IfNull(progressClient, nameof(progressClient));
            this.messageClient = Throw.IfNull(messageClient, nameof(messageClient));
            // Routes each result's messages at the end of every loop pass, using the same workbook
            // and message clients as this operation.
            this.refreshMessageHelper = new RefreshMessageHelper(workbookClient, messageClient);
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.featureAvailabilityClient = Throw.IfNull(featureAvailabilityClient, nameof(featureAvailabilityClient));
            this.refreshClient = Throw.IfNull(refreshClient, nameof(refreshClient));
            this.refreshTracker = Throw.IfNull(refreshTracker, nameof(refreshTracker));

            // Both features get this operation's tracker and are passed to UpdateAvailabilityAsync
            // before the refresh stream starts and again in the finally block.
            this.refreshFeatures = new IFeatureEnablement[]
                {
                    new RefreshSheetFeature(workbookClient, documentManager, refreshTracker),
                    new RefreshBookFeature(workbookClient, documentManager, refreshTracker),
                };
        }

        /// <summary>
        /// Execute the refresh process
        /// </summary>
        public Task<bool> Refresh(IEnumerable<Guid> sheetIds, CancellationTokenSource tokenSource)
                {
            Throw.IfNullOrEmpty(sheetIds, nameof(sheetIds));

            // A list made only of Guid.Empty passes the check above, but the filter then leaves an
            // empty sequence to build the scope from. A null tokenSource is rejected by the scope
            // overload.
            return this.Refresh(ReportScopeBuilder.CreateReportScope(sheetIds.Where(id => id != Guid.Empty)), tokenSource);
        }

        /// <summary>
        /// Execute the refresh process on a scope: whole sheets, or rows or columns of one sheet
        /// </summary>
        public async Task<bool> Refresh(ReportScope reportScope, CancellationTokenSource tokenSource)
        {
            Throw.IfNull(reportScope, nameof(reportScope));
            Throw.IfNull(tokenSource, nameof(tokenSource));

            // A missing document is the only case that returns false. Normal completion and the
            // cancellation exit inside the loop both return true.
            var document = await this.documentManager.GetDocumentAsync(this.workbookClient).ConfigureAwait(false);
            if (document == null)
            {
                return false;
            }

            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // AutoFit falls back to false when the document has no report definition or no
            // options. The batching switch and batch cell count come from the global
            // configuration.
            var presentationService = new ReportPresentationService(
                this.workbookClient,
                documentDefinition?.Options?.AutoFitColumnsOnRefresh ?? false,
                ConfigurationInfo.Instance.IsPresentationBatchingEnabled,
                ConfigurationInfo.Instance.PresentationBatchCellCount);
            var suppressionOperation = new ReportSuppressionOperation(
                this.documentManager,
                this.workbookClient,
                this.applicationClient);

            // Old messages for this workbook are cleared first, so only this refresh's messages
            // are added and later shown.
            this.messageClient.ClearMessages(this.workbookClient.Identity);

            var runtime = new WorkbookRuntimeInfo
                {
                    Name = await this.workbookClient.GetNameAsync().ConfigureAwait(false),
                };

            // The tracker is updated before the availability update below, so the features are
            // evaluated while this workbook's refresh is registered.
            this.refreshTracker.Track(this.workbookClient.Identity, tokenSource);

            await this.featureAvailabilityClient.UpdateAvailabilityAsync(this.refreshFeatures).ConfigureAwait(false);

            // Each sheet in scope gets one empty status, followed by one overall status. For
            // example, a scope with two sheets reports three statuses.
            this.progressClient.Report(
                reportScope.SheetScopes
                .Select(s => new SheetProgressStatus(s.SheetId, string.Empty))
                .Append(new ProgressStatus(Strings.ProgressStatusRefresh)));

            try
            {
                // Process each report result as it arrives, so that
                // results and messages are displayed as soon as they're available
                await foreach (var result in this.refreshClient.Refresh(
                    document,
                    reportScope,
                    this.workbookClient.LocationManagerAsync,
                    runtime,
                    tokenSource.Token).WithCancellation(tokenSource.Token))
                {
                    // A null result is skipped completely, including message handling.
                    if (result == null)
                    {
                        continue;
                    }

                    // Stays empty for results that are not sheet results and for sheets with no
                    // cell results, so the message helper then gets no formula cells.
                    IEnumerable<CellAddress> formulaCells = Array.Empty<CellAddress>();

                    if (result is CellValueSheetResult sheetResult)
                    {
                        // Cancellation is checked once per sheet result, before anything is
                        // written. Returning here still runs the finally block but skips
                        // DisplayExistingMessages.
                        if (tokenSource.IsCancellationRequested)
                        {
                            return true;
                        }

                        if (sheetResult.CellResults.Any())
                        {
                            var worksheetClient = await this.workbookClient.GetWorksheetClientAsync(sheetResult.SheetId).ConfigureAwait(false);

                            ReportPresentationResult? presentationResult = null;
                            // The presentation update, and the hiding of the rows the report's zero
                            // and blank suppressions leave out, run inside ExecuteWithoutSuppressionAsync,
                            // and the lambda captures its result into presentationResult. It stays
                            // null if the delegate never runs, which the null-coalescing below
                            // covers.
                            await suppressionOperation.ExecuteWithoutSuppressionAsync(
                                worksheetClient,
                                async () =>
                                {
                                    // The presentation update, which takes the cancellation token,
                                    // runs before the row visibility pass.
                                    presentationResult = await presentationService.UpdateAsync(sheetResult, worksheetClient, tokenSource.Token).ConfigureAwait(false);
                                    await ReportPresentationService.SetRowVisibilityAsync(sheetResult, worksheetClient).ConfigureAwait(false);
                                })
                                .ConfigureAwait(false);

                            // Presentation messages are added separately from the result's own
                            // messages, which the helper handles at the end of the pass.
                            await this.messageClient.AddMessages(this.workbookClient, presentationResult?.ReportMessages ?? Array.Empty<ReportMessage>()).ConfigureAwait(false);

                            // Only the addresses of cell messages are checked, and the formula
                            // cells found among them are passed on to the message helper.
                            formulaCells = await worksheetClient.GetFormulaCellsAsync(result.Messages.Where(m => m.IsCellMessage).Select(m => m.Address), tokenSource.Token).ConfigureAwait(false);
                        }

                        // The sheet is looked up even when there were no cell results, so its
                        // definition and progress still get updated.
                        var existingSheet = await document.GetSheetAsync(sheetResult.SheetId).ConfigureAwait(false);

                        var sheet = existingSheet;
                        // A failed result leaves HasChanges and LastRefreshTime as they were and
                        // raises no refreshed event.
                        if (result.Succeeded)
                        {
                            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                            sheetDefinition.HasChanges = false;
                            sheetDefinition.LastRefreshTime = sheetResult.ResultTime;

                            // Raised only after the definition is updated, with a new object as a
                            // placeholder sender.
                            this.documentManager.OnSheetRefreshed(new object(), new SheetChangedEventArgs(sheet, document));
                        }

                        // Marks this sheet's progress entry as determinate, whether or not the
                        // result succeeded.
                        this.progressClient.Report(new SheetProgressStatus(sheet.Id, string.Empty, ProgressStatusCategory.Determinate));
                    }

                    // Runs for every non-null result, including results that are not sheet
                    // results.
                    await this.refreshMessageHelper.HandleMessages(result, formulaCells, tokenSource.Token).ConfigureAwait(false);
                }
            }
            finally
            {
                // Untracking comes before the second availability update, so the features are
                // evaluated with the refresh removed. Progress then finishes whether the loop
                // ended normally, by early return, or by exception.
                this.refreshTracker.Untrack(this.workbookClient.Identity);
                await this.featureAvailabilityClient.UpdateAvailabilityAsync(this.refreshFeatures).ConfigureAwait(false);
                this.progressClient.Finish();
            }

            // Reached only when the stream is fully used up, without the cancellation return or an
            // exception.
            await this.messageClient.DisplayExistingMessages(this.workbookClient.Identity).ConfigureAwait(false);

            return true;
        }
    }
}
