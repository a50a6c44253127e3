/*
 * Makes one copy of a report worksheet for each selected repeating element and names each copy
 * from a format string. Each copy's criteria are limited to its element, and the copies can then
 * be refreshed. Create checks its inputs and then runs CreateCopies inside the application's busy
 * and no-screen-update wrappers. CreateCopies copies the base sheet once per element through
 * CopySheet, then calls ApplyRepeatingReportToCriteria on the copy. It keeps a set of known sheet
 * ids so that each call can find the one sheet it added. GetSheetName builds names: 'S' stands for
 * the sheet name, 'E' for the element name, and any other character is copied as written.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Text;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations.Properties;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public partial class RepeatingReportService
	{
		private readonly DataSession session;
		private readonly ISpreadsheetApplicationClient applicationClient;
		private readonly DocumentManager documentManager;
		private readonly IRefreshRunner refreshRunner;

		/// <summary>
		/// These characters are stripped from sheet and element names, and they make GetSheetName
		/// throw if they appear in the format itself.
		/// </summary>
		private static readonly HashSet<char> invalidCharacters = 
			new HashSet<char>() { '\\', '/', '?', '*', '[', ']', ':' };

		// all apostrophes must be inserted in between other characters and can never start or end a sheet name
		private static readonly HashSet<char> invalidEndingCharacters =
			new HashSet<char>() { '\'' };
		


		public RepeatingReportService(
			DataSession session,
			ISpreadsheetApplicationClient applicationClient,
			DocumentManager documentManager,
			IRefreshRunner refreshRunner)
		{
			this.session = session ?? throw new ArgumentNullException(nameof(session));
			this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.refreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));
		}

		
		/// <summary>
		/// Returns quietly when the selection was not successful, and throws when the worksheet's
		/// sheet has no ReportSheetDefinition. Sheets are refreshed only when the selection asks
		/// for it and at least one copy was made.
		/// </summary>
		public void Create(IWorkbookClient workbookClient, 
			IWorksheetClient worksheetClient, 
			RepeatingReportSelectionResult selectionResult,
			Document document)
		{
			if (workbookClient == null)
			{
				throw new ArgumentNullException(nameof(workbookClient));
			}
			if (worksheetClient == null)
			{
				throw new ArgumentNullException(nameof(worksheetClient));
			}
			if (selectionResult == null)
			{
				throw new ArgumentNullException(nameof(selectionResult));
			}
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}
			if (!selectionResult.IsSuccessful)
			{
				return;
			}

			var workbookSheet = worksheetClient.GetSheetId();
			var sheet = document.GetSheet(workbookSheet);
			var reportDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
			if (reportDefinition == null)
			{
				throw new InvalidOperationException("The given document didn't contain a sheet for the given worksheet client.");
			}

			if (selectionResult.IsSuccessful && !selectionResult.SelectedIdentities.IsNullOrEmpty())
			{
				IEnumerable<string> sheetNames = null;
				// sheetNames is assigned inside the nested delegates. The IsNullOrEmpty check
				// below also covers the case where it stays null.
				applicationClient.ExecuteAsBusy(() =>
				{
					applicationClient.ExecuteWithoutScreenUpdates(() =>
					{
						sheetNames = CreateCopies(workbookClient,
							worksheetClient,
							document,
							selectionResult,
							applicationClient.MaxSheetNameLength);
					});
				});

				if (selectionResult.ShouldRefreshReports && !sheetNames.IsNullOrEmpty())
				{
					refreshRunner.RefreshSheets(workbookClient, sheetNames);
				}
			}
		}

		
		/// <summary>
		/// Uses the default format "S-E", so sheet "Sales" and element "North" give "Sales-North".
		/// The names keep their case; only the format is upper-cased.
		/// </summary>
		public static string GetSheetName(string sheetName, 
			string repeatingElementName, 
			int maxSheetNameLength)
		{
			if (string.IsNullOrEmpty(sheetName))
			{
				throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
			}

			if (string.IsNullOrEmpty(repeatingElementName))
			{
				throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
			}

			return GetSheetName(sheetName, repeatingElementName, "S-E", maxSheetNameLength);
		}

		public static string GetSheetName(string sheetName, 
			string repeatingElementName, 
			RepeatingReportNameFormat format, 
			int maxSheetNameLength)
		{
			if (string.IsNullOrEmpty(sheetName))
			{
				throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
			}

			if (string.IsNullOrEmpty(repeatingElementName))
			{
				throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
			}

			if (format == null)
			{
				throw new ArgumentNullException(nameof(format));
			}

			return GetSheetName(sheetName, repeatingElementName, format.ReportNameFormat, maxSheetNameLength);
		}

		/// <summary>
		/// The format is trimmed and upper-cased, and null or empty means "S-E". For example,
		/// format " s_e ", sheet "Q1/Sales", element "North" and max 10: 'S' appends "Q1Sales" (the
		/// '/' is stripped), '_' makes 8 characters, and 'E' makes 13. The loop stops and the
		/// result is cut back to "Q1Sales_No".
		/// </summary>
		public static string GetSheetName(string sheetName,
			string repeatingElementName,
			string format,
			int maxSheetNameLength)
		{
			Throw.IfNullOrEmpty(sheetName, nameof(sheetName));
			Throw.IfNullOrEmpty(repeatingElementName, nameof(repeatingElementName));

			if (string.IsNullOrEmpty(format))
			{
				format = "S-E";
			}

			format = format.Trim().ToUpperInvariant();
			StringBuilder newName = new StringBuilder(maxSheetNameLength);

			bool consumedTooMuch = false;
			foreach( char nextChar in format )
			{
				switch (nextChar)
				{
					// Sheet Name
					case 'S':
						newName.Append(CleanReportElementName(sheetName));
						break;
					
					// Element Name
					case 'E': 
						newName.Append(CleanReportElementName(repeatingElementName));
						break;
					
					default:
						if (invalidCharacters.Contains(nextChar))
						{
							throw new ArgumentException("Report Names can't contain the character: " + nextChar.ToString(),
								nameof(format));
						}
						else
						{
							newName.Append(nextChar);
						}

						break;
				}

				// have we consumed too many characters?  trip a flag and break out of the loop
				if (newName.Length > maxSheetNameLength)
				{
					consumedTooMuch = true;
					break;
				}
			}

			// truncate if necessary
			if (consumedTooMuch)
			{
				// Cuts the name to exactly maxSheetNameLength characters.
				newName.Remove(maxSheetNameLength, newName.Length - maxSheetNameLength);
			}

			// If cleaning leaves nothing, an empty string is returned without an error. Only
			// trailing apostrophes are removed here. A name made only of apostrophes, such as
			// element "'" with format "E", throws.
			if (newName.Length > 0)
			{
				// trim backwards over any invalid characters
				while (invalidEndingCharacters.Contains(newName[newName.Length - 1]))
				{
					newName.Remove(newName.Length - 1, 1);
					if (newName.Length == 0)
					{
						throw new ArgumentException( "Unable to find a name for the sheet that does not end with an invalid character for " + sheetName + 
							" and " + repeatingElementName);
					}
				}
			}

			return newName.ToString();
		}

		// private clean routine that cleans an element string of invalid characters
		private static string CleanReportElementName(string elementString)
		{
			// Drops each character in invalidCharacters and keeps all others, apostrophes
			// included, in their order.
			StringBuilder result = new StringBuilder(elementString.Length);
			
			// step through char-by-char, skipping invalid characters
			
			foreach( char nextChar in elementString)
			{
				if( !invalidCharacters.Contains(nextChar))
				{
					result.Append(nextChar);
				}
			}

			return result.ToString();
		}

		
		/// <summary>
		/// Returns the final names of the copies in selection order. Every selected element must
		/// have the same element type as the first one; the first element with a different type
		/// throws.
		/// </summary>
		private List<string> CreateCopies(IWorkbookClient workbookClient,
			IWorksheetClient worksheetClient,
			Document document,
			RepeatingReportSelectionResult selectionResult,
			int maxSheetNameLength)
		{
			ReportElementType elementType = null;
			var allElements = session.GetElements();
			var bookName = workbookClient.FullName;
			var baseSheetName = worksheetClient.SheetName;
			var sheetName = baseSheetName;
			var baseSheetInfo = new SheetInfo(worksheetClient.GetSheetId(), baseSheetName);
			// This is a snapshot of the sheet ids already in the document. CopySheet finds its
			// copy as the one sheet that is not in this set.
			var existingSheets = new HashSet<Guid>(document.SheetIdentities.Select(s => s.Id));
			var copySheetNames = new List<string>();
			var copySheets = new List<Sheet>();

			TimingEventSource.Log.EventStarted(EventType.CreateRepeatingReports, baseSheetName);

			foreach (var repeatingReportElement in selectionResult.SelectedIdentities)
			{
				if (elementType == null)
				{
					elementType = repeatingReportElement.ElementType;
				}
				else if (!elementType.Equals(repeatingReportElement.ElementType))
				{
					throw new InvalidOperationException("Repeating reports allow a single element type and multiple were submitted.");
				}

				var elementNode = allElements.GetElementNode(repeatingReportElement);
				var newReportName = GetSheetName(baseSheetName, elementNode.Value.Name, selectionResult.RepeatingReportNameFormat, maxSheetNameLength);

				TimingEventSource.Log.SubEventStarted(EventType.CreateRepeatingReports, EventType.RepeatingReportCopy, newReportName);

				// The base sheet is copied every time, but after the previous copy's name. Copies
				// therefore follow the base sheet in selection order.
				var newSheet = CopySheet(workbookClient, document, bookName, sheetName, baseSheetInfo, existingSheets, newReportName);
				// ensure the report copy has the proper repeating element set as the only repeating report element in it.
				ApplyRepeatingReportToCriteria(document, newSheet, repeatingReportElement);

				// The id is recorded so the next CopySheet call does not mistake this copy for its
				// own.
				existingSheets.Add(newSheet.Id);
				copySheetNames.Add(newSheet.Name);
				copySheets.Add(newSheet);
				sheetName = newSheet.Name; // this will cause the next set of copies to be added right after this set.

				TimingEventSource.Log.SubEventCompleted(EventType.CreateRepeatingReports, EventType.RepeatingReportCopy, newReportName);
			}

			// send a message that we've changed the document
			documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document,
				copySheets,
				DocumentChangeType.SheetAdded));

			TimingEventSource.Log.EventCompleted(EventType.CreateRepeatingReports, baseSheetName);
			return copySheetNames;
		}

		/// <summary>
		/// Copies the base sheet within the same book, after copyAfterTarget, and records the copy
		/// in the document model through CopyMoveSheetAction. It then renames the copy to a unique
		/// name and returns the document's sheet for it.
		/// </summary>
		private Sheet CopySheet(IWorkbookClient workbookClient, 
			Document document, 
			string bookName, 
			string copyAfterTarget, 
			SheetInfo baseSheetInfo, 
			HashSet<Guid> existingSheets,
			string newReportName)
		{
			var copyMoveResult = applicationClient.CopySheets(bookName,
				new[] { baseSheetInfo },
				bookName,
				copyAfterTarget,
				true);

			var copiedSheetInfos = copyMoveResult.SheetResults.Select(
				r => new CopyMoveSheetInfo(document.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));

			// Execute the action directly without putting it on the undo stack.
			var copyAction = new CopyMoveSheetAction(applicationClient, documentManager, workbookClient.LocationManager, copiedSheetInfos, document, document, true);
			copyAction.Execute();

			// First throws if no sheet outside existingSheets exists. This step relies on each
			// call adding exactly one sheet.
			var reportSheet = document.Sheets.First(s => !existingSheets.Contains(s.Id)); // the only new sheet should be the copy
			var copySheet = workbookClient.GetWorksheetClient(reportSheet.Id);
			// The workbook picks a unique name starting from newReportName. That name is then set
			// on both the worksheet and the document sheet so the two stay the same.
			var reportNewName = workbookClient.GetUniqueSheetName(new UniqueStringInput("{0}", 
				new string[] { newReportName }, 
				0, 
				Resources.RepeatingReportSheetNameWithUniqueIdFormat, 
				new string[] { newReportName, null }, 
				0, 
				1)); // Skip adding a 2nd item to the 2 format replacement parameters
			copySheet.SheetName = reportNewName;
			reportSheet.Name = reportNewName;

			return reportSheet;
		}

		
		/// <summary>
		/// Labels are updated before the criteria. Each copy then gets criteria for the session's
		/// data instance with only its own element of that type, and criteria are switched on.
		/// </summary>
		private void ApplyRepeatingReportToCriteria(Document document, Sheet newSheet, ReportElementIdentity repeatingReportElement)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			var definition = newSheet?.GetDefinition<ReportSheetDefinition>();
			UpdateLabels(definition, repeatingReportElement.ElementType);
			if (definition == null)
			{
				// the sheet has not ever been refreshed yet, nothing to update
				return;
			}

			if (definition.Criteria == null)
			{
				definition.Criteria = new ReportCriteria();
			}
			// Reuses the existing element set for the session's data instance or adds one, then
			// makes this copy's element the only one of its type in it.
			var elementSet = definition.Criteria.GetElementSet(session.DataInstance)
				?? definition.Criteria.AddElementSet(session.DataInstance);
			elementSet.ReplaceElementsOfSameType(new[] { repeatingReportElement });
			definition.IsCriteriaEnabled = true;
			// force a full refresh
			definition.LastRefreshTime = DateTime.MinValue;
			definition.HasChanges = true;
		}

		/// <summary>
		/// Uses the element type's first supported label. If there is none, it logs and leaves all
		/// labels as they are.
		/// </summary>
		private static void UpdateLabels(ReportSheetDefinition reportSheetDefinition, ReportElementType elementType)
		{
			var label = elementType.SupportedLabels.FirstOrDefault();

			if (label == null)
			{
				Logger.WriteError("A label wasn't found for element type {0}. The static repeating report label won't be replaced.", elementType.Name);
				return;
			}

			// Every ReportLabel part is scanned. In each one, every repeating-element system label
			// is swapped for the new label, and the other definitions keep their order.
			foreach (var part in reportSheetDefinition.GetParts())
			{
				// having more than one static repeater on a sheet isn't legal, but we update all that we find
				if (part.Content is ReportLabel reportLabel)
				{
					var containsRepeater = false;
					List<LabelDefinition> labelDefinitions = new List<LabelDefinition>();

					foreach (var definition in reportLabel.LabelDefinitions)
					{
						// when we update a repeating static label, the whole thing turns into a "StaticLabel",
						// so we can't check that the type is specifically "RepeatingReportElementLabel"
						if (definition.LabelType == LabelType.System && definition is SystemLabelDefinition sld && sld.Label == SystemLabel.RepeatingReportElement)
						{
							labelDefinitions.Add(label);
							containsRepeater = true;
							continue;
						}
						labelDefinitions.Add(definition);
					}
					if (containsRepeater)   // only update the part, if a replacement actually took place
					{
						// A new ReportLabel is built with the same tokenized text, and only for
						// parts where a replacement was made, so untouched parts keep their
						// original content object.
						part.Content = new ReportLabel(reportLabel.TokenizedText, labelDefinitions);
					}
				}
			}
		}
	}
}
