/*
 * Gathers what is defined for one selected location on a report sheet and turns it into display
 * sections. The items in those sections cover criteria elements, labels, suppressions and whether
 * a value can be set. SetContext must run first: it clears the results of any earlier selection,
 * fetches the data instance and an element access, and reads the properties of a cell, row or
 * column into fields. CreateSections then works only from those fields. A cell selection fills the
 * cell, row, column, sheet, book and user-default data from one combined lookup, while a row or
 * column fills only its own data. Whether an item can be deleted, viewed or have its time switched
 * depends on whether its section matches the kind of location that was selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;
using LocationInfo = ElvaVio.OfficeConnect.Locations.Spreadsheet.LocationInfo;
using Strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Builds the report content sections (net, cell, row, column, sheet, book, user defaults and set
    /// values) of one selected location. <see cref="SetContext"/> reads the properties of the
    /// location; <see cref="CreateSections"/> turns them into sections.
    /// </summary>
    public class ReportContentSectionsHelper
    {
        /// <summary>
        /// These services are fixed at construction. The data access client supplies data instances
        /// and element access, the location manager resolves suppression locations, and the
        /// criteria access factory builds a criteria provider for each SetContext call.
        /// </summary>
        private readonly IDataAccessClient dataAccessClient;
        private readonly ILocationManagerAsync locationManager;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        /// <summary>
        /// Stays null when the three-argument constructor is used, and then no set values section
        /// is ever built.
        /// </summary>
        private readonly ISetValuesInfoProvider setValuesInfoProvider;

        /// <summary>
        /// The kind of location chosen in SetContext. It decides which section counts as the
        /// selected one for the delete, view and time-switch flags.
        /// </summary>
        private LocationInfoIdentity locationIdentity;
        /// <summary>
        /// Holds the combined lookup result for a cell selection and is null for every other kind
        /// of location, which also keeps the net section out.
        /// </summary>
        private CombinedProperties combinedProperties;
        /// <summary>
        /// These per-source results are what CreateSections turns into the target and general
        /// sections. Each one stays null when SetContext did not fill it, and a null source
        /// produces no section.
        /// </summary>
        private CoordinateProperties cellProperties;
        private CoordinateProperties rowProperties;
        private CoordinateProperties columnProperties;
        private ReportCriteria sheetCriteria;
        private ReportCriteria bookCriteria;
        private ReportCriteria userDefaultsCriteria;
        /// <summary>
        /// Context captured in SetContext. The book name and sheet id are used to resolve
        /// suppression locations, and all four values feed the set values lookup.
        /// </summary>
        private string bookName;
        private Guid sheetId;
        private Identity workbookIdentity;
        private CellAddress cellAddress;
        /// <summary>
        /// Every item builder reads these two fields. When the element access is null,
        /// CreateSections returns an empty list.
        /// </summary>
        private DataInstance dataInstance;
        private IReportElementAccess elementAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportContentSectionsHelper"/> class without set values information.
        /// </summary>
        public ReportContentSectionsHelper(IDataAccessClient dataAccessClient, ILocationManagerAsync locationManager, ICriteriaAccessFactory criteriaAccessFactory)
        {
            // With this constructor setValuesInfoProvider is never assigned, so
            // CreateSetValuesSection returns null on every call.
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportContentSectionsHelper"/> class that also shows the set values section.
        /// </summary>
        public ReportContentSectionsHelper(IDataAccessClient dataAccessClient, ILocationManagerAsync locationManager, ICriteriaAccessFactory criteriaAccessFactory, ISetValuesInfoProvider setValuesInfoProvider)
            : this(dataAccessClient, locationManager, criteriaAccessFactory)
        {
            // The null check here only guards the provider passed to this overload; the other
            // dependencies are checked by the chained constructor.
            this.setValuesInfoProvider = Throw.IfNull(setValuesInfoProvider, nameof(setValuesInfoProvider));
        }

        /// <summary>
        /// Maps the kind of the selected location to the one section that belongs to it. Any other
        /// identity matches no section.
        /// </summary>
        public static bool LocationMatchesContentSection(LocationInfoIdentity locationIdentity, ReportSection section)
        {
            // For example, with a cell selection only the Cell section matches. The row and column
            // sections built from the same combined lookup then have items that cannot be deleted.
            if (locationIdentity == LocationInfo.CellLocationInfoIdentity)
            {
                return section == ReportSection.Cell;
            }

            if (locationIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                return section == ReportSection.Row;
            }

            if (locationIdentity == LocationInfo.ColumnLocationInfoIdentity)
            {
                return section == ReportSection.Column;
            }

            if (locationIdentity == LocationInfo.SheetLocationInfoIdentity)
            {
                return section == ReportSection.Sheet;
            }

            return false;
        }

        /// <summary>
        /// Reads the properties of the selected location. Returns false when the element access, the
        /// data instance or, for a cell, the sheet definition is missing.
        /// </summary>
        public async Task<bool> SetContext(ReportDocumentDefinition report, IWorkbookClientAsync workbookClient, Sheet sheet, Location location)
        {
            Throw.IfNull(report, nameof(report));
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(sheet, nameof(sheet));
            // The reset comes after argument checks, so an invalid call leaves the previous
            // selection's results in place.
            Throw.IfNull(location, nameof(location));

            // Clears the results of the previous selection, so the sections that the switch below
            // leaves unset stay null and produce no sections.
            this.ResetProperties();

            TimingEventSource.Log.EventStarted(EventType.ReportGuide, sheet.Id.ToString());
            this.locationIdentity = location.LocationInfo.TargetIdentity;
            this.bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            this.sheetId = sheet.Id;
            this.workbookIdentity = workbookClient.Identity;
            // The cell address is taken for every kind of location; only the set values section
            // reads it, and that section checks it is not empty.
            this.cellAddress = location.GetCellAddress();

            TimingEventSource.Log.SubEventStarted(EventType.ReportGuide, EventType.GetElements, sheet.Id.ToString());
            // Asks for the latest elements so that no out-of-date result is shown.
            this.dataInstance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            this.elementAccess = await this.dataAccessClient.CreateElementAccessAsync(true).ConfigureAwait(false);
            TimingEventSource.Log.SubEventCompleted(EventType.ReportGuide, EventType.GetElements, sheet.Id.ToString());

            // Either value missing ends the context with false. ResetProperties has already left
            // every section field null, and a null element access makes CreateSections return an
            // empty list.
            if (this.dataInstance == null || this.elementAccess == null)
            {
                return false;
            }

            TimingEventSource.Log.SubEventStarted(EventType.ReportGuide, EventType.GetProperties, sheet.Id.ToString());
            // A new criteria provider is built on each call from the current data instance, book
            // name and report, so nothing carries over from an earlier selection.
            var criteriaProvider = await this.criteriaAccessFactory.CreateCriteriaProviderAsync(this.dataInstance, this.bookName, report).ConfigureAwait(false);

            // A cell selection fills every section from one combined lookup; a row or column fills
            // only its own section. Any other identity leaves all sections empty.
            if (this.locationIdentity == LocationInfo.CellLocationInfoIdentity)
            {
                var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // Without a report sheet definition no cell properties are read, and the section
                // fields keep the nulls set by the reset.
                if (sheetDefinition == null)
                {
                    return false;
                }

                // Caching is turned on only for sheets not flagged as very large, and the cache is
                // cleared right after the lookup.
                var sheetIsVeryLarge = sheetDefinition.IsVeryLargeSheet;
                if (!sheetIsVeryLarge)
                {
                    criteriaProvider.EnableCaching(sheet.Id);
                }

                this.combinedProperties = await criteriaProvider.GetCellPropertiesAsync(sheet, location, true, true).ConfigureAwait(false);
                if (!sheetIsVeryLarge)
                {
                    criteriaProvider.ClearCache(sheet.Id);
                }

                // When the combined lookup returns null, the null-conditional reads leave every
                // section field null.
                this.cellProperties = this.combinedProperties?.CellProperties;
                this.rowProperties = this.combinedProperties?.RowProperties;
                this.columnProperties = this.combinedProperties?.ColumnProperties;
                this.sheetCriteria = this.combinedProperties?.SheetCriteria;
                this.bookCriteria = this.combinedProperties?.BookCriteria;
                this.userDefaultsCriteria = this.combinedProperties?.UserDefaultCriteria;
            }
            else if (this.locationIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                // Row and column lookups are synchronous and give only coordinate properties, so
                // for these selections the sheet, book and user-default criteria stay null, as
                // does the combined result.
                this.rowProperties = criteriaProvider.GetProperties(sheet, location);
            }
            else if (this.locationIdentity == LocationInfo.ColumnLocationInfoIdentity)
            {
                this.columnProperties = criteriaProvider.GetProperties(sheet, location);
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ReportGuide, EventType.GetProperties, sheet.Id.ToString());
            TimingEventSource.Log.EventCompleted(EventType.ReportGuide, sheet.Id.ToString());
            return true;
        }

        /// <summary>
        /// Creates the sections of the context set last, in display order. Sections without items are left out.
        /// </summary>
        public async Task<IEnumerable<ReportContentSection>> CreateSections()
        {
            // Sections are built in a fixed order: net, cell, row, column, sheet, book, user
            // default, then set values. Each builder returns null when it has nothing to show, and
            // the local AddSection helper drops those nulls.
            var sections = new List<ReportContentSection>();
            // A null element access means SetContext was never called or stopped at the data
            // lookup. In that case no section is attempted, not even set values.
            if (this.elementAccess == null)
            {
                return sections;
            }

            void AddSection(ReportContentSection section)
            {
                if (section != null)
                {
                    sections.Add(section);
                }
            }

            // The net section appears only for a cell selection whose combined result either has
            // cell-level properties or draws on more than one coordinate source; otherwise it would
            // only repeat one row or column section.
            if (this.combinedProperties != null && (this.combinedProperties.CellProperties != null || !this.combinedProperties.HasSingleCoordinateProperties))
            {
                AddSection(await this.CreateNetSectionAsync().ConfigureAwait(false));
            }

            // For a row selection only rowProperties is set, so the row section is the only one of
            // these target and general sections that can appear.
            AddSection(await this.CreateTargetSectionAsync(this.cellProperties, Resources.ReviewCellNodeName, ReportSection.Cell).ConfigureAwait(false));
            AddSection(await this.CreateTargetSectionAsync(this.rowProperties, Strings.ReviewRowNodeName, ReportSection.Row).ConfigureAwait(false));
            AddSection(await this.CreateTargetSectionAsync(this.columnProperties, Strings.ReviewColumnNodeName, ReportSection.Column).ConfigureAwait(false));
            AddSection(await this.CreateGeneralSectionAsync(this.sheetCriteria, Resources.ReviewSheetNodeName, ReportSection.Sheet).ConfigureAwait(false));
            AddSection(await this.CreateGeneralSectionAsync(this.bookCriteria, Resources.ReviewBookNodeName, ReportSection.Book).ConfigureAwait(false));
            AddSection(await this.CreateGeneralSectionAsync(this.userDefaultsCriteria, Resources.ReviewUserDefaultNodeName, ReportSection.UserDefault).ConfigureAwait(false));
            AddSection(this.CreateSetValuesSection());

            return sections;
        }

        private void ResetProperties()
        {
            // The location identity, book name, sheet id, workbook identity and cell address are
            // not cleared here; SetContext overwrites them straight after the reset.
            this.combinedProperties = null;
            this.cellProperties = null;
            this.rowProperties = null;
            this.columnProperties = null;
            this.sheetCriteria = null;
            this.bookCriteria = null;
            this.userDefaultsCriteria = null;
            this.dataInstance = null;
            this.elementAccess = null;
        }

        private bool SelectionMatchesContentSection(ReportSection section)
        {
            return LocationMatchesContentSection(this.locationIdentity, section);
        }

        private async Task<ReportContentSection> CreateNetSectionAsync()
        {
            // This is only called when combinedProperties is non-null, so only its Properties part
            // needs null checks.
            var properties = this.combinedProperties.Properties;
            // Unknown elements are kept and shown under the placeholder name. When a group element
            // is present, it is moved to the front.
            var criteriaItems = await this.CreateCriteriaItemsAsync(properties?.Criteria, ReportSection.Net, true, properties?.GroupElement).ConfigureAwait(false);

            // Net labels, suppressions and label suppressions come from the combined result and are
            // sorted by display text; none of them can be deleted or viewed here.
            var nonCriteriaItems = new List<ReportContentItem>();
            if (properties != null)
            {
                nonCriteriaItems.AddRange(await this.BuildLabelItemsAsync(properties, ReportSection.Net, false).ConfigureAwait(false));
                nonCriteriaItems.AddRange(BuildSuppressionItems(this.combinedProperties, ReportSection.Net));
                nonCriteriaItems.AddRange(await this.BuildLabelSuppressionItemsAsync(properties, ReportSection.Net, false).ConfigureAwait(false));
            }

            // When the combined result has no Properties part, hierarchy membership falls back to
            // false.
            return CreateSection(Resources.ReviewNetNodeName, ReportSection.Net, properties?.IsInHierarchy ?? false, criteriaItems, nonCriteriaItems);
        }

        private async Task<ReportContentSection> CreateTargetSectionAsync(CoordinateProperties coordinateProperties, string name, ReportSection section)
        {
            // Coordinates can be in a hierarchy without having criteria or properties, so the
            // section is built whenever the coordinate properties exist.
            if (coordinateProperties == null)
            {
                return null;
            }

            // As with the net section, unknown elements are kept, and the coordinate's group
            // element is listed first.
            var criteriaItems = await this.CreateCriteriaItemsAsync(coordinateProperties.Criteria, section, true, coordinateProperties.GroupElement).ConfigureAwait(false);

            // Only the section that matches the selected location lets its label and label
            // suppression items be viewed. For a cell selection, for example, the row and column
            // sections from the combined lookup are read-only for labels.
            var viewable = this.SelectionMatchesContentSection(section);
            var nonCriteriaItems = new List<ReportContentItem>();
            nonCriteriaItems.AddRange(await this.BuildLabelItemsAsync(coordinateProperties, section, viewable).ConfigureAwait(false));
            // This call resolves to the instance overload that takes CoordinateProperties; the
            // static overload for CombinedProperties is used only by the net section.
            nonCriteriaItems.AddRange(this.BuildSuppressionItems(coordinateProperties, section));
            nonCriteriaItems.AddRange(await this.BuildLabelSuppressionItemsAsync(coordinateProperties, section, viewable).ConfigureAwait(false));

            return CreateSection(name, section, coordinateProperties.IsInHierarchy, criteriaItems, nonCriteriaItems);
        }

        private async Task<ReportContentSection> CreateGeneralSectionAsync(ReportCriteria criteria, string name, ReportSection section)
        {
            if (criteria == null)
            {
                return null;
            }

            // General sections drop elements the element access cannot find, and they have no
            // group element. They carry no labels or suppressions and are never marked as part of
            // a hierarchy.
            var criteriaItems = await this.CreateCriteriaItemsAsync(criteria, section, false, null).ConfigureAwait(false);
            return CreateSection(name, section, false, criteriaItems, Enumerable.Empty<ReportContentItem>());
        }

        /// <summary>
        /// Shows whether the selected cell's value can be set, when set values is on for its sheet.
        /// </summary>
        private ReportContentSection CreateSetValuesSection()
        {
            // The section needs four things: a set values provider, a cell selection, a non-empty
            // cell address, and set values enabled for this workbook and sheet.
            if (this.setValuesInfoProvider == null
                || this.locationIdentity != LocationInfo.CellLocationInfoIdentity
                || this.cellAddress.IsEmpty
                || !this.setValuesInfoProvider.IsSetValuesEnabled(this.workbookIdentity, this.sheetId))
            {
                return null;
            }

            var info = this.setValuesInfoProvider.GetSetValuesInfo(this.workbookIdentity, this.sheetId, this.cellAddress);
            // A missing info object, or a cell outside the set values scope, produces no section.
            if (info == null || !info.IsInScope)
            {
                return null;
            }

            var value = info.CanSetValue ? Resources.ReviewSetValuesEditableValue : Resources.ReviewSetValuesNotEditableValue;
            // The single item carries the info object as its value and has no specific content
            // type. Its text pairs the field name with the editable or not-editable wording.
            var item = new ReportContentItem(
                string.Format(CultureInfo.CurrentCulture, Resources.ReviewDisplayFormat, Resources.ReviewSetValuesEditableFieldName, value),
                info,
                ContentType.Undefined,
                ReportSection.SetValues);

            return CreateSection(Resources.ReviewSetValuesNodeName, ReportSection.SetValues, false, Enumerable.Empty<ReportContentItem>(), new[] { item });
        }

        private static ReportContentSection CreateSection(string name, ReportSection section, bool isInHierarchy, IEnumerable<ReportContentItem> criteriaItems, IEnumerable<ReportContentItem> nonCriteriaItems)
        {
            // A section with no items is dropped.
            if (!criteriaItems.Any() && !nonCriteriaItems.Any())
            {
                return null;
            }

            // Criteria items keep the order they were given in, while non-criteria items are
            // sorted by display name using the current culture.
            return new ReportContentSection(name, section, isInHierarchy, criteriaItems, nonCriteriaItems.OrderBy(i => i.Name, StringComparer.CurrentCulture));
        }

        private async Task<IEnumerable<ReportContentItem>> CreateCriteriaItemsAsync(ReportCriteria criteria, ReportSection section, bool includeUnknownElements, ReportElementIdentity groupElement)
        {
            var items = new List<ReportContentItem>();
            // Null identities and duplicates are removed before any lookup. A null criteria or an
            // empty list yields an empty result.
            var identities = criteria?.GetElementIdentities(this.dataInstance).Where(i => i != null).Distinct().ToList();
            if (identities.IsNullOrEmpty())
            {
                return items;
            }

            // Injected elements are looked up by the element they wrap.
            ReportElementIdentity LookupIdentity(ReportElementIdentity identity) => (identity as InjectedElementIdentity)?.WrappedElementIdentity ?? identity;

            // Nodes are fetched in a single call under the lookup identities, while ordering works
            // on the original identities. If ordering returns null, the filtered order from above
            // is kept.
            var nodes = await this.elementAccess.GetNodesAsync(identities.Select(LookupIdentity).Cast<Identity>().ToList()).ConfigureAwait(false);
            var orderedIdentities = await this.elementAccess.OrderElementIdentities(identities).ConfigureAwait(false);

            // Deleting elements and switching time apply only in the section matching the selection.
            // Injected elements can never be deleted.
            var selectionMatchesContentSection = this.SelectionMatchesContentSection(section);
            foreach (var identity in orderedIdentities ?? identities)
            {
                IReportElementNode node = null;
                // The node is looked up under the same wrapped identity that was used for the
                // fetch. A missing node or a failed lookup leaves the element null.
                nodes?.TryGetResult(LookupIdentity(identity), out node);
                var element = node?.Value as ReportElement;
                // Reporting-calendar identities count as relative time and are tested first, so
                // absolute time applies only to calendar identities that are not
                // reporting-calendar ones.
                var isRelativeTime = LookupIdentity(identity) is ReportingCalendarElementIdentity;
                var isAbsoluteTime = !isRelativeTime && LookupIdentity(identity) is CalendarElementIdentity;
                // Unknown elements are skipped only when the caller asks for it, which the general
                // sections do.
                if (element == null && !includeUnknownElements)
                {
                    continue;
                }

                var elementName = element?.Name ?? Strings.UnknownElementName;
                // The type name comes from the displayed identity, not the wrapped one. When there
                // is no type name, only the element name is used; otherwise both go into the
                // shared display format.
                var typeName = identity.ElementType?.Name;
                var name = string.IsNullOrEmpty(typeName)
                    ? elementName
                    : string.Format(CultureInfo.CurrentCulture, Resources.ReviewDisplayFormat, typeName, elementName);
                var isInjected = identity is InjectedElementIdentity;
                items.Add(new ReportContentItem(name, identity, ContentType.Element, section)
                {
                    CanDelete = selectionMatchesContentSection && !isInjected,
                    CanFind = true,
                    CanSwitchTime = selectionMatchesContentSection && !isInjected && (isRelativeTime || isAbsoluteTime),
                    IsRelativeTime = selectionMatchesContentSection && isRelativeTime,
                    IsAbsoluteTime = selectionMatchesContentSection && isAbsoluteTime,
                });
            }

            // The group's primary element is listed first.
            return groupElement == null ? items : items.OrderByDescending(i => groupElement.Equals(i.Value)).ToList();
        }

        private async Task<IEnumerable<ReportContentItem>> BuildLabelItemsAsync(CoordinateProperties coordinateProperties, ReportSection section, bool canView)
        {
            // A coordinate with no label gives no item.
            if (coordinateProperties?.Label == null)
            {
                return Enumerable.Empty<ReportContentItem>();
            }

            // The display text is resolved through the element access and data instance captured
            // in SetContext.
            var displayText = await coordinateProperties.Label.GetDisplayText(this.elementAccess, this.dataInstance).ConfigureAwait(false);
            return new[]
            {
                new ReportContentItem(
                    string.Format(CultureInfo.CurrentCulture, Resources.ReviewDisplayFormat, Resources.ReviewLabelDefinition, displayText),
                    coordinateProperties.Label,
                    ContentType.Label,
                    section)
                {
                    // Deletion follows the section match, while viewing is decided by the caller:
                    // false for the net section, and the section match for target sections.
                    CanDelete = this.SelectionMatchesContentSection(section),
                    CanView = canView
                }
            };
        }

        private IEnumerable<ReportContentItem> BuildSuppressionItems(CoordinateProperties coordinateProperties, ReportSection section)
        {
            // Nothing unless at least one of the three suppression flags is set; each set flag gives
            // one item.
            var suppressions = coordinateProperties?.Suppressions;
            if (suppressions == null || (suppressions.SuppressRounding == null && suppressions.SuppressZero == null && suppressions.SuppressNull == null))
            {
                yield break;
            }

            // In this overload, the suppression items are deletable and viewable exactly when the
            // section matches the selection.
            var selectionMatchesContentSection = this.SelectionMatchesContentSection(section);

            if (suppressions.SuppressRounding != null)
            {
                yield return CreateSuppressionItem(Resources.ReviewSuppressRounding, suppressions.SuppressRounding, suppressions, ContentType.SuppressRounding, section, selectionMatchesContentSection);
            }

            if (suppressions.SuppressZero != null)
            {
                // Any section other than a row gets the column wording.
                var text = section == ReportSection.Row ? Resources.HideRowWithAllZeros : Resources.HideColumnWithAllZeros;
                // Each item's text shows the flag's own value, but its value is the whole
                // suppressions object.
                yield return CreateSuppressionItem(text, suppressions.SuppressZero, suppressions, ContentType.SuppressZero, section, selectionMatchesContentSection);
            }

            if (suppressions.SuppressNull != null)
            {
                // This uses the same row-or-column wording rule as the zero suppression above.
                var text = section == ReportSection.Row ? Resources.HideRowWithNoData : Resources.HideColumnWithNoData;
                yield return CreateSuppressionItem(text, suppressions.SuppressNull, suppressions, ContentType.SuppressNull, section, selectionMatchesContentSection);
            }
        }

        /// <summary>
        /// For the net section rounding is always listed, shown as undefined when it isn't set. Zero
        /// and no-data suppressions come from the row and column properties. Every item carries the
        /// cell's own suppressions object, and none can be deleted or viewed.
        /// </summary>
        private static IEnumerable<ReportContentItem> BuildSuppressionItems(CombinedProperties properties, ReportSection section)
        {
            // Without a Properties part nothing is listed, even when row or column suppressions
            // exist.
            if (properties?.Properties == null)
            {
                yield break;
            }

            // When the cell has no suppressions, a fresh empty object stands in, and every item
            // below carries it as its value.
            var suppressions = properties.Properties.Suppressions ?? new PartSuppressions();
            yield return CreateSuppressionItem(Resources.ReviewSuppressRounding, suppressions.SuppressRounding, suppressions, ContentType.SuppressRounding, section, false);

            var rowSuppressions = properties.RowProperties?.Suppressions;
            // For example, a row with zero suppression set to true and a column with no-data set
            // to false give three items. They are rounding (undefined if unset), hide row with all
            // zeros Yes, and hide column with no data No.
            if (rowSuppressions?.SuppressZero != null)
            {
                yield return CreateSuppressionItem(Resources.HideRowWithAllZeros, rowSuppressions.SuppressZero, suppressions, ContentType.SuppressZero, section, false);
            }

            if (rowSuppressions?.SuppressNull != null)
            {
                yield return CreateSuppressionItem(Resources.HideRowWithNoData, rowSuppressions.SuppressNull, suppressions, ContentType.SuppressNull, section, false);
            }

            var columnSuppressions = properties.ColumnProperties?.Suppressions;
            if (columnSuppressions?.SuppressZero != null)
            {
                yield return CreateSuppressionItem(Resources.HideColumnWithAllZeros, columnSuppressions.SuppressZero, suppressions, ContentType.SuppressZero, section, false);
            }

            if (columnSuppressions?.SuppressNull != null)
            {
                yield return CreateSuppressionItem(Resources.HideColumnWithNoData, columnSuppressions.SuppressNull, suppressions, ContentType.SuppressNull, section, false);
            }
        }

        private static ReportContentItem CreateSuppressionItem(string text, bool? value, PartSuppressions suppressions, ContentType contentType, ReportSection section, bool canDeleteAndView)
        {
            // One flag sets both delete and view, and the item's value is the suppressions object
            // rather than the single flag.
            return new ReportContentItem(
                string.Format(CultureInfo.CurrentCulture, Resources.ReviewDisplayFormat, text, GetSuppressionDisplayText(value)),
                suppressions,
                contentType,
                section)
            {
                CanDelete = canDeleteAndView,
                CanView = canDeleteAndView
            };
        }

        private async Task<IEnumerable<ReportContentItem>> BuildLabelSuppressionItemsAsync(CoordinateProperties coordinateProperties, ReportSection section, bool canView)
        {
            // Comparing with != false treats a broken null chain as empty. Missing properties,
            // missing suppressions and missing or empty locations all give no item.
            if (coordinateProperties?.Suppressions?.SuppressionLocations.IsNullOrEmpty() != false)
            {
                return Enumerable.Empty<ReportContentItem>();
            }

            // The description is the compact list of suppressed row numbers built by
            // GetSuppressionLocationsDescriptionAsync.
            var description = await this.GetSuppressionLocationsDescriptionAsync(coordinateProperties.Suppressions).ConfigureAwait(false);
            return new[]
            {
                new ReportContentItem(
                    string.Format(CultureInfo.CurrentCulture, Resources.ReviewDisplayFormat, Resources.ReviewLabelSuppression, description),
                    coordinateProperties.Suppressions,
                    ContentType.SuppressedLabel,
                    section)
                {
                    CanDelete = this.SelectionMatchesContentSection(section),
                    CanView = canView
                }
            };
        }

        private static string GetSuppressionDisplayText(bool? value)
        {
            if (value != null)
            {
                // A set flag reads as Yes or No; a missing flag reads as undefined.
                return value.Value ? Resources.AttributeValueTypeYes : Resources.AttributeValueTypeNo;
            }

            return Resources.AttributeValueTypeUndefined;
        }

        /// <summary>
        /// Builds a compact list of the suppressed rows, running consecutive rows together: rows
        /// 3, 4, 5 and 8 give "3:5,8". Non-positive row numbers are dropped.
        /// </summary>
        private async Task<string> GetSuppressionLocationsDescriptionAsync(PartSuppressions suppressions)
        {
            // Each stored suppression location is resolved against the current book name and sheet
            // id. A null result from the location manager counts as no locations.
            var locations = await this.locationManager
                .GetLocationsAsync(suppressions.SuppressionLocations.Select(l => (ILocationInfo)LocationHelper.GetLocationInfo(this.bookName, this.sheetId, l.LocationInfo)))
                .ConfigureAwait(false);
            // Only row numbers are kept, in the order the location manager returns them and
            // without sorting, so rows join into a run only when they are neighbours in that
            // order.
            int[] rowAddresses = (locations ?? Enumerable.Empty<Location>())
                .Select(l => LocationHelper.GetCellAddress(l).Row)
                .Where(a => a > 0)
                .ToArray();

            // Tracing rows 3, 4, 5, 8: 3 is followed by 4, so "3" and the colon are written and a
            // run starts. 4 is followed by 5 inside the run, so nothing is written. 5 is followed
            // by 8, a gap, so "5" and a comma are written and the run ends. 8 is last and is
            // written on its own.
            var result = new StringBuilder();
            bool inRange = false;
            for (int i = 0; i < rowAddresses.Length; i++)
            {
                int rowAddress = rowAddresses[i];
                if (i + 1 < rowAddresses.Length)
                {
                    if (rowAddresses[i + 1] == rowAddress + 1)
                    {
                        // Only the first row of a run is written here.
                        if (!inRange)
                        {
                            result.Append(rowAddress);
                            result.Append(Resources.ColonSeparator);
                            inRange = true;
                        }
                    }
                    else
                    {
                        // A gap follows this row, so it closes a single row or a run.
                        result.Append(rowAddress);
                        result.Append(Resources.CommaSeparator);
                        inRange = false;
                    }
                }
                else
                {
                    // The last row is written without a separator, which closes any open run; an
                    // empty array gives an empty string.
                    result.Append(rowAddress);
                }
            }

            return result.ToString();
        }
    }
}
