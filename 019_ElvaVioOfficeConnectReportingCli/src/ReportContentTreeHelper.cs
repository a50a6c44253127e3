/*
 * Builds the tree of root sections shown for a selected spreadsheet cell, row or column: a net
 * result, the cell, row and column definitions, and the sheet, book and user-default criteria.
 * SetContext must run first; it reloads the report elements from the server, resolves what applies
 * at the location, and stores it in fields. Each read of Items then builds a fresh tree from those
 * fields and leaves out any section that ends up with no children. Expansion of each section lives
 * in a dictionary that root items update through PropertyChanged, so it carries over between
 * rebuilds. A running counter gives each attached node an Index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using DataAdapter = ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class ReportContentTreeHelper
    {
        /// <summary>
        /// Report date of the current document, handed to each ElementInfoHelper when element names
        /// and descriptions are resolved.
        /// </summary>
        private DateTime reportDate;
        /// <summary>
        /// Kind of the selected location; SelectionMatchesContentSection compares it to decide
        /// which section is editable, viewable and forced open.
        /// </summary>
        private LocationInfoIdentity locationIdentity;
        /// <summary>
        /// Everything resolved for a selected cell; it is set only for cell locations and is the
        /// source of the Net section.
        /// </summary>
        private CombinedProperties combinedProperties;
        /// <summary>
        /// Cell, row and column definitions; a row or column selection fills only its own field and
        /// leaves the other two null.
        /// </summary>
        private CoordinateProperties cellProperties;
        private CoordinateProperties rowProperties;
        private CoordinateProperties columnProperties;
        /// <summary>
        /// Criteria from the sheet, book and user defaults; these are filled only for cell
        /// selections.
        /// </summary>
        private ReportCriteria sheetCriteria;
        private ReportCriteria bookCriteria;
        private ReportCriteria userDefaultsCriteria;
        /// <summary>
        /// Book name and sheet id from the last SetContext, used to resolve suppression locations
        /// into row numbers.
        /// </summary>
        private string bookName;
        private Guid sheetId;
        /// <summary>
        /// Running value for TreeItem.Index; Items resets it to zero before each build and
        /// AddChildItem post-increments it.
        /// </summary>
        private int currentItemIndex;

        /// <summary>
        /// The report data session.
        /// </summary>
        private readonly DataSession dataSession;

        /// <summary>
        /// The Location Manager
        /// </summary>
        private readonly ILocationManager locationManager;

        /// <summary>
        /// The report element result.
        /// </summary>
        private DataAdapter.ReportElementResult elementResult;

        /// <summary>
        /// Wraps elementResult for element lookups; it is rebuilt on each SetContext that gets a
        /// non-null result.
        /// </summary>
        private ReportElementResultProvider reportElementResultProvider;

        /// <summary>
        /// The expanding state of each of the content sections (Net, ReportCell, ReportRow, ReportColumn, sheet, book, userdefaults)
        /// </summary>
        private readonly Dictionary<ReportSection, bool> rootItemsExpandedState = new Dictionary<ReportSection, bool>
        {
            { ReportSection.Net, true },
            { ReportSection.ReportCell, true },
            { ReportSection.ReportRow, false },
            { ReportSection.ReportColumn, false },
            { ReportSection.Sheet, false },
            { ReportSection.Book, false },
            { ReportSection.UserDefaults, false }
        };

        /// <summary>
        /// Both dependencies are required and are kept for the life of the helper.
        /// </summary>
        public ReportContentTreeHelper(DataSession dataSession, ILocationManager locationManager)
        {
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            this.dataSession = dataSession;
            this.locationManager = locationManager;
        }

        /// <summary>
        /// Requires non-null arguments and a non-empty book name. locationIdentity is updated
        /// before elements are fetched. If the fetch yields null, the method returns before the
        /// stored properties are reset, and Items then returns an empty tree because it checks
        /// elementResult.
        /// </summary>
        public void SetContext(ReportDocumentDefinition document, string bookName, Sheet sheet, Location location)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Timing
            TimingEventSource.Log.EventStarted(EventType.ReportGuide, sheet.Id.ToString());
            locationIdentity = location.LocationInfo.TargetIdentity;
            TimingEventSource.Log.SubEventStarted(EventType.ReportGuide, EventType.GetElements, sheet.Id.ToString());
            // Look up with 'force' so that there's no chance for an incomplete or out-of-date result to hang around.
            elementResult = dataSession.GetElements(GetElementsOption.ForceAndUpdateFromServer);
            TimingEventSource.Log.SubEventCompleted(EventType.ReportGuide, EventType.GetElements, sheet.Id.ToString());

            if (elementResult == null)
            {
                return;
            }

            // The provider must exist before the ReportContext below is built, since the criteria
            // provider and later ElementInfoHelper instances read elements through it.
            this.reportElementResultProvider = new ReportElementResultProvider(elementResult);

            TimingEventSource.Log.SubEventStarted(EventType.ReportGuide, EventType.GetProperties, sheet.Id.ToString());
            CriteriaProvider criteriaProvider = new CriteriaProvider(
                bookName,
                document,
                this.locationManager,
                this.dataSession,
                new ReportContext(this.dataSession.DataInstance, this.reportElementResultProvider, true));

            this.reportDate = document.ReportDate;

            this.bookName = bookName;
            this.sheetId = sheet.Id;
            // Clears every section field. A location kind that fills only one of them (row or
            // column), or none (any other identity), then keeps no values from a previous context.
            this.ResetProperties();

            // Guarded discard cases compare the identity by equality, and the first match wins. An
            // identity that matches no case leaves every section empty, so Items yields an empty
            // tree.
            switch (location.LocationInfo.TargetIdentity)
            {
                case var _ when location.LocationInfo.TargetIdentity == Locations.Spreadsheet.LocationInfo.CellLocationInfoIdentity:
                    var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                    // Without a report sheet definition there is nothing to resolve; every section
                    // stays null after the reset above.
                    if (sheetDefinition == null)
                    {
                        return;
                    }

                    // Caching is skipped for very large sheets. Otherwise it is turned on only for
                    // the single GetCellProperties call and cleared right after, so nothing cached
                    // outlives this lookup.
                    var sheetIsVeryLarge = sheetDefinition.IsVeryLargeSheet;
                    if (!sheetIsVeryLarge)
                    {
                        criteriaProvider.EnableCaching(sheet.Id);
                    }

                    this.combinedProperties = criteriaProvider.GetCellProperties(sheet, location, true, true);
                    if (!sheetIsVeryLarge)
                    {
                        criteriaProvider.ClearCache(sheet.Id);
                    }

                    // The null-conditional reads leave all six fields null if GetCellProperties
                    // returned null.
                    cellProperties = this.combinedProperties?.CellProperties;
                    rowProperties = this.combinedProperties?.RowProperties;
                    columnProperties = this.combinedProperties?.ColumnProperties;
                    sheetCriteria = this.combinedProperties?.SheetCriteria;
                    bookCriteria = this.combinedProperties?.BookCriteria;
                    userDefaultsCriteria = this.combinedProperties?.UserDefaultCriteria;
                    break;
                case var _ when location.LocationInfo.TargetIdentity == Locations.Spreadsheet.LocationInfo.RowLocationInfoIdentity:
                    // A row or column selection resolves only its own coordinate properties, so
                    // only the Row or Column section can appear for it.
                    rowProperties = criteriaProvider.GetProperties(sheet, location);
                    break;
                case var _ when location.LocationInfo.TargetIdentity == Locations.Spreadsheet.LocationInfo.ColumnLocationInfoIdentity:
                    columnProperties = criteriaProvider.GetProperties(sheet, location);
                    break;
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ReportGuide, EventType.GetProperties, sheet.Id.ToString());
            TimingEventSource.Log.EventCompleted(EventType.ReportGuide, sheet.Id.ToString());
        }

        /// <summary>
        /// Each read builds new item objects and restarts indexes at zero. Sections always come in
        /// the order Net, Cell, Row, Column, Sheet, Book, UserDefaults, with empty ones left out.
        /// </summary>
        public ObservableCollection<TreeItem> Items
        {
            get
            {
                var tree = new ObservableCollection<TreeItem>();
                // Each section builder returns null when it has no children, and such sections are
                // not added.
                void AddTree(ViewModels.ReportContentTreeItem item)
                {
                    if (item != null)
                    {
                        AddChildItem(tree, item);
                    }
                }

                // No element result means elements failed to load or SetContext has not run; the
                // tree is then empty.
                if (elementResult == null)
                {
                    return tree;
                }

                // Indexes are assigned as nodes are attached. A root is attached only after it has
                // been filled, so its children get lower indexes than the root itself.
                this.currentItemIndex = 0;
                AddTree(this.Net);
                AddTree(this.Cell);
                AddTree(this.Row);
                AddTree(this.Column);
                AddTree(this.Sheet);
                AddTree(this.Book);
                AddTree(this.UserDefaults);
                
                return tree;
            }
        }

        /// <summary>
        /// Net appears only for cell selections, when cell properties exist or the combined result
        /// is not limited to a single coordinate. It is built from the merged Properties, with the
        /// CombinedProperties passed along so row and column suppressions can be listed, and
        /// without contra indicators.
        /// </summary>
        private ViewModels.ReportContentTreeItem Net =>
            this.combinedProperties is not null && (this.combinedProperties.CellProperties is not null || !this.combinedProperties.HasSingleCoordinateProperties)
                ? CreateTargetTreeItem(this.combinedProperties.Properties, this.combinedProperties, Strings.ReviewNetNodeName, ReportSection.Net, false)
                : null;

        /// <summary>
        /// Cell, Row and Column pass no CombinedProperties, so CreateTargetTreeItem builds their
        /// roots even without criteria or properties; only the final child count can drop them.
        /// </summary>
        private ViewModels.ReportContentTreeItem Cell => CreateTargetTreeItem(this.cellProperties, null, Strings.ReviewCellNodeName, ReportSection.ReportCell, true);

        private ViewModels.ReportContentTreeItem Row => CreateTargetTreeItem(this.rowProperties, null, Strings.ReviewRowNodeName, ReportSection.ReportRow, true);

        private ViewModels.ReportContentTreeItem Column => CreateTargetTreeItem(this.columnProperties, null, Strings.ReviewColumnNodeName, ReportSection.ReportColumn, true);

        /// <summary>
        /// Sheet and Book list only criteria elements, through CreateGeneralItem, with contra
        /// indicators shown.
        /// </summary>
        private ViewModels.ReportContentTreeItem Sheet => CreateGeneralItem(this.sheetCriteria, ReportSection.Sheet, Strings.ReviewSheetNodeName, true);

        private ViewModels.ReportContentTreeItem Book => CreateGeneralItem(this.bookCriteria, ReportSection.Book, Strings.ReviewBookNodeName, true);

        /// <summary>
        /// Clears only per-section data; locationIdentity, elementResult and the expansion state
        /// are left as they are.
        /// </summary>
        private void ResetProperties()
        {
            this.combinedProperties = null;
            this.cellProperties = null;
            this.rowProperties = null;
            this.columnProperties = null;
            this.sheetCriteria = null;
            this.bookCriteria = null;
            this.userDefaultsCriteria = null;
        }

        /// <summary>
        /// The user-default section's expansion is overwritten on every build: it is open exactly
        /// when a cell is selected, whatever the user set on an earlier tree.
        /// </summary>
        private ViewModels.ReportContentTreeItem UserDefaults
        {
            get
            {
                if (this.userDefaultsCriteria == null)
                {
                    return null;
                }

                // User Defaults aren't a selectable part
                this.rootItemsExpandedState[ReportSection.UserDefaults] = this.SelectionMatchesContentSection(ReportSection.ReportCell);
                return CreateGeneralItem(
                    this.userDefaultsCriteria,
                    ReportSection.UserDefaults,
                    Strings.ReviewUserDefaultNodeName, true);
            }
        }

        /// <summary>
        /// Elements are added without unknown elements and without a group element. The root is
        /// returned only if the elements node was attached, so criteria whose elements all resolve
        /// to nothing yield null.
        /// </summary>
        private ViewModels.ReportContentTreeItem CreateGeneralItem(
            ReportCriteria criteria,
            ReportSection type,
            string name, bool shouldShowContraIndicator)
        {
            if (criteria == null)
            {
                return null;
            }

            // CreateRootItem updates the expansion state even when this root is later discarded.
            var parent = CreateRootItem(name, type);
            this.CreateElementsTree(criteria, type, false, parent, null, shouldShowContraIndicator);

            return parent.Children.Count != 0 ? (ViewModels.ReportContentTreeItem)parent : null;
        }

        /// <summary>
        /// For Net, cellProperties is the CombinedProperties, and an empty coordinate returns null
        /// at once. For Cell, Row and Column it is null, so the root is always built and the child
        /// count decides. Children are the criteria elements (including unknown ones and the group
        /// element), then labels and suppressions.
        /// </summary>
        private ViewModels.ReportContentTreeItem CreateTargetTreeItem(
            CoordinateProperties coordinateProperties,
            CombinedProperties cellProperties,
            string name,
            ReportSection section, bool shouldShowContraIndicator)
        {
            if (coordinateProperties == null || (!coordinateProperties.HasCriteria && !coordinateProperties.HasProperties))
            {
                // Coordinates can still be in hierarchy without having defined properties.
                if (cellProperties != null)
                {
                    return null;
                }
            }

            // A coordinate that sits in a hierarchy marks its root as a hierarchy item even when
            // it has no properties of its own.
            var parent = CreateRootItem(name, section, coordinateProperties?.IsInHierarchy ?? false);
            this.CreateElementsTree(coordinateProperties?.Criteria, section, true, parent, coordinateProperties?.GroupElement, shouldShowContraIndicator);

            // Net uses the overload that reads the merged properties plus the row and column
            // suppressions; the other sections use their own coordinate.
            if (section == ReportSection.Net)
            {
                this.CreateNonCriteriaItems(cellProperties, section, parent);
            }
            else
            {
                this.CreateNonCriteriaItems(coordinateProperties, section, parent);
            }


            // Only a non-empty Net root is marked as a selectable group.
            if (parent.Children.Count == 0)
            {
                return null;
            }
            else if(section == ReportSection.Net)
            {
                parent.IsSelectableGroup = true;
            }

            return parent;
        }


        /// <summary>
        /// Updates the shared expansion state before reading it. Net is always forced open, and
        /// Cell, Row or Column is forced open when it matches the selected location kind. Nothing
        /// here closes a section, so otherwise the stored value stands. Example: with a row
        /// selected, ReportRow becomes true while ReportColumn keeps its stored value.
        /// </summary>
        private ReportContentTreeItem CreateRootItem(string text, ReportSection section, bool isInHierarchy = false)
        {
            switch (section)
            {
                case ReportSection.Net:
                    rootItemsExpandedState[section] = true;
                    break;
                case ReportSection.ReportCell:
                case ReportSection.ReportRow:
                case ReportSection.ReportColumn:
                    if (this.SelectionMatchesContentSection(section))
                    {
                        rootItemsExpandedState[section] = true;
                    }

                    break;
            }

            // The indexer needs an entry for the section; the dictionary is initialised with every
            // section this class builds.
            var rootItem = new ReportContentTreeItem(text) { Section = section, IsExpanded = rootItemsExpandedState[section] };
            if(isInHierarchy)
            {
                rootItem.ItemType = ItemType.Hierarchy;
                rootItem.ItemTypeDescription = Strings.HierarchyItemDescription;
            }
            // Writes the user's expand or collapse back into the dictionary, so the next Items
            // read opens or closes the same section the same way. The lambda captures this helper,
            // so each root item keeps it reachable.
            rootItem.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(TreeItem.IsExpanded))
                {
                    this.rootItemsExpandedState[section] = rootItem.IsExpanded;
                }
            };

            return rootItem;
        }

        /// <summary>
        /// Wraps the criteria elements in an intermediate elements node. The node is attached to
        /// the root only when at least one element was added, so an empty criteria set adds
        /// nothing.
        /// </summary>
        private void CreateElementsTree(
            ReportCriteria criteria,
            ReportSection section,
            bool includeUnknownElements,
            ReportContentTreeItem parent,
            ReportElementIdentity groupElement,
            bool shouldShowContraIndicator)
        {
            if (criteria == null)
            {
                return;
            }

            var elementsParent = new ReportContentTreeItem(Strings.ReviewElementsNodeName, section, parent) { Section = section };
            CreateReportCriteriaTreeItems(criteria, section, includeUnknownElements, elementsParent, groupElement, shouldShowContraIndicator);
            
            if (elementsParent.Children.Count > 0)
            {
                this.AddChildItem(parent, elementsParent);
            }
        }

        /// <summary>
        /// Net content: the label of the merged properties (never viewable), the rounding flag
        /// (always listed), the row and column zero and no-data flags, and label suppressions.
        /// These are merged and sorted by display name with the current culture before being
        /// attached.
        /// </summary>
        private void CreateNonCriteriaItems(CombinedProperties cellProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (cellProperties?.Properties == null)
            {
                return;
            }

            foreach (var item in this.BuildLabelItems(cellProperties.Properties, section, false, parent)
                .Concat(BuildSuppressionItems(cellProperties, section, parent))
                .Concat(this.BuildLabelSuppressionItems(cellProperties.Properties, section, false, parent))
                .OrderBy(x => x.Name, StringComparer.CurrentCulture))
            {
                this.AddChildItem(parent, item);
            }
        }

        /// <summary>
        /// viewable is true only when this section matches the selected location kind, so labels
        /// and label suppressions can be viewed only from the section being edited.
        /// </summary>
        private void CreateNonCriteriaItems(CoordinateProperties coordinateProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (coordinateProperties == null)
            {
                return;
            }

            var viewable = this.SelectionMatchesContentSection(section);

            foreach (var item in this.BuildLabelItems(coordinateProperties, section, viewable, parent)
                .Concat(this.BuildSuppressionItems(coordinateProperties, section, parent))
                .Concat(this.BuildLabelSuppressionItems(coordinateProperties, section, viewable, parent))
                .OrderBy(x => x.Name, StringComparer.CurrentCulture))
            {
                this.AddChildItem(parent, item);
            }
        }

        /// <summary>
        /// Deletion and the relative or absolute time flags apply only in the section that matches
        /// the selection, and injected elements can never be deleted. Every element can be found.
        /// Group members become group items with a description; the rest are plain elements.
        /// </summary>
        private void CreateReportCriteriaTreeItems(ReportCriteria criteria, ReportSection section, bool includeUnknownElements, ReportContentTreeItem parent, ReportElementIdentity groupElement ,bool shouldShowContraIndicator)
        {
            // A new helper is made on each call, using the current element provider and report
            // date.
            var helper = new ElementInfoHelper(dataSession, reportElementResultProvider, this.reportDate);
            var selectionMatchesContentSection = this.SelectionMatchesContentSection(section);

            foreach (var elementInfo in helper.GetReportElementsInfo(criteria, includeUnknownElements, groupElement, false, shouldShowContraIndicator))
            {
                var item = new ReportContentTreeItem(elementInfo.Name, elementInfo.Id, parent)
                {
                    CanDelete = selectionMatchesContentSection && !elementInfo.IsInjected,
                    CanFind = true,
                    IsInjected = elementInfo.IsInjected,
                    ContentType = ContentType.Element,
                    Section = section,
                    IsRelativeTime = selectionMatchesContentSection && elementInfo.IsRelativeTime,
                    IsAbsoluteTime = selectionMatchesContentSection && elementInfo.IsAbsoluteTime,
                    Description = elementInfo.Description,
                    ItemType = elementInfo.IsGroupMember ? ItemType.Group : ItemType.Element,
                    ItemTypeDescription = elementInfo.IsGroupMember ? Strings.GroupItemDescription : String.Empty
                };
                this.AddChildItem(parent, item);
            }
        }

        /// <summary>
        /// Yields at most one item. Its text pairs the label-definition caption with the label's
        /// display text, which is resolved through the data session.
        /// </summary>
        private IEnumerable<ReportContentTreeItem> BuildLabelItems(CoordinateProperties coordinateProperties, ReportSection section, bool canView, ReportContentTreeItem parent)
        {
            if (coordinateProperties?.Label == null)
            {
                yield break;
            }

            yield return new ReportContentTreeItem(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ReviewDisplayFormat,
                        Strings.ReviewLabelDefinition,
                        coordinateProperties.Label.GetDisplayText(this.dataSession)),
                    coordinateProperties.Label, parent)
            {
                ContentType = ContentType.Label,
                Section = section,
                CanDelete = SelectionMatchesContentSection(section),
                CanView = canView
            };
        }

        /// <summary>
        /// Yields one item per defined flag, in the order rounding, zero, no data, so at least one
        /// when HasSuppressions holds. Each flag is non-null where it is used, so its text is Yes
        /// or No. Deletion and viewing both require the section to match the selection.
        /// </summary>
        private IEnumerable<ReportContentTreeItem> BuildSuppressionItems(CoordinateProperties coordinateProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (coordinateProperties == null || !HasSuppressions(coordinateProperties.Suppressions))
            {
                yield break;
            }

            var suppressions = coordinateProperties.Suppressions ?? new PartSuppressions();
            var selectionMatchesContentSection = this.SelectionMatchesContentSection(section);

            if (suppressions.SuppressRounding != null)
            {
                yield return new ReportContentTreeItem(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ReviewDisplayFormat,
                        Strings.ReviewSuppressRounding,
                        GetSuppressionDisplayText(suppressions.SuppressRounding)),
                    suppressions, parent)
                {
                    ContentType = ContentType.SuppressRounding,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }

            if (suppressions.SuppressZero != null)
            {
                // Every section other than ReportRow gets the column wording, ReportCell included.
                string suppressDisplayString = section == ReportSection.ReportRow
                    ? Strings.HideRowWithAllZeros
                    : Strings.HideColumnWithAllZeros;

                yield return new ReportContentTreeItem(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ReviewDisplayFormat,
                        suppressDisplayString,
                        GetSuppressionDisplayText(suppressions.SuppressZero)),
                    suppressions, parent)
                {
                    ContentType = ContentType.SuppressZero,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }

            if (suppressions.SuppressNull != null)
            {
                string suppressDisplayString = section == ReportSection.ReportRow
                    ? Strings.HideRowWithNoData
                    : Strings.HideColumnWithNoData;

                yield return new ReportContentTreeItem(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ReviewDisplayFormat,
                        suppressDisplayString,
                        GetSuppressionDisplayText(suppressions.SuppressNull)),
                    suppressions, parent)
                {
                    ContentType = ContentType.SuppressNull,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }
        }

        /// <summary>
        /// Always yields the rounding item first, then zero and no-data items from the row and then
        /// the column properties. Each item carries the merged suppressions object, and none sets
        /// CanDelete or CanView.
        /// </summary>
        private static IEnumerable<ReportContentTreeItem> BuildSuppressionItems(CombinedProperties cellProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (cellProperties?.Properties == null)
            {
                yield break;
            }

            // Missing merged suppressions become an empty set, so the rounding item is still
            // listed and reads as Undefined.
            var suppressions = cellProperties.Properties.Suppressions ?? new PartSuppressions();

            yield return new ReportContentTreeItem(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Strings.ReviewDisplayFormat,
                    Strings.ReviewSuppressRounding,
                    GetSuppressionDisplayText(suppressions.SuppressRounding)),
                suppressions, parent)
            {
                ContentType = ContentType.SuppressRounding,
                Section = section
            };

            if (cellProperties.RowProperties?.Suppressions != null)
            {
                if (cellProperties.RowProperties.Suppressions.SuppressZero != null)
                {
                    yield return new ReportContentTreeItem(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.ReviewDisplayFormat,
                            Strings.HideRowWithAllZeros,
                            GetSuppressionDisplayText(cellProperties.RowProperties.Suppressions.SuppressZero)),
                        suppressions, parent)
                    {
                        ContentType = ContentType.SuppressZero,
                        Section = section
                    };
                }

                if (cellProperties.RowProperties.Suppressions.SuppressNull != null)
                {
                    yield return new ReportContentTreeItem(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.ReviewDisplayFormat,
                            Strings.HideRowWithNoData,
                            GetSuppressionDisplayText(cellProperties.RowProperties.Suppressions.SuppressNull)),
                        suppressions, parent)
                    {
                        ContentType = ContentType.SuppressNull,
                        Section = section
                    };
                }
            }

            if (cellProperties.ColumnProperties?.Suppressions != null)
            {
                if (cellProperties.ColumnProperties.Suppressions.SuppressZero != null)
                {
                    yield return new ReportContentTreeItem(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.ReviewDisplayFormat,
                            Strings.HideColumnWithAllZeros,
                            GetSuppressionDisplayText(cellProperties.ColumnProperties.Suppressions.SuppressZero)),
                        suppressions, parent)
                    {
                        ContentType = ContentType.SuppressZero,
                        Section = section
                    };
                }

                if (cellProperties.ColumnProperties.Suppressions.SuppressNull != null)
                {
                    yield return new ReportContentTreeItem(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.ReviewDisplayFormat,
                            Strings.HideColumnWithNoData,
                            GetSuppressionDisplayText(cellProperties.ColumnProperties.Suppressions.SuppressNull)),
                        suppressions, parent)
                    {
                        ContentType = ContentType.SuppressNull,
                        Section = section
                    };
                }
            }
        }

        /// <summary>
        /// Comparing with false also covers a null chain: a null coordinate or suppression set
        /// gives null, which is not false, so nothing is yielded. The item text is the compressed
        /// row list from GetSuppressionLocationsDescription.
        /// </summary>
        private IEnumerable<ReportContentTreeItem> BuildLabelSuppressionItems(CoordinateProperties coordinateProperties, ReportSection section, bool canView, ReportContentTreeItem parent)
        {
            if (coordinateProperties?.Suppressions?.SuppressionLocations.IsNullOrEmpty() == false)
            {
                yield return new ReportContentTreeItem(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Strings.ReviewDisplayFormat,
                            Strings.ReviewLabelSuppression,
                            this.GetSuppressionLocationsDescription(coordinateProperties?.Suppressions)),
                        coordinateProperties?.Suppressions,
                        parent)
                {
                    ContentType = ContentType.SuppressedLabel,
                    CanDelete = this.SelectionMatchesContentSection(section),
                    CanView = canView,
                    Section = section
                };
            }
        }

        /// <summary>
        /// Convenience overload that appends to the parent's Children.
        /// </summary>
        private void AddChildItem(TreeItem parent, TreeItem child)
        {
            AddChildItem(parent.Children, child);
        }

        /// <summary>
        /// Links the new child to the last item already in the collection in both directions. The
        /// first child gets no previous sibling. The child then takes the next Index from the
        /// shared counter.
        /// </summary>
        private void AddChildItem(ObservableCollection<TreeItem> items, TreeItem child)
        {
            if (items.Count > 0)
            {
                var sibling = items[items.Count - 1];
                child.PreviousSibling = sibling;
                sibling.NextSibling = child;
            }

            child.Index = this.currentItemIndex++;
            items.Add(child);
        }

        /// <summary>
        /// Maps the selected location kind to the one section it edits: cell to ReportCell, row to
        /// ReportRow, column to ReportColumn, sheet to Sheet. Any other kind, or a helper with no
        /// context yet, matches nothing, and Net, Book and UserDefaults never match.
        /// </summary>
        private bool SelectionMatchesContentSection(ReportSection section)
        {
            switch (this.locationIdentity)
            {
                case var _ when this.locationIdentity == Locations.Spreadsheet.LocationInfo.CellLocationInfoIdentity:
                    return section == ReportSection.ReportCell;
                case var _ when this.locationIdentity == Locations.Spreadsheet.LocationInfo.RowLocationInfoIdentity:
                    return section == ReportSection.ReportRow;
                case var _ when this.locationIdentity == Locations.Spreadsheet.LocationInfo.ColumnLocationInfoIdentity:
                    return section == ReportSection.ReportColumn;
                case var _ when this.locationIdentity == Locations.Spreadsheet.LocationInfo.SheetLocationInfoIdentity:
                    return section == ReportSection.Sheet;
            }

            return false;
        }

        /// <summary>
        /// Tri-state text: true gives Yes, false gives No, null gives Undefined.
        /// </summary>
        private static string GetSuppressionDisplayText(bool? value)
        {
            if (value != null)
            {
                return value.Value ? Strings.AttributeValueTypeYes: Strings.AttributeValueTypeNo; 
            }

            return Strings.AttributeValueTypeUndefined;
        }

        /// <summary>
        /// True when any of the three flags is defined, whatever its value; a null set has none.
        /// </summary>
        private static bool HasSuppressions(PartSuppressions suppressions)
        {
            if (suppressions != null)
            {
                return suppressions.SuppressZero != null || suppressions.SuppressNull != null || suppressions.SuppressRounding != null;
            }

            return false;
        }

        /// <summary>
        /// Resolves each suppression location in the current book and sheet and keeps the row of
        /// each cell address that is above zero, in the order returned. Consecutive ascending rows
        /// are then compressed into ranges. Example: rows 3,4,5,8 give 3, colon separator, 5, comma
        /// separator, 8, which reads "3:5,8" if the separators are a colon and a comma. No
        /// locations give an empty string.
        /// </summary>
        private string GetSuppressionLocationsDescription(PartSuppressions suppressions)
        {
            StringBuilder retval = new StringBuilder();
            bool lastCharConsidered = false;
            int[] rowAddresses = this.locationManager
                .GetLocations(suppressions
                    .SuppressionLocations
                    .Select(l => LocationHelper.GetLocationInfo(this.bookName, this.sheetId, l.LocationInfo)))
                .Select(l => LocationHelper.GetCellAddress(l).Row)
                .Where(a => a > 0)
                .ToArray();

            for (int i = 0; i < rowAddresses.Length; i++)
            {
                int rowAddress = rowAddresses[i];
                // The first row of a run writes itself and the colon separator, and inner rows of
                // the run write nothing. A row whose successor is not row+1 writes itself and the
                // comma separator, and the last row always writes itself. Descending or repeated
                // rows are never joined: 5,4 gives 5, comma, 4.
                if (i + 1 < rowAddresses.Length)
                {
                    if (rowAddresses[i + 1] == rowAddress + 1)
                    {
                        // 2 adjacent rows
                        if (!lastCharConsidered)
                        {
                            retval.Append(rowAddress);
                            retval.Append(Strings.ColonSeparator);
                            lastCharConsidered = true;
                        }
                    }
                    else
                    {
                        retval.Append(rowAddress);
                        retval.Append(Strings.CommaSeparator);
                        lastCharConsidered = false;
                    }
                }
                else
                {
                    // last row address
                    retval.Append(rowAddress);
                }
            }

            return retval.ToString();
        }
    }
}
