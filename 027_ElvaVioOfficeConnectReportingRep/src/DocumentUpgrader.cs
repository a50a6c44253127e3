/*
 * Brings reports and their workbooks up to the latest version by running upgrade tasks exported
 * from a MEF catalog. The constructor sorts the tasks once. UpgradeDocument and
 * UpgradeDocumentContainer pick the tasks the current version still needs and hand them to
 * Upgrade. Upgrade runs them in order, collects their messages, and stamps the latest version only
 * if no task threw. The async methods run the same work synchronously and wrap the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    /// <summary>
    /// Runs the upgrade tasks that the given catalog exports (<see cref="IDocumentUpgradeTask"/> and
    /// <see cref="IDocumentContainerUpgradeTask"/>) on documents and workbooks older than the latest
    /// version, oldest task first, and then stamps the latest version.
    /// </summary>
    public class DocumentUpgrader : IDocumentUpgrader
    {
        private readonly IInstanceDataProvider instanceDataProvider;

        // The tasks, oldest first.
        private readonly IDocumentUpgradeTask[] documentUpgradeTasks;
        private readonly IDocumentContainerUpgradeTask[] documentContainerUpgradeTasks;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentUpgrader"/> class.
        /// </summary>
        /// <param name="catalog">The catalog that exports the upgrade tasks.</param>
        /// <param name="instanceDataProvider">Gives the data sessions of data instances.</param>
        public DocumentUpgrader(ComposablePartCatalog catalog, IInstanceDataProvider instanceDataProvider)
        {
            Throw.IfNull(catalog, nameof(catalog));
            this.instanceDataProvider = Throw.IfNull(instanceDataProvider, nameof(instanceDataProvider));

            // The container is only used to pull out the exported tasks; the arrays keep them
            // after it is disposed.
            using (var container = new CompositionContainer(catalog))
            {
                // Tasks are ordered by version, then by revision. A task without a revision sorts
                // as int.MaxValue, so it runs after the revision tasks of its version.
                this.documentUpgradeTasks = container.GetExportedValues<IDocumentUpgradeTask>()
                    .OrderBy(t => t.AppliesToVersion).ThenBy(t => t.AppliesToRevision ?? int.MaxValue).ToArray();
                this.documentContainerUpgradeTasks = container.GetExportedValues<IDocumentContainerUpgradeTask>()
                    .OrderBy(t => t.AppliesToVersion).ToArray();
            }
        }

        /// <inheritdoc />
        public DocumentUpgradeResult UpgradeDocument(DataSession dataSession, IUpgradeDocument upgradeDocument)
        {
            Throw.IfNull(upgradeDocument, nameof(upgradeDocument));

            // A document without a report definition gets null rather than a result, so callers
            // must handle null.
            if (upgradeDocument.Document.GetDefinition<ReportDocumentDefinition>() == null)
            {
                return null;
            }

            if (upgradeDocument.IsLatestVersion)
            {
                return new DocumentUpgradeResult(true, false, Enumerable.Empty<ReportMessage>());
            }

            var version = upgradeDocument.CurrentVersion;
            var revision = upgradeDocument.CurrentRevision;
            // For example, with version 3 and revision 2: a task for 3 with revision 1 is skipped,
            // since 2 <= 1 fails. A task for 3 without a revision, and any task for 4, run. A task
            // for 2 is skipped.
            var tasks = this.documentUpgradeTasks.Where(t => version < t.AppliesToVersion
                || (version == t.AppliesToVersion && (!t.AppliesToRevision.HasValue || revision <= t.AppliesToRevision.Value)));

            // The query is lazy. Tasks are filtered and Update is called only as Upgrade
            // enumerates, and each delegate captures its own task.
            return Upgrade(upgradeDocument, tasks.Select(t => (Func<IEnumerable<UpgradeResult>>)(() => t.Update(upgradeDocument, dataSession))));
        }

        /// <inheritdoc />
        public DocumentUpgradeResult UpgradeDocumentContainer(IWorkbookClient workbookClient, Document document)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(document, nameof(document));

            if (workbookClient.IsLatestVersion)
            {
                return new DocumentUpgradeResult(true, false, Enumerable.Empty<ReportMessage>());
            }

            var version = workbookClient.CurrentVersion;
            // Unlike documents, the task for the current version itself still runs, because the
            // test is <=.
            var tasks = this.documentContainerUpgradeTasks.Where(t => version <= t.AppliesToVersion);

            return Upgrade(workbookClient, tasks.Select(t => (Func<IEnumerable<UpgradeResult>>)(() => t.Update(workbookClient, document))));
        }

        /// <inheritdoc />
        public Task<DocumentUpgradeResult> UpgradeDocumentAsync(DataInstance dataInstance, IUpgradeDocument upgradeDocument)
        {
            // With no data instance, the tasks get a null data session.
            var dataSession = dataInstance == null ? null : new DataSession(dataInstance, this.instanceDataProvider);
            return Task.FromResult(UpgradeDocument(dataSession, upgradeDocument));
        }

        /// <inheritdoc />
        public Task<DocumentUpgradeResult> UpgradeDocumentContainerAsync(IWorkbookClientAsync workbookClient, Document document)
        {
            // The cast requires the async client to also implement IWorkbookClient; otherwise it
            // throws InvalidCastException.
            return Task.FromResult(UpgradeDocumentContainer((IWorkbookClient)workbookClient, document));
        }

        private static DocumentUpgradeResult Upgrade(IVersionedDocument versionedDocument, IEnumerable<Func<IEnumerable<UpgradeResult>>> updates)
        {
            var messages = new List<ReportMessage>();
            try
            {
                foreach (var update in updates)
                {
                    // A task that returns null adds no messages.
                    messages.AddRange((update() ?? Enumerable.Empty<UpgradeResult>()).Select(r => r.Message));
                }
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // The version is not stamped, so the upgrade is tried again on the next load.
                Logger.WriteError("Document upgrade failed: {0}", ex);
                messages.Add(new ReportMessage(string.Format(CultureInfo.CurrentCulture, "The document could not be upgraded: {0}", ex.Message), ResultMessageType.Error));
                // The messages from tasks that had already run are returned along with the error,
                // and WasUpgraded is false.
                return new DocumentUpgradeResult(false, false, messages);
            }

            // Reached only when every task ran without throwing; with no matching tasks, the
            // version is still stamped and WasUpgraded is true.
            versionedDocument.UpdateVersion();
            return new DocumentUpgradeResult(true, true, messages);
        }
    }
}
