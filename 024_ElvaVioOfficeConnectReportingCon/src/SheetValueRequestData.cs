using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Encapsulates the conversion of <see cref="ReportCellInfo"/> to and from <see cref="ReportRequest"/> so the Controller
    /// can be used with our Service APIs which deal in ReportRequests.
    /// </summary>
    public class SheetValueRequestData : ISheetRequestValueProcessingData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetValueRequestData"/> class.
        /// </summary>
        /// <param name="instance">The data instance.</param>
        /// <param name="reportDate">The report date.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="elementsVersion">The element version as used to initialize request.</param>
        public SheetValueRequestData(DataInstance instance, DateTime reportDate, Sheet sheet, Identity elementsVersion)
        {
            this.Instance = instance;
            this.ReportDate = reportDate;
            this.Sheet = sheet;
            this.ElementsVersion = elementsVersion;
        }

        /// <summary>
        /// Gets the messages.
        /// </summary>
        public Collection<ReportMessage> Messages { get; } = new Collection<ReportMessage>();

        /// <summary>
        /// Gets the elements added to value requests as defaults.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Defaults => this.defaults;

        #region ISheetValueProcessingData overrides

        /// <summary>
        /// Add element to be added to all value requests as a 'default'.
        /// </summary>
        /// <param name="identity">Element Identity.</param>
        public void AddDefault(ReportElementIdentity identity)
        {
            Throw.IfNull(identity, nameof(identity));
            this.defaults.Add(identity);
            // Defaults are kept in a set, so re-adding an equal identity has no effect. The type
            // set feeds IsDefaultType and DefaultTypesOnColumns.
            this.defaultTypes.Add(identity.ElementType);

            // Calendar defaults are also kept in a list that is created only when the first one
            // arrives. A null list reads as "no calendar defaults" in HasCalendarDefaults and
            // CalendarDefaults.
            if (identity.ElementType.KnownElementType == KnownElementType.Calendar)
            {
                if (this.calendarDefaults == null)
                {
                    this.calendarDefaults = new List<ReportElementIdentity>();
                }

                // This list does not deduplicate, so an equal calendar identity added twice
                // appears twice here.
                this.calendarDefaults.Add(identity);
            }
        }

        /// <summary>
        /// Add a restriced type.
        /// </summary>
        /// <param name="elementType">Rstricted element type.</param>
        /// <exception cref="ArgumentNullException">Thrown if  elementType is null.</exception>
        public void AddRestrictedType(ReportElementType elementType)
        {
            if (elementType is null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            this.restrictedTypes.Add(elementType);
        }

        /// <summary>
        /// Add restricted elements to be overridden in every sheet.
        /// </summary>
        /// <param name="elementIds">Element Identiies of <see cref="ReportElement"/>s to be overridden.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elementIds"/> is null.</exception>
        /// <remarks>
        /// <para>
        /// Note this is different from restricted type because these elements will be used as defaults to
        /// calculate all results, while elements of restricted types are stripped out of each request and then
        /// replaced for all results after report is complete.
        /// </para>
        /// </remarks>
        public void AddRestrictedElements(IEnumerable<ReportElementIdentity> elementIds)
        {
            Throw.IfNull(elementIds, nameof(elementIds));
            // Kept as a list, so duplicates are preserved, and each one is added to every request
            // when ValueRequests is built.
            this.restrictedElements.AddRange(elementIds);
        }

        /// <summary>
        /// Adds filter only types.
        /// </summary>
        /// <param name="elementTypes">Element types that appear on a row or column are only used for filing purposes.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elementTypes"/> is null.</exception>
        public void AddFilterOnlyTypes(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, nameof(elementTypes));
            // A set union, so repeated types are ignored. Filter-only status is sheet-wide and
            // never removed.
            this.filterOnlyTypes.UnionWith(elementTypes);
        }

        /// <summary>
        /// Determines whether the specified element type is a filter only type using synchronous rules.
        /// </summary>
        /// <param name="elementType">Element type to evaluate.</param>
        /// <returns>True if the specified element type is a filter only type otherwise, false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="elementType"/> is null.</exception>
        public bool IsFilterOnlyType(ReportElementType elementType)
        {
            Throw.IfNull(elementType, nameof(elementType));
            return this.filterOnlyTypes.Contains(elementType);
        }

        /// <summary>
        /// Adds a postponed row.
        /// </summary>
        /// <param name="row">Row number of a row with post poned calculation.</param>
        public void AddPostponedRow(int row)
        {
            this.postponedRows.Add(row);
        }

        /// <summary>
        /// Add element types used on any column to be applied to all value requests.
        /// </summary>
        /// <param name="types">Element types.</param>
        public void AddColumnTypes(IEnumerable<ReportElementType> types)
        {
            Throw.IfNull(types, nameof(types));

            foreach (ReportElementType type in types)
            {
                this.columnTypes.Add(type);
                // The flags record whether any column uses a calendar or context type.
                // IsColumnType uses them to treat the related type as a column type too.
                if (!this.isCalendarOnColumn && (type.KnownElementType == KnownElementType.Calendar))
                {
                    this.isCalendarOnColumn = true;
                }

                if (!this.isContextOnColumn && (type.KnownElementType == KnownElementType.Context))
                {
                    this.isContextOnColumn = true;
                }
            }
        }

        /// <summary>
        /// Checks whether specified the element type is used as a column element.
        /// </summary>
        /// <param name="type">Element type.</param>
        /// <returns>True if the specified type is column type. False otherwise.</returns>
        public bool IsColumnType(ReportElementType type)
        {
            Throw.IfNull(type, nameof(type));

            // A type counts as a column type if it is listed directly. A calendar type also counts
            // when a calendar or context type is on a column. A context type also counts only when
            // a calendar type is on a column.
            if (this.columnTypes.Contains(type)
                || (type.KnownElementType == KnownElementType.Calendar && (this.isCalendarOnColumn || this.isContextOnColumn))
                || (type.KnownElementType == KnownElementType.Context && this.isCalendarOnColumn))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add request to be calculated.
        /// </summary>
        /// <param name="request">Report Request.</param>
        /// <param name="addDefaults">Flag defining whether defaults should be added to the request.</param>
        public void AddValueRequest(ReportRequest request, bool addDefaults)
        {
            // This overload never marks the request as the main one.
            this.AddValueRequest(request, addDefaults, false);
        }

        /// <summary>
        /// Add request to be calculated.
        /// </summary>
        /// <param name="request">Report Request.</param>
        /// <param name="addDefaults">Flag defining whether defaults should be added to the request.</param>
        /// <param name="isMainRequest">Flag indicating whether this request is the main one.</param>
        /// <exception cref="InvalidOperationException">When addint several main requests.</exception>
        public void AddValueRequest(ReportRequest request, bool addDefaults, bool isMainRequest)
        {
            Throw.IfNull(request, nameof(request));

            // Skip add request if there are no coordinates
            if (!request.Axes.All(a => a.Coordinates.Any()))
            {
                return;
            }

            // The main-request check comes before storing. When it throws, the request is not
            // added and the existing main id is kept.
            if (isMainRequest)
            {
                if (this.MainRequestId != Guid.Empty)
                {
                    throw new InvalidOperationException("Only one main request can be added.");
                }

                this.MainRequestId = request.Id;
            }

            // Requests are kept with their defaults flag, and the built collection is cleared so
            // the next read of ValueRequests rebuilds it including this request.
            this.requestData.Add((request, addDefaults));
            this.valueRequests = null;
        }

        /// <summary>
        /// Gets all requests using indexes.
        /// </summary>
        public Collection<ReportRequest> ValueRequests
        {
            get
            {
                // Build requests
                if (valueRequests == null)
                {
                    this.valueRequests = new Collection<ReportRequest>();
                    foreach ((ReportRequest, bool) rd in this.requestData)
                    {
                        ReportRequest request = rd.Item1;
                        bool addDefaults = rd.Item2;
                        if (addDefaults)
                        {
                            // Defaults present at build time are added only to requests flagged
                            // for defaults. Defaults added after a build reach existing requests
                            // only if the collection is rebuilt.
                            foreach (var reportDefaultElementId in Defaults)
                            {
                                request.AddDefault(reportDefaultElementId);
                            }
                        }

                        // Every request gets the same restricted types and restricted elements,
                        // whatever its defaults flag.
                        request.SetRestrictedTypes(this.restrictedTypes);

                        foreach (ReportElementIdentity restrictedElement in restrictedElements)
                        {
                            // Restricted elements are added after the ordinary defaults, through
                            // the AddDefault overload that takes a flag.
                            request.AddDefault(restrictedElement, true);
                        }

                        this.valueRequests.Add(request);
                    }
                }

                return this.valueRequests;
            }
        }

        #endregion

        #region Public interface

        internal IEnumerable<KeyValuePair<IdentitySet, RequestOverrideRowSet>> OverrideRows => this.overrideRows;

        /// <summary>Used to find the corresponding request for each cell.</summary>
        /// <remarks>This is used by the Nested Request handling which needs to know which cells correspond to each request
        /// because it is cell specific. The Request Id in the ReportResult can be used, but it would have to be copied and
        /// we dont' want that complexity in the normal calculation pipeline. This is more local to its use in nested request
        /// handling. This lazy retrieval make it efficient.</remarks>
        public IDictionary<CellAddress, Guid>? CellRequestLookup => this.cellRequestLookup.IsValueCreated ? this.cellRequestLookup.Value : null;

        #region Public methods

        /// <summary>
        /// Add an override row (exceptions to the defaults).
        /// </summary>
        /// <param name="identities">Dimensional element identities.</param>
        /// <param name="rowProperties">Coordinate properties for the row.</param>
        /// <param name="elementTypes">Element types.</param>
        public void AddOverrideRow(HashSet<EntityIdentity> identities, CoordinateProperties rowProperties, IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(rowProperties, nameof(rowProperties));

            // Rows whose identity sets are equal share one entry, which collects all their
            // coordinates and the union of their types.
            IdentitySet key = new IdentitySet(identities);
            RequestOverrideRowSet overrideRow;
            if (!this.overrideRows.TryGetValue(key, out overrideRow))
            {
                overrideRow = new RequestOverrideRowSet();
                this.overrideRows.Add(key, overrideRow);
            }

            overrideRow.Coordinates.Add(rowProperties);
            overrideRow.Types.UnionWith(elementTypes);
            // Row numbers are tracked separately so IsOverrideRow is a direct set lookup without
            // scanning the entries.
            this.overrideRowNumbers.Add(rowProperties.CoordinateAddress.Row);
        }

        /// <summary>
        /// Determines whether type is used as a default.
        /// </summary>
        /// <param name="type">Element type.</param>
        /// <returns>True if the specified type is used as a default. False otherwise.</returns>
        public bool IsDefaultType(ReportElementType type)
        {
            return this.defaultTypes.Contains(type);
        }

        /// <summary>
        /// Determines whether row is a post poned row.
        /// </summary>
        /// <param name="row">Row number.</param>
        /// <returns>True if the specified row is a post poned row. False otherwise.</returns>
        public bool IsPostponedRow(int row)
        {
            return this.postponedRows.Contains(row);
        }

        /// <summary>
        /// Determines whether the row is an override row (using defaults as exceptions to the defaults).
        /// </summary>
        /// <param name="rowNumber">Row number.</param>
        /// <returns>True if the specified row is a post override row. False otherwise.</returns>
        public bool IsOverrideRow(int rowNumber)
        {
            return this.overrideRowNumbers.Contains(rowNumber);
        }

        /// <summary>
        /// Records element types used on rows.
        /// </summary>
        /// <param name="type">Element type.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="type"/> is null.</exception>
        public void AddDefaultTypeUsedOnRow(ReportElementType type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (this.defaultTypesOnRows == null)
            {
                // Created on first use; DefaultTypesOnRows reads null as empty.
                this.defaultTypesOnRows = new HashSet<ReportElementType>();
            }

            this.defaultTypesOnRows.Add(type);
        }

        /// <summary>
        /// Associates the cell with the corresponding request for post-processing.
        /// </summary>
        /// <param name="cellAddress">A CellAddress for the cell associated with the request.</param>
        /// <param name="requestId">The <see cref="ReportRequest"/> used to calculate the result located at this cell.</param>
        public void AddRequestCell(CellAddress cellAddress, Guid requestId)
        {
            // Dictionary.Add throws ArgumentException if the same cell is mapped twice. Each cell
            // belongs to exactly one request.
            this.cellRequestLookup.Value.Add(cellAddress, requestId);
        }

        #endregion

        #endregion

        #region Private state and behavior

        private readonly HashSet<ReportElementType> columnTypes = new HashSet<ReportElementType>();
        private readonly Dictionary<IdentitySet, RequestOverrideRowSet> overrideRows = new Dictionary<IdentitySet, RequestOverrideRowSet>();
        private readonly HashSet<ReportElementType> defaultTypes = new HashSet<ReportElementType>();
        private readonly HashSet<int> overrideRowNumbers = new HashSet<int>();
        private readonly HashSet<ReportElementIdentity> defaults = new HashSet<ReportElementIdentity>();
        private readonly HashSet<ReportElementType> restrictedTypes = new HashSet<ReportElementType>();
        private readonly HashSet<int> postponedRows = new HashSet<int>();
        private readonly List<(ReportRequest, bool)> requestData = new List<(ReportRequest, bool)>();
        /// <summary>
        /// The Lazy is created without a factory, so it uses the default constructor of the
        /// dictionary on first access.
        /// </summary>
        private readonly Lazy<Dictionary<CellAddress, Guid>> cellRequestLookup = new Lazy<Dictionary<CellAddress, Guid>>();
        private readonly List<RequiredElementTypeSet> unsatisfiedRequiredElementTypeSets = new List<RequiredElementTypeSet>();

        // Element types that are filter-only on the same sheet.
        private readonly HashSet<ReportElementType> filterOnlyTypes = new HashSet<ReportElementType>();

        // Restricted elements that are used as defaults.
        // Used to track restricted elements when they are used in the sheet.
        private readonly List<ReportElementIdentity> restrictedElements = new List<ReportElementIdentity>();
        private bool isContextOnColumn;
        private bool isCalendarOnColumn;
        private List<ReportElementIdentity>? calendarDefaults;
        private Collection<ReportRequest>? valueRequests;
        private HashSet<ReportElementType>? defaultTypesOnRows;
        private IEnumerable<ReportElementType>? defaultTypesOnColumns;
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to include the zero results.
        /// </summary>
        public bool IncludeZeroResults { get; set; }

        /// <summary>
        /// Gets a value indicating whether there are calendar defaults on this sheet.
        /// </summary>
        public bool HasCalendarDefaults
        {
            get
            {
                // A null list gives null > 0, which is false.
                return this.calendarDefaults?.Count > 0;
            }
        }

        /// <summary>
        /// Gets calendar defaults if any.
        /// </summary>
        public IEnumerable<ReportElementIdentity> CalendarDefaults
        {
            get
            {
                return this.calendarDefaults ?? Enumerable.Empty<ReportElementIdentity>();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sheet has criteria.
        /// </summary>
        public bool SheetHasCriteria { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sheet has dynamic expansions.
        /// </summary>
        public bool HasDynamicExpansions { get; set; }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public DataInstance Instance { get; }

        /// <summary>
        /// Gets the report date.
        /// </summary>
        public DateTime ReportDate { get; }

        /// <summary>
        /// Gets the sheet.
        /// </summary>
        public Sheet Sheet { get; }

        /// <summary>
        /// Gets the element version.
        /// </summary>
        public Identity ElementsVersion { get; }

        /// <summary>
        /// Gets a value indicating whether this sheet is processed or it is just getting wiped because no resources were provided for reporting.
        /// </summary>
        public bool IsRequiredForPostRequestProcessing
        {
            get
            {
                // Post-request processing is needed in three cases: when no main request was set,
                // when there is more than one request, or when the sheet has dynamic expansions
                // with default types on rows or columns.
                return this.MainRequestId == Guid.Empty || requestData.Count > 1 || (this.HasDynamicExpansions && (this.DefaultTypesOnRows.Any() || this.DefaultTypesOnColumns.Any()));
            }
        }

        /// <summary>
        /// Gets the default types on rows.
        /// </summary>
        public IEnumerable<ReportElementType> DefaultTypesOnRows
        {
            get { return this.defaultTypesOnRows ?? Enumerable.Empty<ReportElementType>(); }
        }

        /// <summary>
        /// Gets default types on Columns.
        /// </summary>
        public IEnumerable<ReportElementType> DefaultTypesOnColumns
        {
            get
            {
                if (this.defaultTypesOnColumns == null)
                {
                    // Intersect is deferred. The cached query is re-evaluated on each enumeration,
                    // so it reflects column and default types added after the first read.
                    this.defaultTypesOnColumns = this.columnTypes.Intersect(this.defaultTypes);
                }

                return this.defaultTypesOnColumns;
            }
        }

        /// <summary>
        /// Gets main request id. Main request is the one that can be generated even if defaults are missing.
        /// </summary>
        public Guid MainRequestId { get; private set; } = Guid.Empty;

        /// <summary>
        /// Gets the required element type sets unsatisfied by the report.
        /// </summary>
        public IEnumerable<RequiredElementTypeSet> UnsatisfiedRequiredElementTypeSets { get => this.unsatisfiedRequiredElementTypeSets; }

        /// <summary>
        /// Gets the required axis id for the row axis.
        /// </summary>
        public int RowAxisId { get => 1; }

        /// <summary>
        /// Gets the required axis id for the column axis.
        /// </summary>
        public int ColumnAxisId { get => 2; }

        /// <summary>
        /// Adds an unsatisfied required element type set to unsatisfied type sets.
        /// </summary>
        /// <param name="typeSet">Unsatisfied required element type set.</param>
        public void AddUnsatisfiedRequiredElementTypeSet(RequiredElementTypeSet typeSet) => this.unsatisfiedRequiredElementTypeSets.Add(typeSet ?? throw new ArgumentNullException(nameof(typeSet)));

        /// <inheritdoc cref="ISheetRequestValueProcessingData.RestrictedTypes"/>
        public IEnumerable<ReportElementType> RestrictedTypes => this.restrictedTypes;

        /// <inheritdoc cref="ISheetRequestValueProcessingData.GetRestrictedTypeDefaults"/>
        public IEnumerable<ReportElementIdentity> GetRestrictedTypeDefaults() => this.restrictedElements;
    }

    /// <summary>
    /// Represents a row set that is overriden by default provided for the request.
    /// </summary>
    internal class RequestOverrideRowSet
    {
        public Collection<CoordinateProperties> Coordinates { get; } = new Collection<CoordinateProperties>();
        public HashSet<ReportElementType> Types { get; } = new HashSet<ReportElementType>();
    }
}
