/*
 * Immutable result of a document operation: a success flag, whether the document changed, and
 * messages. The two-argument constructor supplies an empty message sequence, and the other passes
 * messages through Throw.IfNull.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public class DocumentResult
	{
		public bool Success { get; }
		public bool HasDocumentChanged { get; }
		public IEnumerable<ReportMessage> Messages { get; }

		public DocumentResult(bool success, bool hasDocumentChanged) : this(success, Enumerable.Empty<ReportMessage>(), hasDocumentChanged)
		{
		}

		public DocumentResult(bool success, IEnumerable<ReportMessage> messages, bool hasDocumentChanged)
		{
			Messages = Throw.IfNull(messages, nameof(messages));
			Success = success;
			HasDocumentChanged = hasDocumentChanged;
		}
	}
}
