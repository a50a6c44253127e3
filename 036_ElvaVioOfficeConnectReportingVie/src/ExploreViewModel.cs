/*
 * Runs the expand, collapse and modify-expansion commands against the current selection on the
 * active report sheet. Each command first takes a fresh snapshot of the active context through
 * GetExpandCollapseData: workbook, data session, document, the sheet's ReportSheetDefinition and
 * the selected locations. The private CanExpand and CanCollapse checks handle the cheap local
 * cases and pass the rest to ReportHierarchyService. The operation then runs with screen updates
 * suspended and a wait cursor shown, and afterwards the location manager is told that
 * cell-reference locations on that sheet changed. Every expand variant ends in the private
 * Expand(HierarchyType?, bool), which builds HierarchyOptions from the location's stored options
 * or from the application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using Wpf = ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ExploreViewModel : IExploreViewModel
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ApplicationSession applicationSession;
        private readonly IApplicationViewModel applicationViewModel;
        private readonly IApplicationSettings applicationSettings;
        private readonly IRefreshRunner refreshRunner;
        private readonly IReportHighlightViewModel reportHighlightViewModel;

        public ExploreViewModel(ISpreadsheetApplicationClient applicationClient, ApplicationSession applicationSession, IApplicationViewModel applicationViewModel, IRefreshRunner refreshRunner, IReportHighlightViewModel reportHighlightViewModel)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException(nameof(applicationViewModel));
            this.refreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));
            this.reportHighlightViewModel = reportHighlightViewModel ?? throw new ArgumentNullException(nameof(reportHighlightViewModel));

            // The settings object is taken once, at construction. The expand paths read the
            // prompt, direction and exclusion flags from it.
            applicationSettings = this.applicationClient.ApplicationSettings;
        }

        public bool CanCollapse()
        {
            // Each call builds a new snapshot and keeps only IsValid, so any rule error message is
            // dropped here.
            return CanCollapse(GetExpandCollapseData()).IsValid;
        }

        public bool CanExpand()
        {
            return CanExpand(GetExpandCollapseData()).IsValid;
        }

        public bool CanModifyExpansion()
        {
            return CanModifyExpansion(GetExpandCollapseData());
        }

        public void Collapse()
        {
            var data = GetExpandCollapseData();

            // A protected sheet ends the command silently, with no message, unlike the checks
            // below.
            if (data.WorksheetClient.IsProtected)
            {
                return;
            }

            if (!data.WorksheetClient.IsReportingSheet)
            {
                data.WorkbookClient.DialogClient.ShowMessage(Strings.CollapseNotExpandedMessage);
                return;
            }

            var reportHierarchyService = applicationViewModel.ReportHierarchyService;

            // The rule check runs only after the protection and reporting-sheet checks, so its
            // message is shown only for reporting sheets.
            var ruleResult = CanCollapse(data);

            if (!ruleResult.IsValid)
            {
                data.WorkbookClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
                return;
            }

            // The using block disposes the wait cursor even if the collapse throws.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                using (new Wpf.WpfOverrideCursor(Dispatcher.CurrentDispatcher))
                {
                    reportHierarchyService.Collapse(data.Session, refreshRunner, data.WorkbookClient, data.Document, data.WorksheetClient, data.SheetDefinition, data.Locations);
                }
            });

            // Runs after the suspended block, so location listeners for this workbook and sheet
            // see the result of the collapse.
            data.WorkbookClient.LocationManager.OnLocationsChanged(LocationInfo.CellReferenceLocationInfoIdentity, data.WorkbookClient.FullName, data.WorksheetClient.SheetName);
        }

        public void Expand()
        {
            // ChildrenOffset is turned into AllGenerations with depth 1 by the switch in the
            // private Expand.
            Expand(HierarchyType.ChildrenOffset, applicationSettings.AlwaysPromptForExpandOptions);
        }

        public void Expand(HierarchyType hierarchyType)
        {
            Expand(hierarchyType, applicationSettings.AlwaysPromptForExpandOptions);
        }

        public void ExpandToLevel()
        {
            Expand(HierarchyType.AllGenerations, applicationSettings.AlwaysPromptForExpandOptions);
        }

        public void ModifyExpansion()
        {
            // A null type makes GetLocationExpandInfo reuse the hierarchy type stored at the
            // location, and the options prompt is always shown.
            Expand(null, true);
        }

        public bool IsRoot()
        {
            var selectedLocations = applicationClient.LocationProvider.GetSelectedLocations();

            // Multiple selections are never a root, and neither is an empty selection.
            if (selectedLocations.HasMoreThanOneItem() || !selectedLocations.Any())
            {
                return false;
            }

            var workbookClient = applicationClient.GetActiveWorkbookClient();

            // With no active workbook the null-conditional yields a null location, so the method
            // returns false.
            var location = workbookClient?.LocationManager.GetLocation(selectedLocations.Single());

            if (location == null)
            {
                return false;
            }

            var cellAddress = location.GetCellAddress();

            // Because && binds tighter than ||, only an address with both row and column nonzero
            // is rejected. Row 0, column 5 passes on, while row 3, column 5 returns false.
            if (cellAddress.IsEmpty || cellAddress.Row != 0 && cellAddress.Column != 0)
            {
                return false;
            }

            var documentManager = applicationSession.DocumentManager;

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());

            if (document == null)
            {
                return false;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();

            if (worksheetClient == null)
            {
                return false;
            }

            var sheet = document.GetSheet(worksheetClient.GetSheetId());

            var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            // A missing sheet or definition yields false rather than an exception.
            return sheetDefinition?.IsRoot(location) ?? false;
        }

        private RuleResult CanCollapse(ExpandCollapseData data)
        {
            // Unlike CanExpand, this early result carries no error message.
            if (data.Document == null || data.SheetDefinition == null)
            {
                return new RuleResult
                {
                    IsValid = false
                };
            }

            var reportHierarchyService = applicationViewModel.ReportHierarchyService;
            return reportHierarchyService.CanCollapse(data.Session, refreshRunner, data.WorkbookClient, data.SheetDefinition, data.Locations);
        }

        private RuleResult CanExpand(ExpandCollapseData data)
        {
            // The comparison with true treats a null worksheet client the same as a non-reporting
            // sheet.
            if (data.Document == null || data.SheetDefinition == null || data.WorksheetClient?.IsReportingSheet != true)
            {
                return new RuleResult
                {
                    IsValid = false,
                    ErrorMessage = Strings.ExpandNoElementsMessage
                };
            }

            var reportHierarchyService = applicationViewModel.ReportHierarchyService;
            return reportHierarchyService.CanExpand(data.Session, refreshRunner, data.WorkbookClient, data.SheetDefinition, data.Locations);
        }

        private static bool CanModifyExpansion(ExpandCollapseData data)
        {
            // Modify works on exactly one location; a selection of more than one is rejected, and
            // so is an empty one.
            if (data.SheetDefinition == null || data.Locations.HasMoreThanOneItem() || !data.Locations.Any())
            {
                return false;
            }

            var location = data.WorkbookClient.LocationManager.GetLocation(data.Locations.Single());

            // Only a location that already has stored hierarchy options, from an earlier
            // expansion, can have its expansion modified.
            return data.SheetDefinition.GetHierarchyOptions(location) != null;
        }

        private void Expand(HierarchyType? hierarchyType, bool alwaysPrompt)
        {
            var data = GetExpandCollapseData();

            if (data.WorksheetClient.IsProtected)
            {
                return;
            }

            // A null type means "modify", so the stored options must exist before the general
            // expand rules are checked.
            if (hierarchyType == null && !CanModifyExpansion(data))
            {
                data.WorkbookClient.DialogClient.ShowMessage(Strings.ModifyExpansionNoExpansionMessage);
                return;
            }

            var ruleResult = CanExpand(data);

            if (!ruleResult.IsValid)
            {
                data.WorkbookClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
                return;
            }

            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                using (new Wpf.WpfOverrideCursor(Dispatcher.CurrentDispatcher))
                {
                    // The location is resolved inside the suspended block, and its stored options
                    // drive both the type and the flags.
                    var location = data.WorkbookClient.LocationManager.GetLocation(data.Locations.Single());

                    var expandInfo = GetLocationExpandInfo(data.SheetDefinition, location, hierarchyType);

                    HierarchyOptions options;

                    // The resolved type picks the HierarchyOptions shape. For example,
                    // ChildrenOffset with ExpandAfter true becomes AllGenerations at depth 1,
                    // expanding one generation after the location.
                    switch (expandInfo.HierarchyType)
                    {
                        case HierarchyType.ChildrenOffset:
                            options = new HierarchyOptions(HierarchyType.AllGenerations, 1, expandInfo.ExpandAfter, expandInfo.ExcludeOptions, expandInfo.IsDynamic);
                            break;

                        case HierarchyType.AllGenerations:
                            // ExpandLevel 0 means no stored depth, because the settings path
                            // always passes 0, so the constructor without a depth is used. A
                            // stored depth of 3 is passed through as 3.
                            options = expandInfo.ExpandLevel == 0
                                ? new HierarchyOptions(expandInfo.HierarchyType.Value, expandInfo.ExpandAfter, expandInfo.ExcludeOptions, expandInfo.IsDynamic)
                                : new HierarchyOptions(expandInfo.HierarchyType.Value, expandInfo.ExpandLevel, expandInfo.ExpandAfter, expandInfo.ExcludeOptions, expandInfo.IsDynamic);
                            break;

                        case HierarchyType.SiblingsOfAncestors:
                        case HierarchyType.SelfAndSiblingsOfAncestors:
                        case HierarchyType.ExpandAll:
                        case HierarchyType.ExpandToLeafLevel:
                            options = new HierarchyOptions(expandInfo.HierarchyType.Value, expandInfo.ExpandAfter, expandInfo.ExcludeOptions, expandInfo.IsDynamic);
                            break;

                        // Any other type, including a null one left unresolved, returns from the
                        // lambda without expanding. The location-changed notification below still
                        // runs.
                        default:
                            return;
                    }

                    // Report highlight formatting is suspended while the hierarchy service inserts
                    // the expanded rows or columns.
                    reportHighlightViewModel.ExecuteWithoutFormatting(data.WorkbookClient, data.WorksheetClient, () =>
                    {
                        // The flag is true only for a resolved AllGenerations type. ChildrenOffset
                        // yields false even though its options also use AllGenerations.
                        applicationViewModel.ReportHierarchyService.Expand(
                            data.Session, applicationViewModel.SupportedFeatures, refreshRunner, data.WorkbookClient, data.Document, data.WorksheetClient, data.SheetDefinition, data.Locations, options, expandInfo.HierarchyType == HierarchyType.AllGenerations, expandInfo.IsDescendant, alwaysPrompt);
                    });
                }
            });

            data.WorkbookClient.LocationManager.OnLocationsChanged(LocationInfo.CellReferenceLocationInfoIdentity, data.WorkbookClient.FullName, data.WorksheetClient.SheetName);
        }

        /// <summary>
        /// Holds the settings resolved for one expand. An ExpandLevel of 0 means no explicit depth.
        /// </summary>
        private class ExpandInfo
        {
            public HierarchyType? HierarchyType { get; }

            public HierarchyExcludeOptions ExcludeOptions { get; }

            public bool ExpandAfter { get; }

            public bool IsDynamic { get; }

            public int ExpandLevel { get; }

            public bool IsDescendant { get; }

            public ExpandInfo(HierarchyType? hierarchyType, HierarchyExcludeOptions excludeOptions, bool expandAfter, bool isDynamic, int expandLevel, bool isDescendant)
            {
                HierarchyType = hierarchyType;
                ExcludeOptions = excludeOptions;
                ExpandAfter = expandAfter;
                IsDynamic = isDynamic;
                ExpandLevel = expandLevel;
                IsDescendant = isDescendant;
            }
        }

        /// <summary>
        /// Settings come from one of two sources: options already stored for the location, or the
        /// application settings when none are stored. Root options for the location, when present,
        /// mark the expand as a descendant one.
        /// </summary>
        private ExpandInfo GetLocationExpandInfo(ReportSheetDefinition sheetDefinition, Location location, HierarchyType? hierarchyType)
        {
            var rootHierarchyOptions = sheetDefinition.GetRootHierarchyOptions(location);
            var hierarchyOptions = sheetDefinition.GetHierarchyOptions(location);

            if (hierarchyOptions != null)
            {
                var informedHierarchyType = hierarchyType ?? hierarchyOptions.Type;

                var excludeIntermediateGenerations = false;

                if (hierarchyType == null)
                {
                    // For a modify, stored AllGenerations at depth 1 is reported as
                    // ChildrenOffset, so the switch rebuilds the same depth-1 options and the type
                    // round-trips.
                    if (hierarchyOptions.Type == HierarchyType.AllGenerations && hierarchyOptions.Depth == 1)
                    {
                        informedHierarchyType = HierarchyType.ChildrenOffset;
                    }

                    excludeIntermediateGenerations = hierarchyOptions.ExcludeIntermediateGenerations;
                }
                else
                {
                    // For an explicit AllGenerations or ChildrenOffset request, the stored flag is
                    // kept only if the location was stored as AllGenerations; otherwise
                    // intermediate generations are excluded. Other requested types leave the flag
                    // false.
                    if (hierarchyType == HierarchyType.AllGenerations ||
                        hierarchyType == HierarchyType.ChildrenOffset)
                    {
                        if (hierarchyOptions.Type == HierarchyType.AllGenerations)
                        {
                            excludeIntermediateGenerations = hierarchyOptions.ExcludeIntermediateGenerations;
                        }
                        else
                        {
                            excludeIntermediateGenerations = true;
                        }
                    }
                }

                // Uncategorized, elimination, root-injection, direction and dynamic flags all come
                // from the stored options, and the stored depth feeds ExpandLevel.
                return new ExpandInfo(informedHierarchyType, HierarchyExcludeOptionsFactory.Create(hierarchyOptions.ExcludeUncategorized, hierarchyOptions.ExcludeElimination, excludeIntermediateGenerations, hierarchyOptions.IncludeRootInjectedOnDescendants), hierarchyOptions.ExpandAfter, hierarchyOptions.IsDynamic, hierarchyOptions.Depth, rootHierarchyOptions != null);
            }

            var isDynamic = false;
            bool expandAfter;

            // Rows expand below when ExpandRowsBelow is set and may be dynamic through
            // ExcludeNoDataDescendants. Columns are never dynamic here and expand after the
            // location unless ExpandColumnsLeft is set.
            if (location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                expandAfter = applicationSettings.ExpandRowsBelow;
                isDynamic = applicationSettings.ExcludeNoDataDescendants;
            }
            else
            {
                expandAfter = !applicationSettings.ExpandColumnsLeft;
            }

            // With no stored options, a null type leaves this false. The switch then has no case
            // for it, so nothing expands.
            var excludeIntermediate = hierarchyType == HierarchyType.AllGenerations || hierarchyType == HierarchyType.ChildrenOffset;

            // Root options, when present, override the dynamic flag and the root-injection flag,
            // and root injection defaults to true without them. The depth is always 0 here.
            return new ExpandInfo(hierarchyType, HierarchyExcludeOptionsFactory.Create(applicationSettings.ExcludeUncategorizedOnExpand, applicationSettings.ExcludeEliminationOnExpand, excludeIntermediate, rootHierarchyOptions?.IncludeRootInjectedOnDescendants ?? true), expandAfter, rootHierarchyOptions?.IsDynamic ?? isDynamic, 0, rootHierarchyOptions != null);
        }

        /// <summary>
        /// A per-command snapshot of the active context, so that the checks and the operation see
        /// the same workbook, sheet and selection.
        /// </summary>
        private class ExpandCollapseData
        {
            public DataSession Session { get; set; }
            public IWorkbookClient WorkbookClient { get; set; }
            public IWorksheetClient WorksheetClient { get; set; }
            public Document Document { get; set; }
            public ReportSheetDefinition SheetDefinition { get; set; }
            public IEnumerable<ILocationInfo> Locations { get; set; }
        }

        private ExpandCollapseData GetExpandCollapseData()
        {
            var workbookClient = applicationClient.GetActiveWorkbookClient();

            var session = applicationSession.GetDataSession(workbookClient.Identity);

            var documentManager = applicationSession.DocumentManager;

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());

            var worksheetClient = workbookClient.GetActiveWorksheetClient();

            var sheetId = worksheetClient.GetSheetId();

            // A Guid.Empty sheet id means the sheet has no document sheet, so the definition stays
            // null and the rule checks fail.
            var sheetDefinition = sheetId == Guid.Empty
                ? null
                : document.GetSheet(sheetId).GetDefinition<ReportSheetDefinition>();

            var locations = applicationClient.LocationProvider.GetSelectedLocations();

            return new ExpandCollapseData
            {
                Session = session,
                WorkbookClient = workbookClient,
                WorksheetClient = worksheetClient,
                Document = document,
                SheetDefinition = sheetDefinition,
                Locations = locations
            };
        }
    }
}
