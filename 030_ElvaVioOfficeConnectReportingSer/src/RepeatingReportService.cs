using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Properties;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// A service for creating repeating report sheets.
    /// </summary>
    public class RepeatingReportService
    {
        /// <summary>
        /// Characters that may not appear in a sheet name; element names have them stripped, while
        /// a literal format character from this set is rejected with an exception.
        /// </summary>
        private static readonly HashSet<char> invalidCharacters = new HashSet<char>(new[] { '\\', '/', '?', '*', '[', ']', ':' });

        private readonly DataSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IRefreshRunner refreshRunner;

        /// <summary>
        /// Constructs a repeating report service.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="refreshRunner">The refresh runner.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the required arguments is null.</exception>
        public RepeatingReportService(DataSession session, ISpreadsheetApplicationClient applicationClient, DocumentManager documentManager, IRefreshRunner refreshRunner)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.refreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));
        }

        /// <summary>
        /// Creates repeating report copies of the source sheet and refreshes the newly created sheets if needed.
        /// </summary>
        /// <param name="workbookClient">The target workbook.</param>
        /// <param name="worksheetClient">The source worksheet. Must exist in <paramref name="workbookClient"/>.</param>
        /// <param name="selectionResult">The variables selected from the repeating report dialog.</param>
        /// <param name="document">The document of the currently active workbook.</param>
        public void Create(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, RepeatingReportSelectionResult selectionResult, Document document)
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

            // The source sheet must already be a report sheet in the given document; a sheet
            // without a ReportSheetDefinition is treated as a caller error rather than silently
            // skipped.
            var reportSheetDefinition = document.GetSheet(worksheetClient.GetSheetId())?.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition == null)
            {
                throw new InvalidOperationException("The given document didn't contain a sheet for the given worksheet client.");
            }

            // An empty selection is not an error: nothing is copied and no refresh is requested.
            if (selectionResult.IsSuccessful && !selectionResult.SelectedIdentities.IsNullOrEmpty())
            {
                IEnumerable<string> sheetNames = null;
                // Copies run with the application marked busy and screen updates off, so the user
                // sees neither the intermediate sheets nor the per-copy renames.
                this.applicationClient.ExecuteAsBusy(() =>
                {
                    this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                    {
                        sheetNames = this.CreateCopies(workbookClient, worksheetClient, document, selectionResult, applicationClient.MaxSheetNameLength);
                    });
                });

                // Refresh runs after the busy scope closes and only over the sheets created here,
                // not over the whole workbook.
                if (selectionResult.ShouldRefreshReports && !sheetNames.IsNullOrEmpty())
                {
                    this.refreshRunner.RefreshSheets(workbookClient, sheetNames);
                }
            }
        }

        /// <summary>
        /// Gets the name of the report sheet for the given sheet and element.
        /// </summary>
        /// <param name="sheetName">The name of the source sheet.</param>
        /// <param name="repeatingElementName">The name of the repeating element.</param>
        /// <param name="maxSheetNameLength">The max length of the report sheet name. See <seealso cref="ISpreadsheetApplicationClient.MaxSheetNameLength"/>.</param>
        /// <returns>The new sheet name following the default repeating report name format.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="sheetName"/> or <paramref name="repeatingElementName"/> is null or empty.</exception>
        public static string GetSheetName(string sheetName, string repeatingElementName, int maxSheetNameLength)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
            }

            if (string.IsNullOrEmpty(repeatingElementName))
            {
                throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
            }

            // Calls the string overload directly, so the "S-E" pattern is used whatever default
            // RepeatingReportNameFormat might carry.
            return GetSheetName(sheetName, repeatingElementName, "S-E", maxSheetNameLength);
        }

        /// <summary>
        /// Gets the name of the report sheet for the given sheet and element.
        /// </summary>
        /// <param name="sheetName">The name of the source sheet.</param>
        /// <param name="repeatingElementName">The name of the repeating element.</param>
        /// <param name="format">The <see cref="RepeatingReportNameFormat"/> for the report sheet name.</param>
        /// <param name="maxSheetNameLength">The max length of the report sheet name. See <seealso cref="ISpreadsheetApplicationClient.MaxSheetNameLength"/>.</param>
        /// <returns>The new sheet name following the default repeating report name format.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="sheetName"/> or <paramref name="repeatingElementName"/> is null or empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="format"/> is null.</exception>
        public static string GetSheetName(string sheetName, string repeatingElementName, RepeatingReportNameFormat format, int maxSheetNameLength)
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
        /// Gets the name of the report sheet for the given sheet and element.
        /// </summary>
        /// <param name="sheetName">The name of the source sheet.</param>
        /// <param name="repeatingElementName">The name of the repeating element.</param>
        /// <param name="format">The format for the report sheet name.</param>
        /// <param name="maxSheetNameLength">The max length of the report sheet name. See <seealso cref="ISpreadsheetApplicationClient.MaxSheetNameLength"/>.</param>
        /// <returns>The new sheet name following the default repeating report name format.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="sheetName"/> or <paramref name="repeatingElementName"/> is null or empty.</exception>
        public static string GetSheetName(string sheetName, string repeatingElementName, string format, int maxSheetNameLength)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.", nameof(sheetName));
            }

            if (string.IsNullOrEmpty(repeatingElementName))
            {
                throw new ArgumentException("The name of the repeating element cannot be null or empty.", nameof(repeatingElementName));
            }

            // A null or empty pattern falls back to "S-E", giving for example "Sales-North" for
            // sheet "Sales" and element "North".
            format = string.IsNullOrEmpty(format)
                         ? "S-E"
                         : format;

            // Upper-casing makes 's' and 'e' placeholders too, so lower-case letters in a pattern
            // can never reach the name as literals.
            format = format.Trim().ToUpperInvariant();
            var reportSheetName = new StringBuilder(maxSheetNameLength);

            bool lengthExceeded = false;
            // Each 'S' or 'E' is expanded, every other character is copied as is; the loop stops
            // as soon as the limit is passed so later parts are never appended.
            foreach (var c in format)
            {
                switch (c)
                {
                    case 'S':
                        reportSheetName.Append(CleanReportElementName(sheetName));
                        break;
                    case 'E':
                        reportSheetName.Append(CleanReportElementName(repeatingElementName));
                        break;
                    default:
                        if (invalidCharacters.Contains(c))
                        {
                            throw new ArgumentException("Report Names can't contain the character: " + c, nameof(format));
                        }

                        reportSheetName.Append(c);
                        break;
                }

                // Checked after each step, so one long expansion can overshoot; with a limit of
                // 31, "S-E" where S has 20 characters and E has 15 reaches 36 and is cut back to
                // 31.
                if (reportSheetName.Length > maxSheetNameLength)
                {
                    lengthExceeded = true;
                    break;
                }
            }

            if (lengthExceeded)
            {
                reportSheetName.Remove(maxSheetNameLength, reportSheetName.Length - maxSheetNameLength);
            }

            return reportSheetName.ToString();
        }

        /// <summary>
        /// Drops rather than replaces invalid characters, so "A/B" becomes "AB"; a name made only
        /// of invalid characters yields an empty part.
        /// </summary>
        private static string CleanReportElementName(string elementString)
        {
            var cleanedSheetName = new StringBuilder(elementString.Length);

            foreach (var character in elementString)
            {
                if (!invalidCharacters.Contains(character))
                {
                    cleanedSheetName.Append(character);
                }
            }

            return cleanedSheetName.ToString();
        }

        /// <summary>
        /// Copies are chained: each new sheet is placed after the previous copy, so the copies
        /// appear in selection order right after the source sheet.
        /// </summary>
        private List<string> CreateCopies(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Document document, RepeatingReportSelectionResult selectionResult, int maxSheetNameLength)
        {
            ReportElementType elementType = null;
            ReportElementResult reportElements = session.GetElements();
            var workbookName = workbookClient.FullName;
            var sheetName = worksheetClient.SheetName;
            var copyAfterTarget = sheetName;
            var sheetInfo = new SheetInfo(worksheetClient.GetSheetId(), sheetName);
            // Ids of the sheets present before copying; CopySheet finds each new sheet as the one
            // id not in this set, so every new id must be added before the next copy.
            var existingSheets = new HashSet<Guid>(from s in document.Sheets select s.Id);
            var sheetNames = new List<string>();
            var newSheets = new List<Sheet>();

            TimingEventSource.Log.EventStarted(EventType.CreateRepeatingReports, sheetName);
            foreach (var reportElement in selectionResult.SelectedIdentities)
            {
                // All selected elements must share one element type, because labels and criteria
                // are rewritten per copy for that type; a mixed selection throws partway, leaving
                // earlier copies in place.
                if (elementType == null)
                {
                    elementType = reportElement.ElementType;
                }
                else if (!elementType.Equals(reportElement.ElementType))
                {
                    throw new InvalidOperationException("Repeating reports allow a single element type and multiple were submitted.");
                }

                var reportElementNode = reportElements.GetElementNode(reportElement);
                var newReportName = GetSheetName(sheetName, reportElementNode.Value.Name, selectionResult.RepeatingReportNameFormat, maxSheetNameLength);
                TimingEventSource.Log.SubEventStarted(EventType.CreateRepeatingReports, EventType.CopySheet, newReportName);
                var newSheet = this.CopySheet(workbookClient, document, workbookName, copyAfterTarget, sheetInfo, existingSheets, newReportName);

                this.ApplyRepeatingReportToCriteria(document, newSheet, reportElement);

                existingSheets.Add(newSheet.Id);
                sheetNames.Add(newSheet.Name);
                newSheets.Add(newSheet);
                copyAfterTarget = newSheet.Name;

                TimingEventSource.Log.SubEventCompleted(EventType.CreateRepeatingReports, EventType.CopySheet, newReportName);
            }

            // One MultipleSheetsAdded notification for the whole batch, raised only after every
            // copy has been made and configured.
            this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, newSheets, DocumentChangeType.MultipleSheetsAdded));
            TimingEventSource.Log.EventCompleted(EventType.CreateRepeatingReports, sheetName);
            return sheetNames;
        }

        private Sheet CopySheet(
            IWorkbookClient workbookClient,
            Document document,
            string bookName,
            string copyAfterTarget,
            SheetInfo baseSheetInfo,
            HashSet<Guid> existingSheets,
            string newReportName)
        {
            // Copies the source sheet inside the same workbook, placing it after copyAfterTarget.
            CopyMoveSheetResult copySheetClientResult = this.applicationClient.CopySheets(bookName, new[] { baseSheetInfo }, bookName, copyAfterTarget, true);
            IEnumerable<CopyMoveSheetInfo> entries = copySheetClientResult.SheetResults.Select(r => new CopyMoveSheetInfo(document.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
            var copySheetAction = new CopyMoveSheetAction(this.applicationClient, this.documentManager, workbookClient.LocationManager, entries, document, document, true);
            copySheetAction.Execute();

            // Relies on exactly one sheet being added per call; a second unknown sheet would make
            // this pick ambiguous.
            var newSheet = document.Sheets.First(s => !existingSheets.Contains(s.Id));

            var newSheetClient = workbookClient.GetWorksheetClient(newSheet.Id);

            // The pattern-built name is used when free; otherwise the resource format adds a
            // distinguishing part so two elements with equal cleaned names never collide.
            var guid = workbookClient.GetUniqueSheetName(new UniqueStringInput("{0}", new[] { newReportName }, formatIfExists: Resources.RepeatingReportSheetNameWithUniqueIdFormat, args: new[] { newReportName, null }));

            // Workbook sheet and document sheet are renamed together so the names returned for
            // refresh match both.
            newSheetClient.SheetName = guid;
            newSheet.Name = guid;
            return newSheet;
        }

        private void ApplyRepeatingReportToCriteria(Document document, Sheet newSheet, ReportElementIdentity repeatingReportElement)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var rsd = newSheet?.GetDefinition<ReportSheetDefinition>();

            // Runs before the null check on rsd, so a sheet without a report definition cannot
            // reach it safely.
            UpdateLabels(rsd, repeatingReportElement.ElementType);

            if (rsd == null)
            {
                return;
            }

            if (rsd.Criteria == null)
            {
                rsd.Criteria = new ReportCriteria();
            }

            // Puts the element in the existing element set for this data instance, creating the
            // set only when missing, so criteria copied from the source are kept except the
            // elements of its type, which it replaces.
            var set = rsd.Criteria.GetElementSet(this.session.DataInstance) ?? rsd.Criteria.AddElementSet(this.session.DataInstance);
            set.ReplaceElementsOfSameType(new[] { repeatingReportElement });

            // Enabling criteria and clearing the refresh time marks the copy as never refreshed
            // with pending changes, so it is refreshed against its own element.
            rsd.IsCriteriaEnabled = true;
            rsd.LastRefreshTime = DateTime.MinValue;
            rsd.HasChanges = true;
        }

        private static void UpdateLabels(ReportSheetDefinition reportSheetDefinition, ReportElementType elementType)
        {
            // Only the first label supported by the element type replaces the repeater; a type
            // without labels leaves every repeater unchanged and is only logged.
            var label = elementType.SupportedLabels.FirstOrDefault();

            if (label == null)
            {
                Logger.WriteError("A label wasn't found for element type {0}. The static repeating report label won't be replaced.", elementType.Name);
                return;
            }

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
                        // A new ReportLabel with the same tokenized text is assigned so the part
                        // sees the content change rather than an edit in place.
                        part.Content = new ReportLabel(reportLabel.TokenizedText, labelDefinitions);
                    }
                }
            }
        }
    }
}
