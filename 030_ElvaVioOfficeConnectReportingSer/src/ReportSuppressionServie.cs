/*
 * Turns report suppression on or off for a workbook and runs callbacks with suppression
 * temporarily lifted. SetSuppressedState applies a SetReportSuppressionAction with screen updates
 * paused, between timing start and completion events. Both public ExecuteWithoutSuppression
 * overloads lead into the private one. It unhides report locations on the given worksheets only
 * when the document's report definition marks them hidden, runs the callback, and hides them
 * again.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Manages the suppressed state of a report, and provides the ability to invoke code
    /// with reports suppressed. Also implements suppression rules and best practices.
    /// </summary>
    public class ReportSuppressionServie : IReportSuppressionService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly ISpreadsheetApplicationClient applicationClient;

        private readonly DocumentManager documentManager;

        /// <summary>
        /// The report suppression validation service implementation.
        /// </summary>
        /// <param name="documentManager">The workbook document manager.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        public ReportSuppressionServie(DocumentManager documentManager, IWorkbookClient workbookClient, ISpreadsheetApplicationClient applicationClient)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }

        /// <inheritdoc/>
        public void SetSuppressedState(bool isSuppressActive)
        {
            TimingEventSource.Log.EventStarted(EventType.SetReportSuppression, string.Empty);
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                new SetReportSuppressionAction(this.documentManager, this.workbookClient, isSuppressActive).Execute();
            });
            TimingEventSource.Log.EventCompleted(EventType.SetReportSuppression, string.Empty);
        }

        /// <inheritdoc/>
        public void ExecuteWithoutSuppression(IWorksheetClient worksheetClient, Action action)
        {
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Only the given worksheet is unhidden and hidden again; other sheets are not passed
            // to the suppression action.
            ExecuteWithoutSuppression(new[] { worksheetClient }, action);
        }

        /// <inheritdoc />
        public void ExecuteWithoutSuppression(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Passes every worksheet client the workbook exposes, so locations are unhidden across
            // all of its sheets while the action runs.
            ExecuteWithoutSuppression(this.workbookClient.WorksheetClients, action);
        }

        private void ExecuteWithoutSuppression(IEnumerable<IWorksheetClient> worksheetClients, Action action)
        {
            var document = this.documentManager.GetDocument(workbookClient.GetDocumentId());
            // A missing document, a missing ReportDocumentDefinition and AreLocationsHidden being
            // false all count as not hidden; the action then runs directly with nothing to
            // restore.
            if ((document == null) || document.GetDefinition<ReportDocumentDefinition>()?.AreLocationsHidden != true)
            {
                action();
                return;
            }

            // Suppression is turned off before the try, so the finally block puts it back even
            // when the action throws.
            SetReportSuppressionAction.Execute(document, worksheetClients, false);
            try
            {
                action();
            }
            finally
            {
                SetReportSuppressionAction.Execute(document, worksheetClients, true);
            }
        }
    }
}
