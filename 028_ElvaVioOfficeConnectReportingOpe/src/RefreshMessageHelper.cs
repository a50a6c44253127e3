/*
 * Passes a report result's messages to the message client for the workbook and returns whether any
 * messages were passed on. Results that are not cell-value sheet results hand over all their
 * messages unchanged. Cell-value results are filtered instead: nothing is sent once cancellation
 * is requested, and cell messages at skipped addresses are dropped. The two-argument overload
 * skips no addresses.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Common;
	using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
	using ElvaVio.OfficeConnect.Reporting.Common;
	using ElvaVio.OfficeConnect.Reporting.Services;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	public class RefreshMessageHelper
	{
		private readonly IWorkbookClientAsync workbookClient;
		private readonly IReportMessageClient reportMessageClient;

		public RefreshMessageHelper(IWorkbookClientAsync workbookClient, IReportMessageClient reportMessageClient)
		{
			this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));

			this.reportMessageClient = Throw.IfNull(reportMessageClient, nameof(reportMessageClient));
		}

		
		public async Task<bool> HandleMessages(IReportResult reportResult, CancellationToken cancellationToken)
		{
			return await HandleMessages(reportResult, Array.Empty<CellAddress>(), cancellationToken).ConfigureAwait(false);
		}

		
		public async Task<bool> HandleMessages(
			IReportResult reportResult,
			IEnumerable<CellAddress> addressesToSkip,
			CancellationToken cancellationToken)
		{
			Throw.IfNull(reportResult, nameof(reportResult));

			// Only cell-value sheet results go through cancellation and address filtering; any
			// other result sends every message, even when the token is cancelled.
			if (!(reportResult is CellValueSheetResult))
			{
				await reportMessageClient.AddMessages(workbookClient, reportResult.Messages).ConfigureAwait(false);
				return reportResult.Messages.Any();
			}

			// deals with the case where the refresh has been cancelled.
			return await ProccessCellMessages(reportResult.Messages, addressesToSkip, cancellationToken).ConfigureAwait(false);
		}

		private async Task<bool> ProccessCellMessages(IEnumerable<ReportMessage> allMessages,
			IEnumerable<CellAddress> addressesToSkip,
			CancellationToken cancellationToken)
		{
			// A cancelled refresh sends no messages and reports false, whatever the result
			// contains.
			if (cancellationToken.IsCancellationRequested)
			{
				return false;
			}

			var skipAddresses = addressesToSkip.ToHashSet();
			// An empty skip set passes every message through. Otherwise only cell messages are
			// checked against it, so a non-cell message is kept even if its address is in the set.
			var messages = skipAddresses.Count == 0
				? allMessages
				: allMessages.Where(m => !m.IsCellMessage || !skipAddresses.Contains(m.Address));

			await reportMessageClient.AddMessages(workbookClient, messages).ConfigureAwait(false);
			// The filtered sequence is a deferred query, so Any runs the filter over allMessages
			// again rather than reading what AddMessages received.
			return messages.Any();
		}
	}
}
