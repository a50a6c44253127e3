/*
 * Builds a diagnostic snapshot of a workbook and its stored document, and renders it as HTML.
 * GetDocumentInfo reads the document id from the workbook client and returns null when it is
 * empty. Otherwise it combines the workbook name, container version and revision, the document
 * definition's version and revision, and a per-sheet list. Sheets are merged by id from the
 * workbook's sheet identifiers and the document's sheet identities, so each one records whether it
 * is in the workbook, the document, or both. ToHtml fills two placeholders in a resource template.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public class DocumentInfoClient
	{
		readonly IDocumentManager documentManager;

		public DocumentInfoClient(IDocumentManager documentManager)
		{
			this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
		}

		public async Task<DocumentInformation> GetDocumentInfo(IWorkbookClientAsync workbookClient)
		{
			Throw.IfNull(workbookClient, nameof(workbookClient));
			return await GetDocumentInfoCore(workbookClient).ConfigureAwait(false);
		}

		private async Task<DocumentInformation> GetDocumentInfoCore(IWorkbookClientAsync workbookClient)
		{
			var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
			// An empty id means the workbook has no linked document, so no snapshot is built.
			if (documentId.IsEmpty())
			{
				return null;
			}

			// The code that follows allows document to be null. In that case Version and Revision
			// stay null and every sheet is reported as only in the workbook.
			var document = this.documentManager.GetDocument(documentId);
			var name = await workbookClient.GetNameAsync().ConfigureAwait(false);
			var sheetsInfo = await GetSheetsInfo(workbookClient, document).ConfigureAwait(false);
			var currentVersion = await workbookClient.GetCurrentVersionAsync().ConfigureAwait(false);
			var currentRevision = await workbookClient.GetCurrentRevisionAsync().ConfigureAwait(false);
			var docDef = document?.GetDefinition<ReportDocumentDefinition>();
			return new DocumentInformation()
			{
				Id = documentId,
				Name = name,
				Version = docDef?.Version,
				Revision = docDef?.Revision,
				ContainerVersion = currentVersion,
				ContainerRevision = currentRevision,
				SheetInfo = sheetsInfo
			};
		}

		private static async Task<IEnumerable<SheetInformation>> GetSheetsInfo(IWorkbookClientAsync workbookClient, Document document)
		{
			// The first pass covers sheets present in the workbook and keys them by sheet id. A
			// sheet also found in the document gets IsInDocument and a content flag.
			var sheetIdentifiers = await workbookClient.GetSheetIdentifiersAsync().ConfigureAwait(false);
			var sheets = new Dictionary<System.Guid, SheetInformation>();
			foreach (var sheetIdentifier in sheetIdentifiers)
			{
				var sheetId = sheetIdentifier.SheetId;
				// Workbook sheets with an empty id are skipped and never appear in the result.
				if (sheetId.IsEmpty())
				{
					continue;
				}

				var documentSheet = document == null ? null : await document.GetSheetAsync(sheetId).ConfigureAwait(false);
				if (documentSheet == null)
				{
					sheets.Add(sheetId, new SheetInformation()
					{
						Id = sheetId,
						Name = sheetIdentifier.SheetName,
						IsInWorkbook = true
					});
				}
				else
				{
					sheets.Add(sheetId, new SheetInformation()
					{
						Id = sheetId,
						Name = sheetIdentifier.SheetName,
						IsInWorkbook = true,
						IsInDocument = true,
						// HasContent is valid only when the sheet is in the document.
						HasContent = HasContent(documentSheet)
					});
				}
			}

			// The second pass adds sheets that exist only in the document. The ContainsKey check
			// skips ids already added, so Dictionary.Add does not throw on a duplicate key.
			if (document is not null)
			{
				foreach (var docSheetIdentity in document.SheetIdentities)
				{
					if (sheets.ContainsKey(docSheetIdentity.Id))
					{
						continue;
					}

					var sheet = await document.GetSheetAsync(docSheetIdentity.Id).ConfigureAwait(false);
					sheets.Add(docSheetIdentity.Id, new SheetInformation()
					{
						Id = docSheetIdentity.Id,
						Name = docSheetIdentity.Name,
						IsInDocument = true,
						HasContent = HasContent(sheet)
					});
				}
			}

			// Returns the dictionary's values view, so each sheet id appears once.
			return sheets.Values;
		}

		/// <summary>
		/// True only when a ReportSheetDefinition exists and has criteria or parts. A definition
		/// with neither counts as empty.
		/// </summary>
		private static bool HasContent(OfficeConnect.DocumentModel.Sheet sheet)
		{
			var sheetDef = sheet.GetDefinition<ReportSheetDefinition>();
			// There are additional null checks because we may get null if bad data was serialized
			// If we don't null check here, the client will not open
			return sheetDef != null
				&& (
					sheetDef.Criteria != null
					|| sheetDef.HasParts
				);
		}
	}

	/// <summary>
	/// Snapshot with init-only values. Version and Revision are null when the document or its
	/// definition is missing, while the container values always come from the workbook.
	/// </summary>
	public class DocumentInformation
	{
		public System.Guid Id { get; init; }
		public string Name { get; init; }

		public int? Version { get; init; }
		public int? Revision { get; init; }

		public int ContainerVersion { get; init; }
		public int ContainerRevision { get; init; }
		public IEnumerable<SheetInformation> SheetInfo { get; init; }

		public string ToHtml()
		{
			// XElement escapes the text content, so a name containing markup characters is
			// rendered as text.
			var documentInfo = new XElement("h2", "Document: " + Name);

			// Version shows as Version.Revision when set; for example, 3 and 7 give 3.7. Otherwise
			// a missing-content message is shown in its place.
			var documentInfoList = new XElement("ul", new XAttribute("class", "doc-info-list"),
				new XElement("li", new XElement("strong", "ID: "), Id),
				new XElement("li", new XElement("strong", "Version: "), Version.HasValue ? $"{Version}.{Revision}" : "Document content missing"),
				new XElement("li", new XElement("strong", "Container Version: "), $"{ContainerVersion}.{ContainerRevision}")
			);
			
			// One table row per SheetInfo entry, with the three boolean flags shown as Yes or No.
			var sheetsTable = new XElement("table", new XAttribute("class", "sheets-table"),
				new XElement("thead",
					new XElement("tr",
						new XElement("th", "Name"),
						new XElement("th", "ID"),
						new XElement("th", "In Workbook"),
						new XElement("th", "In Document"),
						new XElement("th", "Has Content")
					)
				),
				new XElement(
					"tbody",
					SheetInfo.Select(sheet => 
						new XElement("tr",
							new XElement("td", sheet.Name),
							new XElement("td", sheet.Id),
							new XElement("td", sheet.IsInWorkbook ? "Yes" : "No"),
							new XElement("td", sheet.IsInDocument ? "Yes" : "No"),
							new XElement("td", sheet.HasContent ? "Yes" : "No")
						)
					)
				)
			);

			// Each XElement is converted to markup through string interpolation and substituted
			// into the template's DocumentInfo and Sheets placeholders.
			return Resources.DocumentInfoTemplate
				.Replace("{{DocumentInfo}}", $"{documentInfo}{documentInfoList}")
				.Replace("{{Sheets}}", $"{sheetsTable}");
		}
	}
}
