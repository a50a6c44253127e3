/*
 * Tracks and toggles cell highlighting for report sheets, with at most one highlighted sheet per
 * workbook because the state dictionary is keyed by workbook identity. Public entry points resolve
 * a worksheet client and funnel into the private Apply, which finds the document and sheet, builds
 * a fresh ReportHighlightService, and paints or clears cells inside ExecuteAsBusy. Apply can also
 * write the sheet definition's ShowContentIntersections flag. That flag is what InvalidateWorkbook
 * reads to restore highlighting, so suppress/resume and execute-without-formatting pass
 * updateDocumentModel false to keep it intact. Sheet-change events for added or moved report
 * locations trigger a clear-and-reapply on the highlighted sheet.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ReportHighlightViewModel : IReportHighlightViewModel
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Workbook identity mapped to the one sheet currently highlighted there and the formats
        /// applied to it; clearing needs those formats back, and every clear path removes the
        /// entry.
        /// </summary>
        private readonly Dictionary<Identity, HighlightStatus> existingSheetFormatting = new Dictionary<Identity, HighlightStatus>();

        public ReportHighlightViewModel(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.applicationSettings = applicationClient.ApplicationSettings;
            // Subscribing here lets location changes on a highlighted sheet refresh its
            // highlighting without any caller asking.
            this.applicationSession.DocumentManager.SheetChanged += this.DocumentManagerSheetChanged;
        }

        /// <summary>
        /// Scans all workbooks' entries by sheet id only, so a sheet counts as enabled whenever any
        /// workbook's entry names that id.
        /// </summary>
        public bool IsEnabled(IWorksheetClient worksheetClient)
        {
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            var sheetId = worksheetClient.GetSheetId();
            return this.existingSheetFormatting.Values.Any(v => v.SheetId == sheetId);
        }

        /// <summary>
        /// Works only on the active sheet and always records the new state in the document model;
        /// returns silently when no sheet is active.
        /// </summary>
        public void Apply(IWorkbookClient workbookClient, bool isHighlightingActive)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null)
            {
                return;
            }

            this.Apply(workbookClient, isHighlightingActive, updateDocumentModel: true, worksheetClient);
        }

        /// <summary>
        /// Shared core for all toggles; returns without changing state when the document or sheet
        /// can't be found, so missing documents leave the dictionary untouched.
        /// </summary>
        private void Apply(IWorkbookClient workbookClient, bool isHighlightingActive, bool updateDocumentModel, IWorksheetClient worksheetClient)
        {
            if (!this.applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
            {
                return;
            }

            var sheetId = worksheetClient.GetSheetId();

            var activeSheet = document.GetSheet(sheetId);
            if (activeSheet == null)
            {
                return;
            }

            // A new service is built per call because it is bound to this workbook's location
            // manager and document.
            var reportHighlightService = this.CreateService(workbookClient, document);
            // Copied into a local so the ExecuteAsBusy lambdas write to the same key that was
            // checked.
            Identity workbookIdentity = workbookClient.Identity;
            try
            {
                if (isHighlightingActive)
                {
                    if (this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
                    {
                        // When the recorded sheet equals this sheet, nothing is repainted, which
                        // keeps formats from being applied twice; the finally block still updates
                        // the model.
                        if (existingFormatting.SheetId != sheetId)
                        {
                            var previousSheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                            if (previousSheetClient != null)
                            {
                                // Switching sheets first clears the old one and sets its model
                                // flag false, so only one sheet per workbook keeps
                                // ShowContentIntersections set through this path.
                                this.Apply(workbookClient, isHighlightingActive: false, updateDocumentModel: true, previousSheetClient);
                            }

                            // The dictionary entry is written inside the busy lambda, from the
                            // formats the service returns, so it only exists once painting has
                            // returned.
                            this.applicationClient.ExecuteAsBusy(() =>
                                this.existingSheetFormatting[workbookIdentity] = new HighlightStatus(sheetId, reportHighlightService.Apply(worksheetClient.GridPresenter, activeSheet)));
                        }
                    }
                    else
                    {
                        this.applicationClient.ExecuteAsBusy(() =>
                            this.existingSheetFormatting[workbookIdentity] = new HighlightStatus(sheetId, reportHighlightService.Apply(worksheetClient.GridPresenter, activeSheet)));
                    }
                }
                else
                {
                    if (this.existingSheetFormatting.TryGetValue(workbookIdentity, out var existingFormatting))
                    {
                        // Clearing uses the formats stored at apply time; the entry is then
                        // removed so a later activate starts fresh.
                        this.applicationClient.ExecuteAsBusy(() => ReportHighlightViewModel.ClearHighlighting(workbookClient, worksheetClient, reportHighlightService, existingFormatting));
                        this.existingSheetFormatting.Remove(workbookIdentity);
                    }
                }
            }
            finally
            {
                // Runs in finally so the model flag follows the requested state even when painting
                // or clearing throws.
                if (updateDocumentModel)
                {
                    var sheetDefinition = activeSheet.GetDefinition<ReportSheetDefinition>();
                    bool previousState = sheetDefinition.ShowContentIntersections;
                    sheetDefinition.ShowContentIntersections = isHighlightingActive;

                    // The change event fires only on a real flag change; e.g. true to true raises
                    // nothing, true to false raises SheetDefinitionChanged.
                    if (previousState != isHighlightingActive)
                    {
                        this.applicationSession.DocumentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, activeSheet, DocumentChangeType.SheetDefinitionChanged));
                    }
                }
            }
        }

        /// <summary>
        /// The service returns locations it treats as locked while clearing; any such locations are
        /// removed from the workbook's location manager.
        /// </summary>
        private static void ClearHighlighting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, IReportHighlightService reportHighlightService, HighlightStatus existingFormatting)
        {
            var lockedLocations = reportHighlightService.Clear(worksheetClient.GridPresenter, existingFormatting.Formatting);
            if (lockedLocations.Any())
            {
                workbookClient.LocationManager.RemoveLocations(lockedLocations);
            }
        }

        /// <summary>
        /// Clears every recorded workbook without touching model flags; workbooks whose client,
        /// sheet or document can't be found are skipped but still dropped by the final Clear.
        /// </summary>
        public void ClearAllFormatting()
        {
            // Iterates a copy of the entries rather than the live dictionary.
            foreach (var existingFormatting in this.existingSheetFormatting.ToArray())
            {
                var workbookClient = this.applicationClient.GetContainerClient(existingFormatting.Key);
                var worksheetClient = workbookClient?.GetWorksheetClient(existingFormatting.Value.SheetId);
                if (worksheetClient != null)
                {
                    if (!this.applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                    {
                        // Skips this workbook; its entry is still cleared below.
                        continue;
                    }

                    var service = this.CreateService(workbookClient, document);
                    this.applicationClient.ExecuteAsBusy(() => ReportHighlightViewModel.ClearHighlighting(workbookClient, worksheetClient, service, existingFormatting.Value));
                }
            }

            this.existingSheetFormatting.Clear();
        }

        /// <summary>
        /// Clears the current highlight but leaves ShowContentIntersections set, so
        /// ResumeFormatting can repaint the same sheet from the model.
        /// </summary>
        public void SuppressFormatting(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                var worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);

                if (worksheetClient != null)
                {
                    this.Apply(workbookClient, isHighlightingActive: false, updateDocumentModel: false, worksheetClient);
                }
            }
        }

        /// <summary>
        /// Resuming is just a full re-evaluation of the workbook from its sheet flags.
        /// </summary>
        public void ResumeFormatting(IWorkbookClient workbookClient)
        {
            this.InvalidateWorkbook(workbookClient);
        }

        /// <summary>
        /// Targets whichever sheet is highlighted in this workbook; with no entry the action simply
        /// runs.
        /// </summary>
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, Action action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            IWorksheetClient worksheetClient = null;
            if (this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
            }

            this.ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
        }

        /// <summary>
        /// Highlighting is lifted only when the given sheet is the highlighted one; otherwise the
        /// action runs with formatting left as is.
        /// </summary>
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (!this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting) ||
                !existingFormatting.SheetId.Equals(worksheetClient.GetSheetId()))
            {
                this.ExecuteWithoutFormattingInternal(workbookClient, null, action);
                return;
            }

            this.ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
        }

        /// <summary>
        /// Null or empty SheetIds means the scope covers every sheet, so the highlighted sheet is
        /// always lifted in that case.
        /// </summary>
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, ReportScope scope, Action action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            IWorksheetClient worksheetClient = null;
            if (this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                if (scope.SheetIds.IsNullOrEmpty() || scope.SheetIds.Contains(existingFormatting.SheetId))
                {
                    worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                }
            }

            this.ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
        }

        /// <summary>
        /// Clear, run, reapply; model flags are left alone in both steps so the document doesn't
        /// register a change.
        /// </summary>
        private void ExecuteWithoutFormattingInternal(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A null worksheet client means nothing needs lifting.
            if (worksheetClient == null)
            {
                action.Invoke();
                return;
            }

            this.Apply(workbookClient, isHighlightingActive: false, updateDocumentModel: false, worksheetClient);
            try
            {
                action.Invoke();
            }
            finally
            {
                // In finally so highlighting returns even if the action throws; a sheet that had
                // no entry before would be highlighted here.
                this.Apply(workbookClient, isHighlightingActive: true, updateDocumentModel: false, worksheetClient);
            }
        }

        /// <summary>
        /// Re-derives highlighting from the document model: the first sheet, in workbook order,
        /// whose flag is set becomes highlighted.
        /// </summary>
        public void InvalidateWorkbook(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (!this.applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
            {
                return;
            }

            foreach (var sheetClient in workbookClient.WorksheetClients)
            {
                var sheetId = sheetClient.GetSheetId();
                // Sheets missing from the document, or without a report definition, count as not
                // flagged.
                var sheetDefinition = document.GetSheet(sheetId)?.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition?.ShowContentIntersections == true)
                {
                    if (this.existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
                    {
                        // A flagged sheet that is already highlighted is skipped and the scan goes
                        // on to later sheets.
                        if (existingFormatting.SheetId == sheetId)
                        {
                            continue;
                        }

                        // Example: sheets A, B, C with flags false, true, true and C highlighted;
                        // B is reached first, C is cleared with its flag set false, and B is
                        // painted.
                        var previousSheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                        if (previousSheetClient != null)
                        {
                            this.Apply(workbookClient, isHighlightingActive: false, updateDocumentModel: true, previousSheetClient);
                        }

                        this.Apply(workbookClient, isHighlightingActive: true, updateDocumentModel: false, sheetClient);
                    }
                    else
                    {
                        this.Apply(workbookClient, isHighlightingActive: true, updateDocumentModel: false, sheetClient);
                    }

                    // Only one sheet is handled per call, matching the one-entry-per-workbook
                    // rule.
                    break;
                }
            }

            // Refreshed unconditionally so the ribbon button reflects whatever state the loop
            // left.
            this.applicationClient.RibbonClient.InvalidateAdaptiveCellsButton();
        }

        /// <summary>
        /// Newly added or moved locations are not covered by the stored formats, so the highlighted
        /// sheet is cleared and repainted to include them.
        /// </summary>
        private void DocumentManagerSheetChanged(object sender, SheetChangedEventArgs e)
        {
            if (e is ReportDefinitionChangedEventArgs args)
            {
                if (args.Locations.IsNullOrEmpty())
                {
                    // if there is not location inside the report definition, we don't need to do anything here
                    return;
                }

                // Other change types, such as removals, leave the existing highlight in place.
                if (args.ChangeType != ReportDefinitionChangeType.LocationAdded && args.ChangeType != ReportDefinitionChangeType.LocationMoved)
                {
                    return;
                }

                // FirstOrDefault on a dictionary yields a default pair with null key and value
                // when no workbook highlights this sheet, which the null checks detect.
                var existingFormatting = this.existingSheetFormatting.FirstOrDefault(f => f.Value.SheetId == e.Sheet.Id);
                if (existingFormatting.Key != null && existingFormatting.Value != null)
                {
                    var workbookClient = this.applicationClient.GetContainerClient(existingFormatting.Key);
                    var sheetClient = workbookClient.GetWorksheetClient(existingFormatting.Value.SheetId);
                    // Both steps skip the model so the refresh doesn't toggle
                    // ShowContentIntersections or raise document-changed events.
                    this.Apply(workbookClient, isHighlightingActive: false, updateDocumentModel: false, sheetClient);
                    this.Apply(workbookClient, isHighlightingActive: true, updateDocumentModel: false, sheetClient);
                }
            }
        }

        /// <summary>
        /// Fill colours are read from settings on each call, so a new service picks up their
        /// current values.
        /// </summary>
        private ReportHighlightService CreateService(IWorkbookClient workbookClient, Document document)
        {
            return new ReportHighlightService(
                this.applicationClient,
                workbookClient.LocationManager,
                new UpdateLocationsService(workbookClient.LocationManager, this.applicationSession.DocumentManager, document),
                workbookClient.FullName,
                this.applicationSettings.ElementCellsFillColor,
                this.applicationSettings.LabelCellsFillColor);
        }

        /// <summary>
        /// Snapshot of one applied highlight: the sheet id plus the cell formats grouped by range
        /// format, kept so they can be passed back for clearing.
        /// </summary>
        private class HighlightStatus
        {
            private readonly Dictionary<RangeFormat, List<FormatLocation>> formats;

            public HighlightStatus(Guid sheetId, ILookup<RangeFormat, FormatLocation> formatting)
            {
                this.SheetId = sheetId;
                // The lookup is copied into lists here, so later reads of Formatting return these
                // stored groups.
                this.formats = formatting.ToDictionary(x => x.Key, x => x.ToList());
            }

            public Guid SheetId { get; }

            /// <summary>
            /// Rebuilds a new lookup on each access by flattening the stored groups back to
            /// key/location pairs.
            /// </summary>
            public ILookup<RangeFormat, FormatLocation> Formatting =>
                this.formats.SelectMany(f => f.Value.Select(x => new { f.Key, x })).ToLookup(x => x.Key, x => x.x);
        }
    }
}
