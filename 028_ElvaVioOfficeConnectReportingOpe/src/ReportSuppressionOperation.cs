/*
 * Controls whether a report's locations are hidden (suppressed) in the workbook, and runs work
 * with that hiding briefly lifted. The current state is read from the report definition of the
 * document that the workbook's id resolves to through the document manager. Setting the state runs
 * a SetReportSuppressionAction with screen updates off, between timing start and completion
 * events. The ExecuteWithoutSuppression overloads share one private path: if locations are hidden,
 * it unhides them on the chosen worksheets, runs the action, and hides them again in a finally
 * block.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class ReportSuppressionOperation : IReportSuppressionOperation
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly IDocumentManager documentManager;

        public ReportSuppressionOperation(IDocumentManager documentManager, IWorkbookClientAsync workbookClient, ISpreadsheetApplicationClientAsync applicationClient)
        {
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
        }

        /// <summary>
        /// Toggles suppressed state to opposite of what it currently is
        /// </summary>
        public async Task ToggleSuppressedStateAsync()
        {
            var document = await GetDocument().ConfigureAwait(false);
            // A missing document and a document without a report definition both fall through to
            // the same exception.
            var reportDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (reportDefinition == null)
            {
                throw new InvalidOperationException("A report does not exist.");
            }

            // The new state is the inverse of the definition's AreLocationsHidden flag at the time
            // it is read.
            await SetSuppressedStateAsync(!reportDefinition.AreLocationsHidden).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the suppressed state of the report
        /// </summary>
        /// <param name="isSuppressActive">If true, enable suppression, else disable</param>
        public async Task SetSuppressedStateAsync(bool isSuppressActive)
        {
            TimingEventSource.Log.EventStarted(EventType.SuppressionToggle, string.Empty);

            // The action is created inside the callback, so all of its sheet changes happen while
            // screen updates are off.
            await this.applicationClient.ExecuteWithoutScreenUpdatesAsync(
                async () =>
                {
                    var setReportSuppressionAction = new SetReportSuppressionAction(this.documentManager, this.workbookClient, isSuppressActive);
                    await setReportSuppressionAction.ExecuteAsync().ConfigureAwait(false);
                }).ConfigureAwait(false);

            TimingEventSource.Log.EventCompleted(EventType.SuppressionToggle, string.Empty);
        }

        /// <summary>
        /// Run an action with suppression disabled on a single worksheet (typically the current worksheet)
        /// </summary>
        public async Task ExecuteWithoutSuppressionAsync(IWorksheetClientAsync worksheetClient, Func<Task> action)
        {
            Throw.IfNull(worksheetClient, nameof(worksheetClient));
            Throw.IfNull(action, nameof(action));

            // The single worksheet is wrapped in a one-element array so the private overload
            // covers both the one-sheet and all-sheets cases.
            await ExecuteWithoutSuppressionAsync(new[] { worksheetClient }, async () => await action().ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Run an action with suppression disabled on all the worksheets
        /// </summary>
        public async Task ExecuteWithoutSuppressionAsync(Func<Task> action)
        {
            Throw.IfNull(action, nameof(action));

            // The worksheet list is fetched at call time, so only sheets that exist before the
            // action runs are unhidden and rehidden.
            var worksheetClients = await this.workbookClient.GetWorksheetClientsAsync().ConfigureAwait(false);

            await ExecuteWithoutSuppressionAsync(worksheetClients, action).ConfigureAwait(false);
        }

        private async Task ExecuteWithoutSuppressionAsync(IEnumerable<IWorksheetClientAsync> worksheetClients, Func<Task> action)
        {
            var document = await GetDocument().ConfigureAwait(false);

            // If the document is null or suppression is not enabled, don't attempt to change suppression state
            if (document == null || !(document.GetDefinition<ReportDocumentDefinition>()?.AreLocationsHidden ?? false))
            {
                await action().ConfigureAwait(false);
                return;
            }

            // Only reached when locations are hidden, so passing true in the finally block
            // restores the earlier state rather than forcing a new one.
            await SetReportSuppressionAction.ExecuteAsync(document, worksheetClients, false).ConfigureAwait(false);

            // Restore suppression even if the action throws
            try
            {
                await action().ConfigureAwait(false);
            }
            finally
            {
                await SetReportSuppressionAction.ExecuteAsync(document, worksheetClients, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns whatever the document manager gives for the workbook's id; callers handle a null
        /// document themselves.
        /// </summary>
        private async Task<Document> GetDocument()
        {
            var documentId = await this.workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            return this.documentManager.GetDocument(documentId);
        }
    }
}
