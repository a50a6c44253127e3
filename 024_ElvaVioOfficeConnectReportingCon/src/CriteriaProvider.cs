/*
 * Resolves which reporting criteria apply to the rows, columns and cells of a workbook sheet,
 * merging each coordinate's own definitions with sheet, book and user-default criteria.
 * Single-coordinate queries read the row part at (row, 0), the column part at (0, column) and the
 * cell part at (row, column) through a shared PartDefinitionProvider, then pass them to
 * CombinedPropertiesResolver. Whole-sheet enumeration pairs every criteria row with every criteria
 * column first, then adds the remaining cell parts. A ReportContext can narrow which rows and
 * columns are considered, and its report date is filled in from the report when the provider is
 * built. Calls share three pieces of state: the per-sheet location cache, a per-sheet dictionary
 * of filtered sheet criteria, and the defaults provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class CriteriaProvider : ICriteriaProvider
    {
        /// <summary>
        /// Source of the suppressions, report date, adapter settings and book-level criteria used
        /// by every resolver this class creates.
        /// </summary>
        private readonly ReportDocumentDefinition report;
        /// <summary>
        /// Shared with the defaults provider. Its Rows and Columns, when non-empty, replace the
        /// sheet definition as the list of coordinates to visit.
        /// </summary>
        private readonly ReportContext reportContext;
        /// <summary>
        /// Assigned by each public constructor after the private one has run. The private
        /// constructor alone leaves it unset.
        /// </summary>
        private readonly CriteriaHelper criteriaHelper;
        private readonly ILocationManagerAsync locationManager;
        private readonly string bookName;
        /// <summary>
        /// Built with a factory over locationManager.CreateCache and handed to
        /// partDefinitionProvider. EnableCaching and ClearCache here therefore govern the location
        /// loads made through that provider.
        /// </summary>
        private readonly CacheManager<Guid, ILocationCache> sheetLocationsCache;

        /// <summary>
        /// Turns (row, column) pairs or locations into report parts. Row parts use column 0 and
        /// column parts use row 0.
        /// </summary>
        private readonly PartDefinitionProvider partDefinitionProvider;
        /// <summary>
        /// Backs UserDefaultCriteria and BookCriteria. It is set by each public constructor, or
        /// injected directly by the last one.
        /// </summary>
        private readonly ReportDefaultsProvider defaultProvider;

        // Caches criteria at a per tab level for dynamic arrays to help with performance
        private readonly ConcurrentDictionary<Guid, ReportCriteria> sheetCriteriaLookup = new ConcurrentDictionary<Guid, ReportCriteria>();

        public ReportCriteria UserDefaultCriteria => defaultProvider.UserDefaultCriteria;

        public ReportCriteria BookCriteria => defaultProvider.BookCriteria;

        /// <summary>
        /// A missing context counts as containing every row, so the null-conditional falls back to
        /// true rather than excluding anything.
        /// </summary>
        public bool DoesContextContainRow(int row)
        {
            return reportContext?.ContainsRow(row) ?? true;
        }

        /// <summary>
        /// Same rule as DoesContextContainRow, applied to columns: with no context, every column is
        /// treated as included.
        /// </summary>
        public bool DoesContextContainsColumn(int column)
        {
            return reportContext?.ContainsColumn(column) ?? true;
        }

        /// <summary>
        /// Builds its own CriteriaHelper and defaults provider from a calendar provider. The same
        /// instance is passed as both arguments of CalendarElementResolver.
        /// </summary>
        public CriteriaProvider(string bookName, ReportDocumentDefinition report,
            ILocationManagerAsync locationManager, ICalendarProvider calendarProvider, ReportContext reportContext )
            : this(bookName, report, locationManager, reportContext )
        {
            // Picks the settings whose AdapterId matches the context's data adapter. With no
            // match, settings is null.
            var settings = report.ReportSettings.FirstOrDefault(s => s.AdapterId == reportContext.DataInstance.DataAdapterId)?.ReportSettings;

            // The final flag is true only when matching settings exist and have UseLevelCurrency
            // off. Missing settings give false.
            criteriaHelper = new CriteriaHelper(reportContext, new CalendarElementResolver(calendarProvider, calendarProvider), settings != null && !settings.UseLevelCurrency);
            // Uses the fields set by the chained constructor, so the context has already received
            // its report date.
            defaultProvider = new ReportDefaultsProvider(criteriaHelper, this.report, this.reportContext);
        }

        /// <summary>
        /// Accepts a ready CriteriaHelper but still builds the defaults provider itself, from the
        /// validated fields.
        /// </summary>
        public CriteriaProvider(string bookName, ReportDocumentDefinition report,
            ILocationManagerAsync locationManager, CriteriaHelper criteriaHelper, ReportContext reportContext )
            : this(bookName, report, locationManager, reportContext)
        {
            this.criteriaHelper = Throw.IfNull(criteriaHelper, nameof(criteriaHelper));
            defaultProvider = new ReportDefaultsProvider(this.criteriaHelper, this.report, this.reportContext);
        }

        /// <summary>
        /// Takes both collaborators ready-made. Nothing is derived, and a null for either one
        /// throws.
        /// </summary>
        public CriteriaProvider(string bookName, ReportDocumentDefinition report,
            ILocationManagerAsync locationManager, ReportContext reportContext, CriteriaHelper helper, ReportDefaultsProvider provider)
            : this(bookName, report, locationManager, reportContext)
        {
            criteriaHelper = Throw.IfNull(helper, nameof(helper));
            defaultProvider = Throw.IfNull(provider, nameof(provider));
        }

        /// <summary>
        /// Shared validation and setup for all public constructors. Any null argument, or a blank
        /// book name, throws before any state is built.
        /// </summary>
        private CriteriaProvider(string bookName, ReportDocumentDefinition report, ILocationManagerAsync locationManager, ReportContext reportContext )
        {
            this.bookName = Throw.IfNullOrWhiteSpace(bookName, nameof(bookName));
            this.report = Throw.IfNull(report, nameof(report));
            this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
            this.reportContext = Throw.IfNull(reportContext, nameof(reportContext));

            // Changes the caller's ReportContext in place, so the date is visible to every other
            // holder of that context.
            InitializeContext(reportContext, report.ReportDate);

            sheetLocationsCache = new CacheManager<Guid, ILocationCache>(() => this.locationManager.CreateCache());

            partDefinitionProvider = new PartDefinitionProvider(locationManager, sheetLocationsCache);
        }

        /// <summary>
        /// DateTime.MinValue counts as "no date". A date already set on the context is kept, and
        /// the report's date only fills the gap.
        /// </summary>
        private static void InitializeContext(ReportContext context, DateTime reportDate)
        {
            if (context.ReportDate == DateTime.MinValue)
            {
                context.ReportDate = reportDate;
            }
        }

        public CombinedProperties GetCellProperties(Sheet sheet, int row, int column)
        {
            // Blocks the calling thread on the async version. Argument validation and exceptions
            // surface from the same code path.
            return GetCellPropertiesAsync(sheet, row, column).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Row and column must both be at least 1, because 0 is reserved to address whole-row and
        /// whole-column parts. The three lookups run one after another and share the location
        /// cache.
        /// </summary>
        public async Task<CombinedProperties> GetCellPropertiesAsync(Sheet sheet, int row, int column)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNegativeOrZero(row, nameof(row));
            Throw.IfNegativeOrZero(column, nameof(column));

            var rowPart = await partDefinitionProvider.GetPartAsync(bookName, sheet, row, 0).ConfigureAwait(false);
            var columnPart = await partDefinitionProvider.GetPartAsync(bookName, sheet, 0, column).ConfigureAwait(false);
            var cellPart = await partDefinitionProvider.GetPartAsync(bookName, sheet, row, column).ConfigureAwait(false);

            // Returns null when the row, the column and the cell all have no part, so callers must
            // treat null as "no criteria here".
            if (rowPart == null && columnPart == null && cellPart == null)
            {
                return null;
            }

            var parts = new CoordinateParts(new CellAddress(row, column), cellPart, rowPart, columnPart);

            // The resolver merges the three parts with the filtered sheet criteria, user defaults
            // and book criteria, and applies the report's suppressions.
            return await new CombinedPropertiesResolver(locationManager, bookName, parts, GetSheetCriteria(sheet), UserDefaultCriteria, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedPropertiesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Location-based variant. It derives the enclosing row and column locations from the
        /// cell's LocationInfo and can request group and hierarchy details for them.
        /// </summary>
        public async Task<CombinedProperties> GetCellPropertiesAsync(Sheet sheet, Location location, bool getGroupProperties, bool getHierarchyInfo)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNull(location, nameof(location));

            var (rowPart, rowExtendedInfo) = await partDefinitionProvider.GetDefinitionAsync(sheet, LocationHelper.GetRowFromCell(bookName, new SheetInfo(sheet.Id), location.LocationInfo), getGroupProperties, getHierarchyInfo).ConfigureAwait(false);
            var (columnPart, columnExtendedInfo) = await partDefinitionProvider.GetDefinitionAsync(sheet, LocationHelper.GetColumnFromCell(bookName, new SheetInfo(sheet.Id), location.LocationInfo), getGroupProperties, getHierarchyInfo).ConfigureAwait(false);
            // The cell part is read straight from the sheet through the static helper, not through
            // the cached async lookup used for rows and columns.
            var cellPart = PartDefinitionProvider.GetPart(sheet, location);

            // The private overload returns null when all three parts are missing, matching the
            // (row, column) overload.
            return await GetCellPropertiesAsync(sheet, LocationHelper.GetCellAddress(location), rowPart, rowExtendedInfo, columnPart, columnExtendedInfo, cellPart).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the stored user defaults and no result data provider, so in the row/column pass
        /// excludeDefaults depends only on the context option flag.
        /// </summary>
        public IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet)
        {
            return CombinedPropertiesAsync(sheet, UserDefaultCriteria, null);
        }

        public IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet, ISheetResultDataProvider sheetResultDataProvider)
        {
            // Passing null user defaults still ends up with UserDefaultCriteria, because both
            // inner passes fall back to it. The real difference from the overload above is the
            // result data provider.
            return CombinedPropertiesAsync(sheet, null, sheetResultDataProvider);
        }

        /// <summary>
        /// Two passes. First, each criteria row is paired with every criteria column. Then cell
        /// parts not already covered are added, with each cell looking up its own row because the
        /// current row part is null.
        /// </summary>
        public async IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet, ReportCriteria userDefaultCriteria, ISheetResultDataProvider sheetResultDataProvider)
        {
            Throw.IfNull(sheet, nameof(sheet));

            await foreach (var rowPart in GetParts(sheet, LocationInfo.RowLocationInfoIdentity))
            {
                await foreach (var rowCellPart in RowColumnPropertiesAsync(sheet, rowPart, userDefaultCriteria, sheetResultDataProvider))
                {
                    yield return rowCellPart;
                }
            }

            await foreach (var cellPart in CellPropertiesAsync(sheet, null, userDefaultCriteria))
            {
                yield return cellPart;
            }
        }

        /// <summary>
        /// Limits enumeration to one row. The row/column pass runs only if the row part is a
        /// criteria part, while the cell pass runs for any existing row part. This overload does
        /// not check that row is positive.
        /// </summary>
        public async IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet, int row)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var rowPart = await partDefinitionProvider.GetPartAsync(bookName, sheet, row, 0).ConfigureAwait(false);

            if (rowPart == null)
            {
                yield break;
            }

            if (rowPart.IsCriteria)
            {
                await foreach (var cellPart in RowColumnPropertiesAsync(sheet, rowPart, null, null))
                {
                    yield return cellPart;
                }
            }

            // The fixed rowPart makes the cell pass skip cell parts from other rows.
            await foreach (var cellPart in CellPropertiesAsync(sheet, rowPart, null))
            {
                yield return cellPart;
            }
        }

        /// <summary>
        /// Cell pass shared by both enumerations. currentRowPart null means "look up each cell's
        /// row". A non-null value pins every cell to that row part.
        /// </summary>
        private async IAsyncEnumerable<CombinedProperties> CellPropertiesAsync(Sheet sheet, ReportPart currentRowPart, ReportCriteria userDefaults = null)
        {
            var sheetCriteria = GetSheetCriteria(sheet);
            var ud = userDefaults ?? UserDefaultCriteria;

            await foreach (var cellPart in GetParts(sheet, LocationInfo.CellLocationInfoIdentity))
            {
                var cell = LocationHelper.GetCellAddress(cellPart.Location);

                // The column part is always looked up per cell. The row part is only looked up
                // when no row was pinned by the caller.
                var rowPart = currentRowPart ?? await partDefinitionProvider.GetPartAsync(bookName, sheet, cell.Row, 0).ConfigureAwait(false);
                var columnPart = await partDefinitionProvider.GetPartAsync(bookName, sheet, 0, cell.Column).ConfigureAwait(false);

                // Cells covered by both a row and a column criteria are produced by the row/column pass
                if (rowPart?.IsCriteria == true && columnPart?.IsCriteria == true)
                {
                    continue;
                }

                // Drops cells outside the row part's row. For example, with a pinned row part at
                // row 5, a cell part at (7, 3) is skipped.
                if (rowPart != null && LocationHelper.GetCellAddress(rowPart.Location).Row != cell.Row)
                {
                    continue;
                }

                var coordinateParts = new CoordinateParts(cell, cellPart, rowPart, columnPart);

                // Resolved synchronously inside the async stream, unlike the single-cell path,
                // which awaits GetCombinedPropertiesAsync.
                yield return new CombinedPropertiesResolver(locationManager, bookName, coordinateParts, sheetCriteria, ud, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties();
            }
        }

        /// <summary>
        /// Produces one result per criteria column for the given row part, including intersections
        /// that have no cell part of their own (part may be null there).
        /// </summary>
        private async IAsyncEnumerable<CombinedProperties> RowColumnPropertiesAsync(Sheet sheet, ReportPart rowPart, ReportCriteria userDefaults = null, ISheetResultDataProvider sheetResultDataProvider = null)
        {
            var sheetCriteria = GetSheetCriteria(sheet);
            var ud = userDefaults ?? UserDefaultCriteria;
            // Read once per call. When the flag is off, defaults are never excluded in this pass.
            var excludeDefaultCandidates = reportContext.CriteriaProviderOptions.HasFlag(CriteriaProviderOptions.SuppressDefaultsWhenNoOverrides);

            var cell = LocationHelper.GetCellAddress(rowPart.Location);

            await foreach (var columnPart in GetParts(sheet, LocationInfo.ColumnLocationInfoIdentity))
            {
                var columnCell = LocationHelper.GetCellAddress(columnPart.Location);
                var definitionLocation = new CellAddress(cell.Row, columnCell.Column);

                var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, cell.Row, columnCell.Column).ConfigureAwait(false);
                var coordinateParts = new CoordinateParts(definitionLocation, part, rowPart, columnPart);

                // With the flag on, defaults are excluded unless the result provider asks for them
                // at this coordinate. With no provider, the ?? false makes excludeDefaults true
                // for every coordinate.
                var excludeDefaults = excludeDefaultCandidates &&
                                      !(sheetResultDataProvider?.ShouldIncludeDefaults(definitionLocation) ?? false);
                // Null when no result provider is supplied, and passed through to the resolver
                // unchanged.
                var requiredDefaults = sheetResultDataProvider?.GetRequiredDefaults(definitionLocation);
                yield return new CombinedPropertiesResolver(locationManager, bookName, coordinateParts, sheetCriteria, ud, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedProperties(excludeDefaults, requiredDefaults);
            }
        }

        /// <summary>
        /// Dispatches by sign. (0, 0) throws. Both positive gives a cell. A positive row gives the
        /// row's properties, ignoring column. Otherwise the column path runs, and it throws unless
        /// column is at least 1. For example, (0, 4) returns column 4.
        /// </summary>
        public async Task<CoordinateProperties> GetCoordinatePropertiesAsync(Sheet sheet, int row, int column)
        {
            Throw.IfNull(sheet, nameof(sheet));

            if (row == 0 && column == 0)
            {
                throw new ArgumentException("Invalid coordinate");
            }

            if (row > 0 && column > 0)
            {
                return await GetCellCoordinatePropertiesAsync(sheet, row, column).ConfigureAwait(false);
            }

            if (row > 0)
            {
                return await GetRowPropertiesAsync(sheet, row).ConfigureAwait(false);
            }

            return await GetColumnPropertiesAsync(sheet, column).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous variant that reads the part directly from the sheet and never touches the
        /// location cache.
        /// </summary>
        public CoordinateProperties GetCoordinateProperties(Sheet sheet, Location location)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNull(location, nameof(location));

            var cellAddress = LocationHelper.GetCellAddress(location);

            // An empty address means the location does not resolve to a coordinate, so it is
            // rejected before a part is read.
            if (cellAddress.IsEmpty)
            {
                throw new ArgumentException("Invalid coordinate. Cell address can't be empty.", nameof(location));
            }

            return CoordinateProperties.Create(sheet.GetReportPart(location), cellAddress, criteriaHelper);
        }

        /// <summary>
        /// Addresses come from the context's rows when it has any, otherwise from the sheet's
        /// criteria row parts. All parts are fetched in one batch before filtering.
        /// </summary>
        public async Task<IEnumerable<CoordinateProperties>> RowPropertiesAsync(Sheet sheet, bool filterDynamicExpansionCoordinates)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locations = GetCellAddresses(sheet, LocationInfo.RowLocationInfoIdentity);
            var parts = await partDefinitionProvider.GetPartsAsync(bookName, sheet, locations).ConfigureAwait(false);

            // FilterParts is an iterator, so the hierarchy filtering runs only when the result is
            // enumerated, and runs again on each enumeration.
            return FilterParts(sheet, parts, filterDynamicExpansionCoordinates);
        }

        public async Task<IEnumerable<CoordinateProperties>> RowPropertiesAsync(Sheet sheet)
        {
            // Defaults to no dynamic-hierarchy filtering, so every fetched row part is returned.
            return await RowPropertiesAsync(sheet, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Column addresses follow the same rule as rows: context columns if any, otherwise the
        /// sheet's criteria column parts.
        /// </summary>
        public async Task<IEnumerable<CoordinateProperties>> ColumnPropertiesAsync(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locations = GetCellAddresses(sheet, LocationInfo.ColumnLocationInfoIdentity);
            var cellParts = await partDefinitionProvider.GetPartsAsync(bookName, sheet, locations).ConfigureAwait(false);

            return GetList();

            // Deferred iterator over parts that were already fetched. CoordinateProperties objects
            // are created anew on each enumeration.
            IEnumerable<CoordinateProperties> GetList()
            {
                foreach (var cellPart in cellParts)
                {
                    yield return CoordinateProperties.Create(cellPart, LocationHelper.GetCellAddress(cellPart.Location), criteriaHelper);
                }
            }
        }

        /// <summary>
        /// Cell addresses come from criteria cell parts in the sheet definition. When the context
        /// restricts rows or columns, they are narrowed to those rows or columns.
        /// </summary>
        public async Task<IEnumerable<CoordinateProperties>> CellPropertiesAsync(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locations = GetCellAddresses(sheet, LocationInfo.CellLocationInfoIdentity);
            var cellParts = await partDefinitionProvider.GetPartsAsync(bookName, sheet, locations).ConfigureAwait(false);

            return GetList();

            // Same deferred pattern as the column list. The fetch is complete before the method
            // returns.
            IEnumerable<CoordinateProperties> GetList()
            {
                foreach (var cellPart in cellParts)
                {
                    yield return CoordinateProperties.Create(cellPart, LocationHelper.GetCellAddress(cellPart.Location), criteriaHelper);
                }
            }
        }

        public CoordinateProperties GetRowProperties(Sheet sheet, int row)
        {
            // Blocking wrapper over GetRowPropertiesAsync.
            return GetRowPropertiesAsync(sheet, row).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Row must be at least 1. The address stores column 0 to mark a whole-row coordinate.
        /// </summary>
        public async Task<CoordinateProperties> GetRowPropertiesAsync(Sheet sheet, int row)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNegativeOrZero(row, nameof(row));

            var cellAddress = new CellAddress(row, 0);
            var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, cellAddress.Row, 0).ConfigureAwait(false);

            // The part is passed through as returned by the lookup, which may be null when the row
            // has no definition.
            return CoordinateProperties.Create(part, cellAddress, criteriaHelper);
        }

        public CoordinateProperties GetProperties(Sheet sheet, Location location)
        {
            Throw.IfNull(sheet, nameof(sheet));

            // Reads synchronously from the sheet and asks for both the group and hierarchy extras,
            // which are attached to the resulting coordinate.
            var (part, extendedCoordinateCreationInfo) = PartDefinitionProvider.GetDefinition(sheet, location, true, true);
            return CoordinateProperties.Create(part, LocationHelper.GetCellAddress(location), criteriaHelper, extendedCoordinateCreationInfo);
        }

        /// <summary>
        /// Element types referenced by any part's criteria on the sheet, each type listed once.
        /// </summary>
        public IEnumerable<ReportElementType> GetReportElementTypes(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            return GetReportElementTypesCore(sheet).Distinct();
        }

        /// <summary>
        /// Unions up to four sources: user defaults, book criteria, the sheet's parts and the
        /// sheet's own criteria. A null sheet contributes nothing, and Distinct removes types
        /// shared across sources.
        /// </summary>
        public IEnumerable<ReportElementType> GetReportElementTypes(Sheet sheet, bool includeUserDefaults, bool includeDocumentCriteria)
        {
            var userProps = includeUserDefaults ? GetElementTypesFromCriteria(UserDefaultCriteria) : Array.Empty<ReportElementType>();
            var documentProps = includeDocumentCriteria ? GetElementTypesFromCriteria(BookCriteria) : Array.Empty<ReportElementType>();
            var sheetProps = sheet != null ? GetReportElementTypesCore(sheet) : Array.Empty<ReportElementType>();
            var sheetCriteriaProps = sheet != null ? GetElementTypesFromCriteria(GetSheetCriteria(sheet)) : Array.Empty<ReportElementType>();

            return userProps.Concat(documentProps).Concat(sheetProps).Concat(sheetCriteriaProps).Distinct();
        }

        // Only checks whether any criteria exist, without building the properties of all cells
        public async Task<bool> HasCriteriaAsync(Sheet sheet)
        {
            // The || chain stops at the first kind that has a criteria part, checking rows, then
            // columns, then cells. Non-criteria parts never count, because GetParts only yields
            // criteria parts.
            Throw.IfNull(sheet, nameof(sheet));

            return await GetParts(sheet, LocationInfo.RowLocationInfoIdentity).AnyAsync().ConfigureAwait(false) ||
                   await GetParts(sheet, LocationInfo.ColumnLocationInfoIdentity).AnyAsync().ConfigureAwait(false) ||
                   await GetParts(sheet, LocationInfo.CellLocationInfoIdentity).AnyAsync().ConfigureAwait(false);
        }

        public CoordinateProperties GetColumnProperties(Sheet sheet, int column)
        {
            // Blocking wrapper over GetColumnPropertiesAsync.
            return GetColumnPropertiesAsync(sheet, column).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// Column must be at least 1. Row 0 marks a whole-column coordinate.
        /// </summary>
        public async Task<CoordinateProperties> GetColumnPropertiesAsync(Sheet sheet, int column)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNegativeOrZero(column, nameof(column));

            var cellAddress = new CellAddress(0, column);
            var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, 0, cellAddress.Column).ConfigureAwait(false);

            return CoordinateProperties.Create(part, cellAddress, criteriaHelper);
        }

        /// <summary>
        /// Returns the raw sheet criteria when enabled. Unlike GetSheetCriteria, it is not filtered
        /// through the helper and not cached.
        /// </summary>
        public CoordinateProperties GetSheetProperties(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locationDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            var reportCriteria = locationDefinition?.IsCriteriaEnabled == true ? locationDefinition.Criteria : null;

            return CoordinateProperties.Create(reportCriteria, null);
        }

        /// <summary>
        /// A null report or disabled criteria gives null criteria to Create.
        /// </summary>
        public static CoordinateProperties GetBookProperties(ReportDocumentDefinition report)
        {
            var reportCriteria = report?.IsCriteriaEnabled == true ? report.Criteria : null;
            return CoordinateProperties.Create(reportCriteria, null);
        }

        /// <summary>
        /// Combines the filtered, cached sheet criteria with book and user defaults, passed in that
        /// order.
        /// </summary>
        public CoordinateProperties GetDefaultsProperties(Sheet sheet)
        {
            return CoordinateProperties.Create(ReportCriteria.Combine(GetSheetCriteria(sheet), BookCriteria, UserDefaultCriteria));
        }

        /// <summary>
        /// Returns null for a sheet with no report definition, disabled criteria or no criteria.
        /// Otherwise it returns the helper-filtered criteria, computed once per sheet Id.
        /// </summary>
        public ReportCriteria GetSheetCriteria(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locationDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            if (locationDefinition == null)
            {
                return null;
            }

            // These checks come before the cache lookup, so disabling criteria takes effect even
            // after a value was cached for the sheet.
            if (!locationDefinition.IsCriteriaEnabled || locationDefinition.Criteria == null)
            {
                return null;
            }

            // Keyed by sheet Id only. Nothing in this class removes entries, and ClearCache
            // affects only location caches, so later edits to an enabled sheet's criteria are not
            // picked up by this instance.
            if (sheetCriteriaLookup.TryGetValue(sheet.Id, out ReportCriteria cached))
            {
                return cached;
            }

            var sheetCriteria = locationDefinition.Criteria;
            if (criteriaHelper != null)
            {
                sheetCriteria =
                    criteriaHelper.UpdateFilteredCriteria(
                        sheetCriteria);
            }
            // If two callers race, both compute a value and the first TryAdd wins. Each caller
            // still returns the value it computed.
            sheetCriteriaLookup.TryAdd(sheet.Id, sheetCriteria);

            return sheetCriteria;
        }

        // Caching will prevent loading locations multiple times.
        public void EnableCaching(Guid sheetKey)
        {
            // Creates a fresh location cache on every call and registers it for the key.
            EnableCaching(sheetKey, locationManager.CreateCache());
        }

        // Used in cases we want to reuse a LocationCache instead of always making a new one.
        public void EnableCaching(Guid sheetKey, ILocationCache locationCache)
        {
            sheetLocationsCache.EnableCaching(sheetKey, locationCache);
        }

        public void ClearCache(Guid sheetKey)
        {
            // Clears only the location cache for the key. The sheet criteria dictionary is left as
            // it is.
            sheetLocationsCache.ClearCache(sheetKey);
        }

        /// <summary>
        /// With no restricted types, the current user defaults are returned unchanged. Otherwise,
        /// the default element identities plus the restricted elements' ids seed a new context and
        /// a throwaway defaults provider, leaving this instance's defaults untouched.
        /// </summary>
        public async Task<ReportCriteria> GetUserDefaultCriteriaWithRestrictedElementsAsync(IReportElementResultProvider reportElementResultProvider, ReportElementHelper elementHelper, IEnumerable<ReportElementType> restrictedTypes)
        {
            Throw.IfNull(reportElementResultProvider, nameof(reportElementResultProvider));
            Throw.IfNull(elementHelper, nameof(elementHelper) );

            if (restrictedTypes.IsNullOrEmpty() )
            {
                return UserDefaultCriteria;
            }

            // A null identity list from the criteria becomes an empty array, so only the
            // restricted elements remain.
            var defaults = UserDefaultCriteria.GetElementIdentities(reportContext.DataInstance) ?? Array.Empty<ReportElementIdentity>();
            var restricted = (await elementHelper.GetRestrictedElementsAsync(restrictedTypes).ConfigureAwait(false)).Select(e => e.Id);

            // The concatenation is not de-duplicated here. An id that is both a default and
            // restricted appears twice in the seed list.
            return new ReportDefaultsProvider(criteriaHelper, report, new ReportContext(reportContext.DataInstance, reportElementResultProvider, defaults.Concat(restricted), reportElementResultProvider.HierarchyResult))
                                .UserDefaultCriteria;
        }

        /// <summary>
        /// Same approach as the async version, but the restricted types, defaults and root elements
        /// all come from the result provider rather than from the current user defaults.
        /// </summary>
        public ReportCriteria GetUserDefaultCriteriaWithRestrictedTypeElements(IReportElementResultProvider reportElementResultProvider)
        {
            Throw.IfNull(reportElementResultProvider, nameof(reportElementResultProvider));

            if (reportElementResultProvider.RestrictedTypes.IsNullOrEmpty())
            {
                return UserDefaultCriteria;
            }

            // The provider's own defaults are used, not UserDefaultCriteria. Null defaults
            // contribute nothing.
            var defaults = reportElementResultProvider.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();
            var restricted = reportElementResultProvider.RestrictedRootElements.Select(e => e.Id);

            return new ReportDefaultsProvider(criteriaHelper, report, new ReportContext(reportContext.DataInstance, reportElementResultProvider, defaults.Concat(restricted), reportElementResultProvider.HierarchyResult))
                                .UserDefaultCriteria;
        }

        /// <summary>
        /// Each call builds a new expansion provider that shares this instance's helper and part
        /// provider, and so also its location cache. It uses the report's date, not the context's.
        /// </summary>
        public IEnumerable<CoordinateProperties> GetExpansionCoordinates(IInstanceDataAccess dataProvider, Sheet sheet, CoordinateProperties coordinate)
        {
            var criteriaProvider = new ExpansionCriteriaProvider(dataProvider, criteriaHelper, partDefinitionProvider);
            return criteriaProvider.GetExpansionCoordinates(bookName, sheet, coordinate, report.ReportDate);
        }

        /// <summary>
        /// Same construction as GetExpansionCoordinates, returning summary information instead of
        /// the coordinate list.
        /// </summary>
        public ExpansionSummaryInfo GetExpansionSummary(Sheet sheet, CoordinateProperties coordinate, IInstanceDataAccess dataProvider)
        {
            var criteriaProvider = new ExpansionCriteriaProvider(dataProvider, criteriaHelper, partDefinitionProvider);
            return criteriaProvider.GetExpansionSummary(bookName, sheet, coordinate, report.ReportDate);
        }

        /// <summary>
        /// False when the sheet has no report definition. Otherwise true only if a dynamic
        /// expansion hierarchy is defined.
        /// </summary>
        public static bool HasDynamicHierarchies(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var locationDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            return locationDefinition?.HasHierarchiesOfType(ExpansionHierarchyType.Dynamic) ?? false;
        }


        /// <summary>
        /// Cell-only lookup. Row and column definitions are not merged in, unlike
        /// GetCellPropertiesAsync.
        /// </summary>
        private async Task<CoordinateProperties> GetCellCoordinatePropertiesAsync(Sheet sheet, int row, int column)
        {
            var cellAddress = new CellAddress(row, column);
            var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, row, column).ConfigureAwait(false);

            return CoordinateProperties.Create(part, cellAddress, criteriaHelper);
        }
        
        /// <summary>
        /// Shared by the location-based overload. It carries the extended row and column info into
        /// CoordinateParts so the resolver can use group and hierarchy details.
        /// </summary>
        private async Task<CombinedProperties> GetCellPropertiesAsync(Sheet sheet, CellAddress cellAddress, ReportPart rowPart, ExtendedCoordinateCreationInfo rowExtendedInfo, ReportPart columnPart, ExtendedCoordinateCreationInfo columnExtendedInfo, ReportPart cellPart)
        {
            if (rowPart == null && columnPart == null && cellPart == null)
            {
                return null;
            }

            var parts = new CoordinateParts(cellAddress, cellPart, rowPart, rowExtendedInfo, columnPart, columnExtendedInfo);

            return await new CombinedPropertiesResolver(locationManager, bookName, parts, GetSheetCriteria(sheet), UserDefaultCriteria, BookCriteria, report.Suppressions, criteriaHelper).GetCombinedPropertiesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Visits every part in the definition, criteria or not, and flattens each part's criteria
        /// element identities into their types. Duplicates remain here, and callers apply Distinct.
        /// </summary>
        private IEnumerable<ReportElementType> GetReportElementTypesCore(Sheet sheet)
        {
            if (sheet == null)
            {
                return Array.Empty<ReportElementType>();
            }

            var locationDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            if (locationDefinition == null)
            {
                return Array.Empty<ReportElementType>();
            }

            return locationDefinition.GetParts().Select(p => CoordinateProperties.Create(p, LocationHelper.GetCellAddress(p.Location), criteriaHelper))
                                                .SelectMany(c => c.Criteria?.GetElementIdentities(reportContext.DataInstance) ?? Array.Empty<ReportElementIdentity>(), (c, e) => e.ElementType);
        }

        /// <summary>
        /// Null criteria, or a null element set for the data instance, yields an empty sequence.
        /// </summary>
        private IEnumerable<ReportElementType> GetElementTypesFromCriteria(ReportCriteria criteria)
        {
            return criteria?.GetElementSet( reportContext.DataInstance )?.ElementTypes() ?? Array.Empty<ReportElementType>();
        }

        /// <summary>
        /// When filtering is on and the sheet has dynamic hierarchies, dynamic parts and their
        /// descendants are dropped. A dynamic root is kept, carrying hierarchy info, and other
        /// parts pass through unchanged. The lookup dictionary is created per enumeration.
        /// </summary>
        private IEnumerable<CoordinateProperties> FilterParts(Sheet sheet, IEnumerable<ReportPart> parts, bool filterDynamicExpansionCoordinates)
        {
            var hasHierarchies = filterDynamicExpansionCoordinates && HasDynamicHierarchies(sheet);
            var lookup = hasHierarchies ? new Dictionary<Guid, bool>() : null;
            var definition = sheet.GetDefinition<ReportSheetDefinition>();

            foreach (var part in parts)
            {
                ReportPartHierarchyInfo hierarchyInfo = null;
                var cell = LocationHelper.GetCellAddress(part.Location);

                if (hasHierarchies)
                {
                    // Computed only when filtering applies. Parts outside any hierarchy skip the
                    // nested checks and are emitted plainly below.
                    hierarchyInfo = definition.GetHierarchyInfo(part);

                    if (hierarchyInfo.IsPartOfHierarchy)
                    {
                        // In a partial scope, hierarchy parts outside the included locations are
                        // emitted before the dynamic checks, so even a dynamic root or child stays
                        // visible.
                        if ( reportContext.IsPartialScope && !reportContext.IsIncludedHierarchyLocation(cell))
                        {
                            // We want a non-dynamic for viewing but not included for furthering calculations
                            yield return CoordinateProperties.Create(part, cell, criteriaHelper);
                            continue;
                        }

                        // If this is the dynamic hierarchy root, we want to add it to the list so we know what dynamic data slices we want to query for, 
                        // but set as a filter coordinate information (HierarchyLocationType) so it will not be considered for reporting.

                        if (hierarchyInfo.IsDynamicHierarchyRoot)
                        {
                            // Only dynamic roots carry hierarchy info through
                            // ExtendedCoordinateCreationInfo. Every other emitted coordinate has
                            // none.
                            yield return CoordinateProperties.Create(part, cell, criteriaHelper, new ExtendedCoordinateCreationInfo(null, hierarchyInfo));
                            continue;
                        }

                        // For example, a part whose parent is a dynamic root is dropped, and that
                        // parent's flag is stored so a sibling is dropped without another walk.
                        if (IsDynamicOrChildOfDynamic(part, hierarchyInfo))
                        {
                            continue;
                        }
                    }
                }

                yield return CoordinateProperties.Create(part, cell, criteriaHelper);
            }


            // Walks up the parent chain. A dynamic root counts as dynamic, and a part with no parent
            // counts as dynamic only if it is a dynamic root itself. Each parent's result is memoized by Id in lookup, so siblings
            // share a single walk. lookup is never null here because this runs only when
            // hasHierarchies is true.
            bool IsDynamicOrChildOfDynamic(ReportPart part, ReportPartHierarchyInfo hierarchyInfo)
            {
                var parent = definition.GetParent(part);

                if (parent == null || hierarchyInfo.IsDynamicHierarchyRoot)
                {
                    return hierarchyInfo.IsDynamicHierarchyRoot;
                }

                if (lookup.TryGetValue(parent.Id, out var parentFlag))
                {
                    return parentFlag;
                }

                var parentHierarchyInfo = definition.GetHierarchyInfo(parent);

                // Recursion depth equals the part's distance to the top of its hierarchy. A chain
                // that reaches a parentless, non-root part resolves to false.
                parentFlag = IsDynamicOrChildOfDynamic(parent, parentHierarchyInfo);

                lookup[parent.Id] = parentFlag;

                return parentFlag;
            }
        }

        /// <summary>
        /// Mirrors GetParts but yields addresses instead of parts. Rows from the context use column
        /// 0, and columns from the context use row 0.
        /// </summary>
        private IEnumerable<CellAddress> GetCellAddresses(Sheet sheet, LocationInfoIdentity locationInfoIdentity)
        {
            var supportsRows = reportContext?.Rows?.Any() ?? false;
            var supportsColumns = reportContext?.Columns?.Any() ?? false;

            // When the context lists rows, those rows are visited whether or not the sheet defines
            // criteria there.
            if (locationInfoIdentity == LocationInfo.RowLocationInfoIdentity && supportsRows)
            {
                // Special case - get every row definition defined in the context
                foreach (var row in reportContext.Rows)
                {
                    yield return new CellAddress(row, 0);
                }
            }
            else if (locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity && supportsColumns)
            {
                foreach (var column in reportContext.Columns)
                {
                    yield return new CellAddress(0, column);
                }
            }
            else
            {
                var definition = sheet.GetDefinition<ReportSheetDefinition>();

                if (definition != null)
                {
                    foreach (var location in definition.GetParts(locationInfoIdentity).Where(p => p.IsCriteria))
                    {
                        // Cell-targeting parts are narrowed only when the context restricts rows
                        // or columns. If both are restricted, only the row check applies. For
                        // example, with rows {2, 4}, a part at (3, 5) is dropped and one at (4, 9)
                        // is kept.
                        if (location.Location.LocationInfo.TargetIdentity == LocationInfo.CellLocationInfoIdentity && (supportsRows || supportsColumns))
                        {
                            var definedAddress = LocationHelper.GetCellAddress(location.Location);
                            var constrained = supportsRows ? reportContext.ContainsRow(definedAddress.Row) : reportContext.ContainsColumn(definedAddress.Column);

                            if (constrained)
                            {
                                yield return definedAddress;   
                            }
                        }
                        else
                        {
                            yield return LocationHelper.GetCellAddress(location.Location);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Source of criteria parts for the enumerations and HasCriteriaAsync. Context rows or
        /// columns take priority over the sheet definition, and only parts with IsCriteria set are
        /// yielded.
        /// </summary>
        private async IAsyncEnumerable<ReportPart> GetParts(Sheet sheet, LocationInfoIdentity locationInfoIdentity)
        {
            var supportsRows = reportContext?.Rows?.Any() ?? false;
            var supportsColumns = reportContext?.Columns?.Any() ?? false;

            if (locationInfoIdentity == LocationInfo.RowLocationInfoIdentity && supportsRows)
            {
                // Special case - get every row definition defined in the context
                foreach (var row in reportContext.Rows)
                {
                    // One lookup per context row. Rows with no part, or with a non-criteria part,
                    // are skipped.
                    var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, row, 0).ConfigureAwait(false);

                    if (part?.IsCriteria == true)
                    {
                        yield return part;
                    }
                }

            }
            else if (locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity && supportsColumns)
            {
                foreach (var column in reportContext.Columns)
                {
                    // Same per-item filtering as the row case, using column coordinates with row
                    // 0.
                    var part = await partDefinitionProvider.GetPartAsync(bookName, sheet, 0, column).ConfigureAwait(false);

                    if (part?.IsCriteria == true)
                    {
                        yield return part;
                    }
                }
            }
            else
            {
                var definition = sheet.GetDefinition<ReportSheetDefinition>();

                if (definition == null)
                {
                    // A sheet without a report definition yields nothing, so HasCriteriaAsync
                    // reports false for it.
                    yield break;
                }

                foreach (var part in definition.GetParts(locationInfoIdentity).Where(p => p.IsCriteria))
                {
                    // Applies the same narrowing as GetCellAddresses. Parts that do not target a
                    // cell are yielded as-is, and cell parts must fall in a context row, or a
                    // context column when no rows are listed.
                    if (part.Location.LocationInfo.TargetIdentity == LocationInfo.CellLocationInfoIdentity && (supportsRows || supportsColumns))
                    {
                        var definedAddress = LocationHelper.GetCellAddress(part.Location);
                        var constrained = supportsRows ? reportContext.ContainsRow(definedAddress.Row) : reportContext.ContainsColumn(definedAddress.Column);

                        if (constrained)
                        {
                            yield return part;
                        }
                    }
                    else
                    {
                        yield return part;
                    }
                }
            }
        }
    }
}
