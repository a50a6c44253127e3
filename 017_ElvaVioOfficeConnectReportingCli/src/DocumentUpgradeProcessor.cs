/*
 * Upgrades a document in two steps, first its report definition through an UpgradeDocument wrapper
 * and then its workbook container, and merges the two outcomes into one DocumentResult. It fetches
 * the current data instance first, because the definition upgrade needs it. Each step is bracketed
 * by timing started and completed events under the Upgrade event type. The container step runs
 * even when the definition step returns nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	internal class DocumentUpgradeProcessor : IDocumentProcessor
	{
		private readonly IDocumentUpgrader documentUpgrader;
		private readonly IDataInstanceClient dataInstanceStateProvider;

		public DocumentUpgradeProcessor(IDocumentUpgrader documentUpgrader, IDataInstanceClient dataInstanceStateProvider)
		{
			this.documentUpgrader = Throw.IfNull(documentUpgrader, nameof(documentUpgrader));
			this.dataInstanceStateProvider = Throw.IfNull(dataInstanceStateProvider, nameof(dataInstanceStateProvider));
		}

		public async Task<DocumentResult> ProcessAsync(Document document, IWorkbookClientAsync workbookClient)
		{
			Throw.IfNull(document, nameof(document));
			Throw.IfNull(workbookClient, nameof(workbookClient));

			var dataInstance = await this.dataInstanceStateProvider.GetDataInstanceAsync().ConfigureAwait(false);

			var upgradeDocument = new UpgradeDocument(document);

			TimingEventSource.Log.SubEventStarted(EventType.Upgrade, EventType.UpgradeDocumentDefinition, string.Empty);
			var upgradeDocumentResults = await this.documentUpgrader.UpgradeDocumentAsync(dataInstance, upgradeDocument).ConfigureAwait(false);
			TimingEventSource.Log.SubEventCompleted(EventType.Upgrade, EventType.UpgradeDocumentDefinition, string.Empty);

			TimingEventSource.Log.SubEventStarted(EventType.Upgrade, EventType.UpgradeDocumentContainer, string.Empty);
			var documentUpgraderResult = await this.documentUpgrader.UpgradeDocumentContainerAsync(workbookClient, document).ConfigureAwait(false);
			TimingEventSource.Log.SubEventCompleted(EventType.Upgrade, EventType.UpgradeDocumentContainer, string.Empty);

			// Defaults describe a failed, non-upgraded result with no messages. They are returned
			// unchanged when the definition step yields null, whatever the container step
			// reported.
			IEnumerable<ReportMessage> messages = new List<ReportMessage>();
			var success = false;
			var wasUpgraded = false;

			if (upgradeDocumentResults != null)
			{
				// Definition messages come first, then container messages; null container messages
				// count as none.
				messages = upgradeDocumentResults.Messages.Concat(documentUpgraderResult.Messages ?? Enumerable.Empty<ReportMessage>());
				success = upgradeDocumentResults.Success && documentUpgraderResult.Success;

				// A step's upgrade counts only if both steps succeeded, so a partial upgrade is
				// reported as not upgraded.
				wasUpgraded = success && (upgradeDocumentResults.WasUpgraded || documentUpgraderResult.WasUpgraded);
			}

			return new DocumentResult(success, messages, wasUpgraded);
		}
	}
}
