/*
 * Builds the value requests that fetch data for one sheet of a report document, plus
 * document-level validation messages. GetSheetValueRequestDataAsync drives the work. It fetches a
 * calendar provider into a field, then builds a main request from sheet defaults, column
 * coordinates and row coordinates. Next come row-override and cell-override requests, then
 * restricted elements, and finally each request is numbered. Everything accumulates in one
 * SheetValueRequestData, which carries defaults, column types, override rows, postponed rows,
 * restricted types and messages. The main request must be built first, because the override
 * builders read the override rows, postponed rows and type sets it records.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Generates <see cref="SheetValueRequestData"/> for each <see cref="Sheet"/> in a <see cref="Document"/>.
    /// </summary>
    public class ReportRequestDataProvider
    {
        /// <summary>
        /// Read once per process and stamped onto every request as the "appVersion" property by
        /// RequestInfo.
        /// </summary>
        private static readonly string appVersion = GeneralUtility.GetApplicationVersion(false);

        /// <summary>
        /// The document supplies its own id, which is stamped on every request, and its report
        /// definition, which is read once in the constructor.
        /// </summary>
        private readonly Document document;
        private readonly ReportDocumentDefinition reportDefinition;
        private readonly ReportElementHelper elementHelper;
        private readonly IInstanceDataAccess session;
        private readonly Guid eventCorrelationId;
        private readonly ITelemetryTracker telemetryTracker;
        private readonly ReportProcessingOptions processingOptions;
        /// <summary>
        /// Cached from the options at construction; a null options object leaves it false, which
        /// turns off every dynamic expansion branch in row processing.
        /// </summary>
        private readonly bool processDynamicExpansions;
        /// <summary>
        /// Not readonly: GetSheetValueRequestDataAsync assigns it only when the sheet has criteria,
        /// before any builder runs. The builders, GetElementCriteria and the calendar message
        /// helpers all read it, so it stays null for a sheet that has no criteria.
        /// </summary>
        private ICalendarProvider calendarProvider;

        #region RequestInfo

        /// <summary>
        /// Pairs one request with its row and column axes. Rows and Columns record the criteria
        /// already placed on each axis, so AddCellRequestCoordinates and AddRequestCoordinate add
        /// an equal criteria object to an axis only once, as decided by ReportElementCriteria
        /// equality.
        /// </summary>
        private sealed class RequestInfo
        {
            #region Instance Members

            public ReportRequest Request { get; }
            public HashSet<ReportElementCriteria> Columns { get; } = [];
            public HashSet<ReportElementCriteria> Rows { get; } = [];
            public ReportAxis RowAxis { get; }
            public ReportAxis ColumnAxis { get; }

            public RequestInfo(
                ReportRequest request,
                Guid correlationId,
                Document document,
                SheetValueRequestData sheetRequestData,
                ValueRequestType requestType)
            {
                var sheet = sheetRequestData.Sheet;

                Request = request;

                // The request kind changes only the order in which the two axes are added: the
                // main request adds the row axis first, while override and rebalanced requests add
                // the column axis first.
                if (requestType == ValueRequestType.Default)
                {
                    RowAxis = Request.AddAxis(sheetRequestData.RowAxisId);
                    ColumnAxis = Request.AddAxis(sheetRequestData.ColumnAxisId);
                }
                else
                {
                    ColumnAxis = Request.AddAxis(sheetRequestData.ColumnAxisId);
                    RowAxis = Request.AddAxis(sheetRequestData.RowAxisId);
                }

                // The "N" format writes each Guid as 32 hex digits without hyphens. The request
                // kind is stored by enum name, for example "RowOverrides", so the kind of each
                // request can be read from its properties.
                Request.RequestProperties.SetProperty("correlationId", correlationId.ToString("N"));
                Request.RequestProperties.SetProperty("containerId", document.Id.ToString("N"));
                Request.RequestProperties.SetProperty("reportId", sheet.Id.ToString("N"));
                Request.RequestProperties.SetProperty("appVersion", appVersion);
                Request.RequestProperties.SetProperty("requestType", requestType.ToString());
            }

            #endregion Instance Members
        }

        #endregion RequestInfo

        /// <summary>
        /// Records which builder produced a request. RequestInfo writes it to the "requestType"
        /// property, and it decides the axis order there.
        /// </summary>
        private enum ValueRequestType
        {
            Default,
            RowOverrides,
            CellOverrides,
            RebalancedCell
        }

        /// <summary>
        /// Creates a new instance of a <see cref="ReportRequestDataProvider"/> with
        /// the specified parameters.
        /// </summary>
        /// <param name="document">
        /// An <see cref="Document"/> (must not have a null reference or an empty set of <see cref="Sheet"/>s).
        /// </param>
        /// <param name="session"></param>
        /// <param name="eventCorrelationId">
        /// A correlation identifier to use for generated <see cref="ReportRequest"/>s (optional).
        /// </param>
        /// <param name="elementHelper"></param>
        /// <param name="processingOptions"></param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when:
        /// <list type="bullet">
        /// <ul>document == <b>null</b></ul>
        /// <ul>session == <b>null</b></ul>
        /// <ul>elementHelper == <b>null</b></ul>
        /// </list>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown when:
        /// <list type="bullet">
        /// <ul><paramref name="document"/> has 0 sheets</ul>
        /// <ul>document does not have a <see cref="ReportDocumentDefinition"/></ul>
        /// </list>
        /// </exception>
        public ReportRequestDataProvider(
            Document document,
            IInstanceDataAccess session,
            ReportElementHelper elementHelper,
            Guid eventCorrelationId,
            ITelemetryTracker telemetryTracker,
            ReportProcessingOptions processingOptions)
        {
            // The checks run in order: document null, then sheet count, then report definition,
            // then session and elementHelper. For example, an empty document with a null session
            // throws ArgumentException, not ArgumentNullException.
            this.document = document ?? throw new ArgumentNullException(nameof(document));

            var sheetCount = this.document.SheetIdentities.Count;
            if (sheetCount == 0)
            {
                throw new ArgumentException("The document must have at least one sheet to process.");
            }

            this.reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (this.reportDefinition == null)
            {
                throw new ArgumentException("The document must have a report definition to process.");
            }

            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.elementHelper = elementHelper ?? throw new ArgumentNullException(nameof(elementHelper));
            this.eventCorrelationId = eventCorrelationId;
            // May be null; it is used only through a null-conditional call when a dynamic root row
            // becomes an override row.
            this.telemetryTracker = telemetryTracker;
            // May be null. Every read goes through ?., and a comparison such as UpdateExpansions
            // == false is then false, so no "not updated" messages are produced.
            this.processingOptions = processingOptions;
            this.processDynamicExpansions = processingOptions?.ProcessDynamicExpansionCoordinates ?? false;
        }

        /// <summary>
        /// Passes null processing options, so dynamic expansions are off and no expansion or group
        /// "not updated" messages are produced.
        /// </summary>
        public ReportRequestDataProvider(
            Document document,
            IInstanceDataAccess session,
            ReportElementHelper elementHelper,
            Guid eventCorrelationId,
            ITelemetryTracker telemetryTracker)
            : this(document, session, elementHelper, eventCorrelationId, telemetryTracker, null)
        { }

        /// <summary>
        /// Generates a <see cref="SheetValueRequestData"/> data for the specified sheet.
        /// </summary>
        /// <param name="sheet">A <see cref="Sheet"/> to use to generate the request data.</param>
        /// <param name="criteriaProvider"></param>
        /// <returns>A <see cref="SheetValueRequestData"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when:
        /// <list type="bullet">
        /// <ul>sheet == <b>null</b></ul>
        /// <ul>criteriaProvider == <b>null</b></ul>
        /// </list>
        /// </exception>
        /// <exception cref="ReportDefinitionException">
        /// Thrown when <list type="bullet">
        /// <ul>The report definition has no rows or columns.</ul>
        /// <ul>An element type collection has an unknown element type.</ul>
        /// </list>
        /// </exception>
        public async Task<SheetValueRequestData> GetSheetValueRequestDataAsync(Sheet sheet, CriteriaProvider criteriaProvider)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNull(criteriaProvider, nameof(criteriaProvider));

            // Computed before anything is fetched, because it both forces zero results to be
            // included and marks the request data as having dynamic expansions.
            var hasDynamicHierarchies = CriteriaProvider.HasDynamicHierarchies(sheet);

            // get up-to-date elements
            var elementResult = this.session.GetElements();

            // ElementsVersion is null when GetElements returns null. IncludeZeroResults is false
            // only when blanks show as zero and there are no dynamic hierarchies. For example,
            // DisplayZeroForBlank true with no hierarchies gives false, and DisplayZeroForBlank
            // true with hierarchies gives true.
            var requestBuildData = new SheetValueRequestData(session.DataInstance, this.reportDefinition.ReportDate, sheet, elementResult?.ElementsVersion)
            {
                IncludeZeroResults = !this.reportDefinition.Options.DisplayZeroForBlank || hasDynamicHierarchies,
                SheetHasCriteria = await criteriaProvider.HasCriteriaAsync(sheet).ConfigureAwait(false),
                HasDynamicExpansions = hasDynamicHierarchies
            };

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // Added only when the options explicitly disable expansion updates and the sheet has
            // hierarchies. It uses row and column 0, so it is not tied to a cell.
            if (this.processingOptions?.UpdateExpansions == false && sheetDefinition.HasHierarchies)
            {
                requestBuildData.Messages.Add(new ReportMessage(
                    Strings.ExpansionsNotUpdatedInSheet,
                    ResultMessageType.Success,
                    sheet.Id, 0, 0));
            }

            // A sheet without criteria gets no value requests at all. The calendar provider must
            // be fetched before the builders run, because every calendar check reads the field.
            // BuildCellOverrideRequests relies on override rows recorded by ProcessRows inside
            // BuildMainRequest, not on BuildRowOverrideRequests. The order of the last two calls
            // therefore only affects the order of the requests and their sequence numbers.
            if (requestBuildData.SheetHasCriteria)
            {
                this.calendarProvider = await session.GetCalendarProviderAsync().ConfigureAwait(false);

                await this.BuildMainRequest(requestBuildData, criteriaProvider, elementResult).ConfigureAwait(false);
                await this.BuildRowOverrideRequests(requestBuildData, criteriaProvider).ConfigureAwait(false);
                await this.BuildCellOverrideRequests(requestBuildData, criteriaProvider).ConfigureAwait(false);
            }

            // Get the restricted element ids and add them to the request data
            await this.AddRestrictedElements(requestBuildData).ConfigureAwait(false);

            // Add sequence tracking property to each request.
            for (var i = 0; i < requestBuildData.ValueRequests.Count; i++)
            {
                var request = requestBuildData.ValueRequests[i];
                request.RequestProperties.SetProperty("sequence", (i + 1).ToString(CultureInfo.InvariantCulture) + "/" + requestBuildData.ValueRequests.Count);
            }

            return requestBuildData;
        }

        /// <summary>
        /// Checks book-level filters and settings without touching any sheet. Guid.Empty is passed
        /// as the sheet id so the resulting messages are not tied to a sheet. The result is a
        /// lazily concatenated sequence that may be empty.
        /// </summary>
        public async Task<IEnumerable<ReportMessage>> ValidateDocumentAsync()
        {
            var filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(CriteriaProvider.GetBookProperties(this.reportDefinition), this.reportDefinition.ReportDate, true)
                .ConfigureAwait(false);

            var warnings = Enumerable.Empty<ReportMessage>();

            if (reportDefinition.Options.EnableUnknownFilters)
            {
                warnings = warnings.Concat(await GetUnknownDefaultElementWarnings(Guid.Empty, filteredElementIdentitySet,
                        Strings.DataRefreshWorkbookFilterUnknownElement)
                    .ConfigureAwait(false));
            }

            // Like the expansion message, this appears only when the options explicitly disable
            // group updates and the definition has groups.
            if (this.processingOptions?.UpdateGroups == false && this.reportDefinition.HasGroups)
            {
                warnings = warnings.Append(new ReportMessage(
                    Strings.ReportGroupsNotUpdatedInBook,
                    ResultMessageType.Success,
                    Guid.Empty, 0, 0));
            }

            return warnings;
        }

        /// <summary>
        /// Creates a <see cref="ReportRequest"/> using the specified parameters.
        /// </summary>
        /// <param name="correlationId"></param>
        /// <param name="requestData"></param>
        /// <returns></returns>
        protected virtual ReportRequest CreateRequest(Guid correlationId, SheetValueRequestData requestData)
        {
            Throw.IfNull(requestData, nameof(requestData));

            return new ReportRequest(correlationId, requestData.Sheet.Name) { ElementsVersion = requestData.ElementsVersion };
        }

        /// <summary>
        /// Builds the sheet's main request. It records the sheet defaults on both the request and
        /// the build data, then adds column coordinates, then row coordinates. Rows that cannot go
        /// on the main request are recorded as override or postponed rows for the later builders.
        /// Finally it adds worksheet filter warnings and checks required element type sets against
        /// the recorded defaults.
        /// </summary>
        private async Task BuildMainRequest(
            SheetValueRequestData requestBuildData,
            CriteriaProvider criteriaProvider,
            ReportElementResult reportElementResult)
        {
            var requestInfo = new RequestInfo(
                this.CreateRequest(this.eventCorrelationId, requestBuildData),
                this.eventCorrelationId,
                this.document,
                requestBuildData,
                ValueRequestType.Default);

            var mainRequest = requestInfo.Request;
            // Only the main request excludes defaults from its result. Override and rebalanced
            // requests leave this flag at its default.
            mainRequest.ExcludeDefaultsInResult = true;
            var axis = requestInfo.RowAxis;
            var columnAxis = requestInfo.ColumnAxis;

            var sheet = requestBuildData.Sheet;

            // Now process the defaults and throw any non-critical messages in the request data.
            var columnNumbers = new List<int>();
            // ProcessColumns fills both lists and ProcessRows reads them, which is one reason
            // columns must be processed before rows.
            var unresolvedDatePartColumns = new List<int>();

            var filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(criteriaProvider.GetDefaultsProperties(sheet), requestBuildData.ReportDate, true)
                .ConfigureAwait(false);

            // Filter-only types are recorded so that later steps skip them when they fill an empty
            // axis from the defaults. AddRebalancedAxesRequest puts them back only as request
            // defaults.
            var filterOnlyTypes = await this.elementHelper.GetFilterOnlyTypesAsync(filteredElementIdentitySet.FilteredIdentities.Select(i => i.ElementType))
                .ConfigureAwait(false);
            requestBuildData.AddFilterOnlyTypes(filterOnlyTypes);

            foreach (var identity in filteredElementIdentitySet.FilteredIdentities)
            {
                // A wrapped identity is replaced by the identity it wraps, so the request and the
                // build data both hold the inner identity.
                var wrappedIdentity = identity;
                if (identity is WrappedReportElementIdentity wrappedReportElementIdentity)
                {
                    wrappedIdentity = wrappedReportElementIdentity.WrappedElementIdentity;
                }

                mainRequest.AddDefault(wrappedIdentity);
                requestBuildData.AddDefault(wrappedIdentity);
            }

            // Columns come first because row processing calls IsColumnType, which depends on the
            // column types recorded here, to decide which rows become override rows.
            await this.ProcessColumns(requestBuildData, criteriaProvider, columnAxis, columnNumbers, unresolvedDatePartColumns)
                .ConfigureAwait(false);

            await this.ProcessRows(requestBuildData, criteriaProvider, axis, columnNumbers, unresolvedDatePartColumns)
                .ConfigureAwait(false);

            // Unknown worksheet filter elements produce info messages only when unknown filters
            // are enabled in the report options.
            if (this.reportDefinition.Options.EnableUnknownFilters)
            {
                var filterMessages = await this.GetUnknownDefaultElementWarnings(
                            requestBuildData.Sheet.Id,
                            await this.elementHelper.GetFilteredElementIdentitiesAsync(criteriaProvider.GetSheetProperties(sheet), requestBuildData.ReportDate, true)
                                .ConfigureAwait(false),
                            Strings.DataRefreshWorksheetFilterUnknownElement).ConfigureAwait(false);

                foreach (var filterMessage in filterMessages)
                {
                    requestBuildData.Messages.Add(filterMessage);
                }
            }

            // The main request is added even if neither axis received a coordinate. Required type
            // sets are checked only after every default has been recorded.
            requestBuildData.AddValueRequest(mainRequest, false, true);
            CheckRequiredElementTypeSets(requestBuildData, reportElementResult);
        }

        /// <summary>
        /// All type names are looked up in one batch. An unknown identity whose type name cannot be
        /// found produces no message, so the result can be shorter than UnknownIdentities. The
        /// message text is used as a format string with the type name as its only argument.
        /// </summary>
        private async Task<IEnumerable<ReportMessage>> GetUnknownDefaultElementWarnings(Guid sheetId, FilteredElementIdentitySet identities, string message)
        {
            var elementTypeNames = await this.elementHelper.GetElementTypeNamesAsync(identities.UnknownIdentities.Select(i => i.ElementType)).ConfigureAwait(false);

            var messages = new List<ReportMessage>();
            foreach (var identity in identities.UnknownIdentities)
            {
                if (elementTypeNames.TryGetResult(identity.ElementType, out var name))
                {
                    messages.Add(new ReportMessage(
                        string.Format(CultureInfo.CurrentCulture, message, name),
                        ResultMessageType.Info,
                        sheetId, 0, 0));
                }
            }

            return messages;
        }

        /// <summary>
        /// A required set counts as satisfied when any one of its types is a default type. For
        /// example, with the set {A, B} and only B among the defaults, nothing is recorded; with
        /// neither A nor B a default, the set is recorded as unsatisfied.
        /// </summary>
        private static void CheckRequiredElementTypeSets(SheetValueRequestData requestBuildData, ReportElementResult elementResult)
        {
            foreach (var requiredElementTypeSet in elementResult.RequiredElementTypeSets)
            {
                if (!requiredElementTypeSet.Types.Any(t => requestBuildData.IsDefaultType(t)))
                {
                    requestBuildData.AddUnsatisfiedRequiredElementTypeSet(requiredElementTypeSet);
                }
            }
        }

        /// <summary>
        /// For each column coordinate, this resolves element identities, reports eliminated
        /// elements and calendar problems, and records the column's element types. Only a column
        /// that lost no element and still has identities goes on the column axis and into
        /// columnNumbers.
        /// </summary>
        private async Task ProcessColumns(SheetValueRequestData requestBuildData, CriteriaProvider criteriaProvider, ReportAxis columnAxis, List<int> columnNumbers, List<int> unresolvedDatePartColumns)
        {
            var sheet = requestBuildData.Sheet;
            var columns = await criteriaProvider.ColumnPropertiesAsync(sheet).ConfigureAwait(false);
            foreach (var column in columns)
            {
                // The third argument tells the resolver whether calendar defaults exist.
                var filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(column, requestBuildData.ReportDate, requestBuildData.HasCalendarDefaults)
                    .ConfigureAwait(false);

                // Only the eliminated flag matters for columns; the severity is discarded.
                var (hasEliminated, _) = await this.HandleEliminatedElements(requestBuildData, filteredElementIdentitySet, column).ConfigureAwait(false);

                // When date parts are excluded and nothing calendar-based resolved, the calendar
                // defaults are used and no calendar warning is raised. Otherwise warnings go at
                // row 0 of this column. A column whose date parts stay unresolved is recorded, so
                // that ProcessRows can warn per row.
                if (!filteredElementIdentitySet.HasResolvedCalendarIdentities && filteredElementIdentitySet.AreDatePartsExcluded)
                {
                    filteredElementIdentitySet.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }
                else
                {
                    CheckUnresolvedCalendarElements(
                        requestBuildData,
                        this.calendarProvider,
                        filteredElementIdentitySet,
                        sheet.Id,
                        0,
                        column.CoordinateAddress.Column);

                    if (filteredElementIdentitySet.HasUnresolvedDateParts && !filteredElementIdentitySet.HasResolvedCalendarIdentities)
                    {
                        unresolvedDatePartColumns.Add(column.CoordinateAddress.Column);
                    }
                }

                // The types are recorded from every identity, including eliminated and unknown
                // ones, and even when the column itself is not kept. Row processing uses them to
                // detect override rows.
                requestBuildData.AddColumnTypes(filteredElementIdentitySet.AllIdentities.Select(i => i.ElementType));

                // A column that lost an element, or that resolved to nothing, gets no coordinate
                // and no number. Rows are then not checked against it for cell-override coverage.
                if (!hasEliminated && filteredElementIdentitySet.FilteredIdentities.Count != 0)
                {
                    columnNumbers.Add(column.CoordinateAddress.Column);

                    var criteria = new ReportElementCriteria(filteredElementIdentitySet.FilteredIdentities);
                    AddRestrictedTypes(requestBuildData, filteredElementIdentitySet.RestrictedTypes);

                    // The tag carries the sheet id and the column's address, so results can be
                    // tied back to the column.
                    criteria.Tag = new LocationTag(sheet.Id, column.CoordinateAddress);
                    columnAxis.AddCoordinate(criteria);
                }
            }
        }

        /// <summary>
        /// Each row coordinate ends in one of five ways. It can be skipped as empty or eliminated,
        /// or recorded as an override row when it uses a column type. It can also be postponed when
        /// all of its kept columns are cell overrides, or skipped when it resolves to nothing.
        /// Otherwise it is added to the row axis, followed by its dynamic expansion when it is a
        /// dynamic root.
        /// </summary>
        private async Task ProcessRows(SheetValueRequestData requestBuildData, CriteriaProvider criteriaProvider, ReportAxis axis, List<int> columnNumbers, List<int> unresolvedCalendarColumns)
        {
            var sheet = requestBuildData.Sheet;

            // Both sets describe cells that carry their own criteria. rowNumberSet gives a quick
            // check per row, and cellAddressSet gives the exact cells.
            var cellAddressSet = new HashSet<CellAddress>();
            var rowNumberSet = new HashSet<int>();
            await GatherCellOverrideLocationData(sheet, criteriaProvider, cellAddressSet, rowNumberSet).ConfigureAwait(false);

            var rows = await criteriaProvider.RowPropertiesAsync(sheet, this.processDynamicExpansions).ConfigureAwait(false);
            foreach (var coordinate in rows)
            {
                // Holds the most severe message type raised for this row. Every update uses a
                // greater-than comparison, so the value relies on the ordering of
                // ResultMessageType.
                var hasEliminated = ResultMessageType.None;
                var hasPostponedRow = false;

                HashSet<EntityIdentity> dynamicHierarchyIdentities = null;
                ReportElementType dynamicHierarchyType = null;

                var filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(
                        coordinate,
                        requestBuildData.ReportDate,
                        requestBuildData.HasCalendarDefaults)
                    .ConfigureAwait(false);

                // For a dynamic root nested inside an expanded hierarchy, unknown identities mean
                // the hierarchy has no members here, so the row is dropped without messages.
                if (this.processDynamicExpansions && coordinate.IsDynamicHierarchyRoot && coordinate.IsExpandedHierarchyDescendant && filteredElementIdentitySet.UnknownIdentities.Count > 0)
                {
                    // This hierarchy is empty in the current context, no processing is needed.
                    continue;
                }

                var (hasExcludedElements, unhandledExcludedElementIdentities) =
                    await this.HandleEliminatedElements(requestBuildData, filteredElementIdentitySet, coordinate).ConfigureAwait(false);

                // Raises the row severity to the highest severity reported for its eliminated
                // elements.
                if (unhandledExcludedElementIdentities > hasEliminated)
                {
                    hasEliminated = unhandledExcludedElementIdentities;
                }

                // As in ProcessColumns, excluded date parts with nothing resolved fall back to the
                // calendar defaults.
                if (!filteredElementIdentitySet.HasResolvedCalendarIdentities && filteredElementIdentitySet.AreDatePartsExcluded)
                {
                    filteredElementIdentitySet.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }

                List<ReportElementType> defaultsTypes = null;

                // Any identity whose type is also a column type turns the row into an override
                // row. The first such identity fixes the type named in the warning, and the ids of
                // all such types form the key of the override group. Default types found on the
                // row are collected separately.
                foreach (var identity in filteredElementIdentitySet.AllIdentities)
                {
                    if (requestBuildData.IsColumnType(identity.ElementType))
                    {
                        hasPostponedRow = true;
                        if (dynamicHierarchyIdentities == null)
                        {
                            dynamicHierarchyIdentities = [];
                            dynamicHierarchyType = identity.ElementType;
                        }

                        dynamicHierarchyIdentities.Add(identity.ElementType.Id);
                    }

                    if (requestBuildData.IsDefaultType(identity.ElementType))
                    {
                        defaultsTypes ??= [];
                        defaultsTypes.Add(identity.ElementType);
                    }
                }

                // An override row never reaches the main request's row axis. Its default types are
                // not recorded as used on a row, and the calendar and cell-override checks below
                // are skipped for it.
                if (hasPostponedRow)
                {
                    requestBuildData.AddOverrideRow(
                        dynamicHierarchyIdentities,
                        coordinate,
                        filteredElementIdentitySet.AllIdentities.Select(i => i.ElementType)
                    );

                    // The warning and telemetry apply only to dynamic roots, because such a row
                    // cannot be expanded once it moves to an override request. Column 0 marks the
                    // whole row.
                    if (this.processDynamicExpansions && coordinate.IsDynamicHierarchyRoot)
                    {
                        var message = string.Format(CultureInfo.CurrentCulture,
                            Strings.RefreshExpandCantFilterNoDataWithRowOverridesMessage, dynamicHierarchyType.Name);

                        requestBuildData.Messages.Add(new ReportMessage(
                            message,
                            ResultMessageType.Warning,
                            sheet.Id,
                            coordinate.CoordinateAddress.Row, 0 // The whole row is invalidated, setting column to 0
                        ));

                        this.telemetryTracker?.TrackTelemetry(
                            new TelemetryFeatureData(
                                DateTime.UtcNow, requestBuildData.Instance.Id.ToString(), CommonStrings.ProductName,
                                dynamicHierarchyType.AnonymizedName, FeatureUse.CantFilterWithRowOverrides.GetDescription()));
                    }

                    continue;
                }

                // Reached only by rows that stay on the main request.
                defaultsTypes?.ForEach(t => requestBuildData.AddDefaultTypeUsedOnRow(t));

                // Calendar messages for a row are placed at column 0.
                var dateIntersectionMessageType = CheckUnresolvedCalendarElements(
                    requestBuildData,
                    this.calendarProvider,
                    filteredElementIdentitySet,
                    sheet.Id,
                    coordinate.CoordinateAddress.Row,
                    0);

                if (dateIntersectionMessageType > hasEliminated)
                {
                    hasEliminated = dateIntersectionMessageType;
                }

                // The && binds tighter than ||. The row is skipped when an element was eliminated,
                // or when it has neither filtered identities nor unresolved date parts. A row with
                // no identities but some unresolved date parts continues so that its warnings are
                // produced.
                if (hasExcludedElements || filteredElementIdentitySet.FilteredIdentities.Count == 0 &&
                    filteredElementIdentitySet.UnresolvedDateParts.Count == 0)
                {
                    continue;
                }

                // Row numbers come from the cell-override scan, so this is true when any cell on
                // the row carries its own criteria.
                var rowHasCellOverrides = rowNumberSet.Contains(coordinate.CoordinateAddress.Row);

                // Each column with unresolved date parts gets a warning on this row, unless this
                // exact cell has a cell override that supplies its own criteria.
                foreach (var column in unresolvedCalendarColumns)
                {
                    //Skip columns which have a cell override on this row. Otherwise, output a warning.
                    if (rowHasCellOverrides && cellAddressSet.Contains(new CellAddress(coordinate.CoordinateAddress.Row, column)))
                    {
                        continue;
                    }

                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshSegmentDateIntersectionMissingYear,
                        ResultMessageType.Warning,
                        sheet.Id,
                        coordinate.CoordinateAddress.Row,
                        column));

                    hasEliminated = ResultMessageType.Warning;
                }

                //Postpone the row when every column of it is covered by a cell override.
                if (filteredElementIdentitySet.HasUnresolvedDateParts || rowHasCellOverrides)
                {
                    hasPostponedRow = true; // It's okay if it was already true.
                    foreach (var column in columnNumbers)
                    {
                        var location = new CellAddress(coordinate.CoordinateAddress.Row, column);
                        if (!cellAddressSet.Contains(location))
                        {
                            hasPostponedRow = false;
                            if (filteredElementIdentitySet.HasUnresolvedDateParts)
                            {
                                requestBuildData.Messages.Add(new ReportMessage(
                                    Strings.DataRefreshSegmentDateIntersectionMissingYear,
                                    ResultMessageType.Warning,
                                    sheet.Id,
                                    location.Row,
                                    location.Column));

                                hasEliminated = ResultMessageType.Warning;
                            }
                        }
                    }

                    // Only rows with cell overrides are recorded as postponed, so
                    // BuildCellOverrideRequests treats every cell on them as an override. A fully
                    // covered row that has no cell overrides is not recorded, and the check below
                    // drops it.
                    if (hasPostponedRow && rowHasCellOverrides)
                    {
                        requestBuildData.AddPostponedRow(coordinate.CoordinateAddress.Row);
                    }
                }

                // A row that got this far only because of unresolved date parts is dropped here,
                // after its warnings were emitted.
                if (filteredElementIdentitySet.FilteredIdentities.Count == 0)
                {
                    continue;
                }

                if (hasPostponedRow)
                {
                    continue;
                }

                // Restricted types are collected only for rows that reach the axis, and the tag
                // ties the criteria back to the row's address.
                var criteria = new ReportElementCriteria(filteredElementIdentitySet.FilteredIdentities);
                AddRestrictedTypes(requestBuildData, filteredElementIdentitySet.RestrictedTypes);

                criteria.Tag = new LocationTag(sheet.Id, coordinate.CoordinateAddress);
                axis.AddCoordinate(criteria);

                // The expansion follows its root's coordinate on the same axis and inherits the
                // root's most severe message type.
                if (this.processDynamicExpansions && coordinate.IsDynamicHierarchyRoot)
                {
                    await this.ProcessExpansion(coordinate, axis, requestBuildData, criteriaProvider, sheet.Id, hasEliminated).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Adds the members of a dynamic expansion below its root row. Elements shared by all
        /// members are resolved once and removed from each member's identities. A member with
        /// nothing left after that removal is skipped. The severity argument only controls the root
        /// warning.
        /// </summary>
        private async Task ProcessExpansion(CoordinateProperties coordinate, ReportAxis axis,
            SheetValueRequestData requestBuildData, CriteriaProvider criteriaProvider, Guid sheetId, ResultMessageType mostSevereMessageType)
        {
            if (!this.processDynamicExpansions)
            {
                return;
            }

            var expansionSummary = criteriaProvider.GetExpansionSummary(requestBuildData.Sheet, coordinate, this.session);

            // A null summary and a non-dynamic expansion both stop here.
            if (expansionSummary?.IsDynamicExpansion != true)
            {
                return;
            }

            // None adds no message; any higher severity is reported once at the root row, with
            // column 0 for the whole row.
            if (mostSevereMessageType > ResultMessageType.None)
            {
                requestBuildData.Messages.Add(
                    new ReportMessage(
                        Strings.DynamicExpansionRootRefreshMessage,
                        mostSevereMessageType,
                        sheetId,
                        coordinate.CoordinateAddress.Row, 0 // The whole row is invalidated, setting column to 0
                    ));
            }

            // Stays null when there are no common elements. Each member then keeps all of its
            // identities and gets an empty common set.
            HashSet<ReportElementIdentity> commonFilteredElements = null;
            if (expansionSummary.CommonElements.Any())
            {
                var commonProperties = CoordinateProperties.Create(
                    new ReportCriteria(requestBuildData.Instance, expansionSummary.CommonElements)
                );
                var commonFilteredIdentities = await this.elementHelper
                    .GetFilteredElementIdentitiesAsync(commonProperties, requestBuildData.ReportDate)
                    .ConfigureAwait(false);
                // Built once as a set, because every expansion member filters against it.
                commonFilteredElements = commonFilteredIdentities.FilteredIdentities.ToHashSet();
            }

            var expansionCoordinates =
                criteriaProvider.GetExpansionCoordinates(this.session, requestBuildData.Sheet, coordinate);

            foreach (var expansionCoordinate in expansionCoordinates)
            {
                var expansionFilteredIdentities = await this.elementHelper
                    .GetFilteredElementIdentitiesAsync(expansionCoordinate, requestBuildData.ReportDate)
                    .ConfigureAwait(false);
                IEnumerable<ReportElementIdentity> expansionFilteredElements = expansionFilteredIdentities.FilteredIdentities;

                if (commonFilteredElements != null)
                {
                    // The filter is lazy: it runs again for Any and for AddExpansionCoordinate.
                    expansionFilteredElements =
                        expansionFilteredElements.Where(e => !commonFilteredElements.Contains(e));
                }

                if (expansionFilteredElements.Any())
                {
                    axis.AddExpansionCoordinate(expansionFilteredElements, commonFilteredElements ?? Enumerable.Empty<ReportElementIdentity>());
                }
            }
        }

        /// <summary>
        /// Records every cell that has its own criteria, both by exact address and by row number,
        /// for ProcessRows' coverage checks.
        /// </summary>
        private static async Task GatherCellOverrideLocationData(
            Sheet sheet, CriteriaProvider criteriaProvider,
            HashSet<CellAddress> cellAddressSet, HashSet<int> rowNumberSet)
        {
            var cells = await criteriaProvider.CellPropertiesAsync(sheet).ConfigureAwait(false);
            foreach (var cell in cells.Select(c => c.CoordinateAddress))
            {
                cellAddressSet.Add(cell);
                rowNumberSet.Add(cell.Row);
            }
        }

        /// <summary>
        /// Groups cells with their own criteria into one request per distinct set of element type
        /// ids. Cells on override rows are skipped because the row-override requests already cover
        /// them. A cell that merely repeats the values its row or column already gives adds
        /// nothing, unless its row is postponed.
        /// </summary>
        private async Task BuildCellOverrideRequests(
            SheetValueRequestData requestBuildData,
            CriteriaProvider criteriaProvider)
        {
            var sheet = requestBuildData.Sheet;
            var idSetToRequestInfoMap = new Dictionary<IdentitySet, RequestInfo>();

            var cells = await criteriaProvider.CellPropertiesAsync(sheet).ConfigureAwait(false);
            foreach (var cellAddress in cells.Select(c => c.CoordinateAddress))
            {
                // The override rows were recorded by ProcessRows during BuildMainRequest.
                if (requestBuildData.IsOverrideRow(cellAddress.Row))
                {
                    continue;
                }

                var cellCombinedProperties =
                    await criteriaProvider.GetCellPropertiesAsync(sheet, cellAddress.Row, cellAddress.Column).ConfigureAwait(false);

                var rowElementCriteria = await this.GetElementCriteria(cellCombinedProperties.RowProperties, requestBuildData).ConfigureAwait(false);
                var columnElementCriteria = await this.GetElementCriteria(cellCombinedProperties.ColumnProperties, requestBuildData).ConfigureAwait(false);
                var cellTypes = new HashSet<EntityIdentity>();
                var cellElementCriteria = await this.GetElementCriteria(cellCombinedProperties.CellProperties, requestBuildData).ConfigureAwait(false);
                var hasCellOverride = false;
                // For each type on the cell, the row is checked first, and the column only when
                // the row lacks that type. The cell counts as an override when its row is
                // postponed, when neither axis has the type, or when the axis values differ. For
                // example, a cell with Account 4000 on a row with Account 4000 adds nothing for
                // that type, while a row with Account 5000 makes it an override.
                foreach (var elementType in cellElementCriteria.ElementTypes)
                {
                    var hasRowOverride = rowElementCriteria?.ContainsType(elementType) ?? false;
                    var hasColumnOverride = !hasRowOverride && (columnElementCriteria?.ContainsType(elementType) ?? false);

                    hasCellOverride = hasCellOverride ||
                        requestBuildData.IsPostponedRow(cellAddress.Row) ||
                        (!hasRowOverride && !hasColumnOverride) ||
                        hasRowOverride && !rowElementCriteria.OfType(elementType).SequenceEqual(
                            cellElementCriteria.OfType(elementType)) ||
                        hasColumnOverride && !columnElementCriteria.OfType(elementType).SequenceEqual(
                            cellElementCriteria.OfType(elementType));

                    // Every cell type joins the key, including types whose values match the row or
                    // column, so the key describes the full set of types on the cell.
                    cellTypes.Add(elementType.Id);
                }

                // A cell whose criteria have no element types is never an override and is skipped
                // here.
                if (!hasCellOverride)
                {
                    continue;
                }

                // Cells with equal type sets share one request through IdentitySet equality. For
                // example, two cells that both override Account and Period share one request,
                // while a third that overrides only Account gets its own.
                var idSet = new IdentitySet(cellTypes);
                if (!idSetToRequestInfoMap.TryGetValue(
                        idSet,
                        out var requestInfo))
                {
                    requestInfo = new RequestInfo(
                        this.CreateRequest(this.eventCorrelationId, requestBuildData),
                        this.eventCorrelationId,
                        this.document,
                        requestBuildData,
                        ValueRequestType.CellOverrides);
                    idSetToRequestInfoMap.Add(idSet, requestInfo);
                }

                await this.BuildCellRequestCriteria(
                    requestBuildData,
                    cellCombinedProperties,
                    rowElementCriteria,
                    cellTypes,
                    requestInfo).ConfigureAwait(false);
            }

            // Requests are added only after every cell has contributed coordinates, in the
            // dictionary's enumeration order.
            foreach (var requestInfo in idSetToRequestInfoMap.Values)
            {
                requestBuildData.AddValueRequest(requestInfo.Request, true);
            }
        }

        /// <summary>
        /// Splits a cell's resolved identities into row and column criteria for its override
        /// request. Date, time and column-type identities go to the column side. Identities whose
        /// type is on the row or among the cell's override types go to the row side, and any others
        /// are left out. A cell with eliminated elements, or with only unresolved calendar
        /// identities, adds nothing.
        /// </summary>
        private async Task BuildCellRequestCriteria(
            SheetValueRequestData requestBuildData,
            CombinedProperties cellProperties,
            ReportElementCriteria rowElementCriteria,
            HashSet<EntityIdentity> cellTypes,
            RequestInfo cellRequestInfo)
        {
            var rowCriteria = new ReportElementIdentityCollection();
            var columnCriteria = new ReportElementIdentityCollection();

            var filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(cellProperties.Properties, requestBuildData.ReportDate)
                .ConfigureAwait(false);

            AddRestrictedTypes(requestBuildData, filteredElementIdentitySet.RestrictedTypes);

            var (hasNoElements, _) =
                await this.HandleEliminatedElements(requestBuildData, filteredElementIdentitySet, cellProperties.Properties).ConfigureAwait(false);

            if (hasNoElements)
            {
                return;
            }

            // Messages are written at the cell's address. The cell continues only if some calendar
            // identity still resolved.
            if (filteredElementIdentitySet.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(
                    requestBuildData,
                    calendarProvider,
                    requestBuildData.Sheet,
                    cellProperties.CellAddress,
                    filteredElementIdentitySet);

                if (!filteredElementIdentitySet.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            var hasDatePart = false;
            foreach (var identity in filteredElementIdentitySet.FilteredIdentities)
            {
                var isDateIdentity = identity.ElementType.KnownElementType == KnownElementType.Date;

                if (isDateIdentity || identity.ElementType.KnownElementType == KnownElementType.Time || requestBuildData.IsColumnType(identity.ElementType))
                {
                    // hasDatePart is true only for Date identities; Time and column-type
                    // identities do not set it.
                    if (!hasDatePart && isDateIdentity)
                    {
                        hasDatePart = true;
                    }

                    columnCriteria.Add(identity);
                    continue;
                }

                if ((rowElementCriteria?.ContainsType(identity.ElementType) ?? false) || cellTypes.Contains(identity.ElementType.Id))
                {
                    rowCriteria.Add(identity);
                }
            }

            // Coordinates are added only when a Date identity was found and
            // FixEmptyCellRequestCriteria reports both axes usable. When it returns false, the
            // cell has been handed to a rebalanced request, or dropped when rebalancing is
            // impossible.
            if (hasDatePart && this.FixEmptyCellRequestCriteria(cellProperties.CellAddress, requestBuildData, rowCriteria, columnCriteria, filteredElementIdentitySet.RestrictedTypes))
            {
                AddCellRequestCoordinates(requestBuildData, cellProperties.CellAddress, cellRequestInfo, rowCriteria, columnCriteria);
            }
        }

        /// <summary>
        /// Fills an empty axis with defaults that are not filter-only and whose type is not on the
        /// other axis. Only the row side is filled when both are empty. The result is true when
        /// neither axis was empty or the fill worked. When the fill leaves the axis empty, the cell
        /// goes to a rebalanced request and the result is false.
        /// </summary>
        private bool FixEmptyCellRequestCriteria(
            CellAddress cellAddress,
            SheetValueRequestData requestBuildData,
            ReportElementIdentityCollection rowCriteria,
            ReportElementIdentityCollection columnCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            ReportElementIdentityCollection potentiallyEmptyCriteria = null;

            // If one axis has no criteria, place the defaults there
            if (rowCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = rowCriteria;
                rowCriteria.AddRange(requestBuildData.Defaults.Where(t => !requestBuildData.IsFilterOnlyType(t.ElementType) && !columnCriteria.Contains(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = columnCriteria;
                columnCriteria.AddRange(requestBuildData.Defaults.Where(t => !requestBuildData.IsFilterOnlyType(t.ElementType) && !rowCriteria.Contains(t.ElementType)));
            }

            // This is true for null (nothing was empty) and for a nonzero count (the fill worked).
            if (potentiallyEmptyCriteria is not { Count: 0 })
            {
                return true;
            }

            AddRebalancedAxesRequest(cellAddress, requestBuildData, columnCriteria, rowCriteria, potentiallyEmptyCriteria, restrictedTypes);

            return false;
        }

        /// <summary>
        /// Adds a cell's row and column criteria to its override request, but only when both are
        /// non-empty. The cell is mapped to the request before duplicates are checked. A cell whose
        /// criteria equal earlier ones is still mapped, but it reuses the existing axis
        /// coordinates.
        /// </summary>
        private static void AddCellRequestCoordinates(
            SheetValueRequestData requestBuildData, CellAddress cellAddress, RequestInfo cellRequestInfo,
            ReportElementIdentityCollection rowCriteria, ReportElementIdentityCollection columnCriteria)
        {
            if (rowCriteria.Count > 0 && columnCriteria.Count > 0)
            {
                var tag = new LocationTag(requestBuildData.Sheet.Id, cellAddress);

                // There are criteria so add it to the request
                var rowCriteriaCopy = new ReportElementCriteria(rowCriteria)
                {
                    Tag = tag
                };

                requestBuildData.AddRequestCell(cellAddress, cellRequestInfo.Request.Id);

                if (cellRequestInfo.Rows.Add(rowCriteriaCopy))
                {
                    cellRequestInfo.RowAxis.AddCoordinate(rowCriteriaCopy);
                }

                var columnCriteriaCopy = new ReportElementCriteria(columnCriteria)
                {
                    Tag = tag
                };

                if (cellRequestInfo.Columns.Add(columnCriteriaCopy))
                {
                    cellRequestInfo.ColumnAxis.AddCoordinate(columnCriteriaCopy);
                }
            }
        }

        /// <summary>
        /// Creates one request for each override row group recorded by ProcessRows. Every cell of
        /// every row in the group is added to it, and each request is added after its group's rows
        /// are done.
        /// </summary>
        private async Task BuildRowOverrideRequests(
            SheetValueRequestData requestBuildData,
            CriteriaProvider criteriaProvider)
        {
            var sheet = requestBuildData.Sheet;

            foreach (var overrideRow in requestBuildData.OverrideRows)
            {
                var requestInfo = new RequestInfo(
                    this.CreateRequest(this.eventCorrelationId, requestBuildData),
                    this.eventCorrelationId,
                    this.document,
                    requestBuildData,
                    ValueRequestType.RowOverrides);

                // When Date or Time is among the group's types, ProcessCellForRowOverrides sends
                // date and time identities to the row axis instead of the column axis.
                var timeIsOverrideType = overrideRow.Value.Types.Any(t => t.KnownElementType is KnownElementType.Date or KnownElementType.Time);

                foreach (var row in overrideRow.Value.Coordinates)
                {
                    var rowElementCriteria = await this.GetElementCriteria(row, requestBuildData).ConfigureAwait(false);

                    // Cells are streamed per row and each is processed in turn.
                    await foreach (var cell in criteriaProvider.CombinedPropertiesAsync(sheet, row.CoordinateAddress.Row))
                    {
                        await this.ProcessCellForRowOverrides(cell, rowElementCriteria, overrideRow, requestBuildData, requestInfo, timeIsOverrideType).ConfigureAwait(false);
                    }
                }

                requestBuildData.AddValueRequest(requestInfo.Request, true);
            }
        }

        /// <summary>
        /// Places one cell of an override row into the group's request. Cell-level criteria are
        /// first checked for eliminated elements, and then the combined properties are resolved.
        /// Identities are assigned in a fixed order: date or time goes by timeIsOverrideType,
        /// override-group types go to rows, and column types go to columns. The rest go to rows
        /// when the row or cell lists them or they are not default types.
        /// </summary>
        private async Task ProcessCellForRowOverrides(CombinedProperties cell, ReportElementCriteria rowElementCriteria, KeyValuePair<IdentitySet, RequestOverrideRowSet> overrideRow, SheetValueRequestData requestBuildData, RequestInfo requestInfo, bool timeIsOverrideType)
        {
            var columnCriteria = new ReportElementIdentityCollection();
            var rowCriteria = new ReportElementIdentityCollection();

            FilteredElementIdentitySet filteredElementIdentitySet;
            // Only cell-level criteria can drop the cell for eliminated elements; the combined set
            // below is not checked for them.
            if (cell.CellProperties != null)
            {
                filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(cell.CellProperties, requestBuildData.ReportDate)
                    .ConfigureAwait(false);

                var (cellHasEliminated, _) =
                    await this.HandleEliminatedElements(requestBuildData, filteredElementIdentitySet, cell.CellProperties).ConfigureAwait(false);

                if (cellHasEliminated)
                {
                    return;
                }
            }

            filteredElementIdentitySet = await this.elementHelper.GetFilteredElementIdentitiesAsync(cell.Properties, requestBuildData.ReportDate)
                .ConfigureAwait(false);

            AddRestrictedTypes(requestBuildData, filteredElementIdentitySet.RestrictedTypes);

            if (filteredElementIdentitySet.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(
                    requestBuildData,
                    calendarProvider,
                    requestBuildData.Sheet,
                    cell.CellAddress, filteredElementIdentitySet);

                if (!filteredElementIdentitySet.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            if (filteredElementIdentitySet.FilteredIdentities.Count == 0)
            {
                return;
            }

            var cellElementCriteria = await this.GetElementCriteria(cell.CellProperties, requestBuildData).ConfigureAwait(false);

            foreach (var identity in filteredElementIdentitySet.FilteredIdentities)
            {
                if (identity.ElementType.KnownElementType is KnownElementType.Date or KnownElementType.Time)
                {
                    var timeCriteria = timeIsOverrideType ? rowCriteria : columnCriteria;
                    timeCriteria.Add(identity);
                    continue;
                }

                if (overrideRow.Key.Identities.Contains(identity.ElementType.Id))
                {
                    rowCriteria.Add(identity);
                    continue;
                }

                if (requestBuildData.IsColumnType(identity.ElementType))
                {
                    columnCriteria.Add(identity);
                    continue;
                }

                // For example, an Entity identity whose type is a default type goes to the row
                // axis only if the row or cell lists that exact identity. Otherwise it is left to
                // the defaults.
                if (rowElementCriteria.Contains(identity) || cellElementCriteria?.Contains(identity) == true || !requestBuildData.IsDefaultType(identity.ElementType))
                {
                    rowCriteria.Add(identity);
                }
            }

            this.AddRowRequestCriteria(requestBuildData, overrideRow.Value, requestInfo, cell, columnCriteria, rowCriteria, filteredElementIdentitySet.RestrictedTypes);
        }

        /// <summary>
        /// Returns null when either the properties or their criteria are missing, and callers treat
        /// null as "no criteria". The same calendar provider fills both calendar parameters.
        /// </summary>
        private async Task<ReportElementCriteria> GetElementCriteria(
            CoordinateProperties coordinateProperties,
            SheetValueRequestData requestBuildData)
        {
            if (coordinateProperties?.Criteria == null)
            {
                return null;
            }

            var elementIdentities =
                await coordinateProperties
                    .GetElementIdentities(
                        requestBuildData.Instance, calendarProvider, calendarProvider,
                        requestBuildData.ReportDate, requestBuildData.HasCalendarDefaults)
                    .ConfigureAwait(false);

            return new ReportElementCriteria(elementIdentities);
        }

        /// <summary>
        /// Balances an empty axis first. If that fails, the cell was already given a rebalanced
        /// request or dropped, and nothing is added here. Otherwise both axes get their coordinates
        /// and the cell is mapped to the request.
        /// </summary>
        private void AddRowRequestCriteria(
            SheetValueRequestData requestBuildData,
            RequestOverrideRowSet requestOverrideRowSet,
            RequestInfo requestInfo,
            CombinedProperties cell,
            ReportElementIdentityCollection columnCriteria,
            ReportElementIdentityCollection rowCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            var sheet = requestBuildData.Sheet;
            if (!this.FixEmptyRowRequestCriteria(cell.CellAddress, requestBuildData, requestOverrideRowSet, columnCriteria, rowCriteria, restrictedTypes))
            {
                return;
            }

            AddRequestCoordinate(requestInfo, columnCriteria, sheet, false, cell.CellAddress.Column);
            AddRequestCoordinate(requestInfo, rowCriteria, sheet, true, cell.CellAddress.Row);

            requestBuildData.AddRequestCell(cell.CellAddress, requestInfo.Request.Id);
        }

        /// <summary>
        /// An empty criteria list adds nothing. A row coordinate is tagged with (row, 0) and a
        /// column coordinate with (0, column); for example, row 7 is tagged (7, 0). Equal criteria
        /// already on the axis are not added again and keep their first tag.
        /// </summary>
        private static void AddRequestCoordinate(
            RequestInfo requestInfo,
            ReportElementIdentityCollection criteria,
            Sheet sheet,
            bool isRow,
            int rowOrColumnIndex)
        {
            if (criteria.Count > 0)
            {
                var coordinateCriteria = new ReportElementCriteria(criteria);
                var criteriaSet = isRow ? requestInfo.Rows : requestInfo.Columns;
                var axis = isRow ? requestInfo.RowAxis : requestInfo.ColumnAxis;

                if (criteriaSet.Add(coordinateCriteria))
                {
                    coordinateCriteria.Tag = new LocationTag(sheet.Id, new CellAddress(isRow ? rowOrColumnIndex : 0, !isRow ? rowOrColumnIndex : 0));
                    axis.AddCoordinate(coordinateCriteria);
                }
            }
        }

        /// <summary>
        /// Works like FixEmptyCellRequestCriteria with row-override rules. A row fill skips
        /// filter-only and column types. A column fill skips filter-only types, the group's
        /// override types and types already on the row. When no such default remains, the row's
        /// date and time identities are moved to the column side instead.
        /// </summary>
        private bool FixEmptyRowRequestCriteria(
            CellAddress cellAddress,
            SheetValueRequestData requestBuildData,
            RequestOverrideRowSet requestOverrideRowSet,
            ReportElementIdentityCollection columnCriteria,
            ReportElementIdentityCollection rowCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            ReportElementIdentityCollection potentiallyEmptyCriteria = null;

            // If one axis has no criteria, place the defaults there
            if (rowCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = rowCriteria;
                rowCriteria.AddRange(requestBuildData.Defaults.Where(t => !requestBuildData.IsFilterOnlyType(t.ElementType) && !requestBuildData.IsColumnType(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                potentiallyEmptyCriteria = columnCriteria;
                var otherCriteria = requestBuildData.Defaults.Where(t => !requestBuildData.IsFilterOnlyType(t.ElementType) && !requestOverrideRowSet.Types.Contains(t.ElementType) &&
                                                                         !rowCriteria.Contains(t.ElementType));
                // The Where is lazy and runs again at AddRange. The materialized date and time
                // list is therefore built before those identities are removed from the row.
                if (otherCriteria.IsNullOrEmpty())
                {
                    otherCriteria = [.. rowCriteria.Where(identity => identity.ElementType.KnownElementType is KnownElementType.Date or KnownElementType.Time)];
                    foreach (var datePartIdentity in otherCriteria)
                    {
                        rowCriteria.Remove(datePartIdentity);
                    }
                }
                columnCriteria.AddRange(otherCriteria);
            }

            if (potentiallyEmptyCriteria is not { Count: 0 })
            {
                return true;
            }

            AddRebalancedAxesRequest(cellAddress, requestBuildData, columnCriteria, rowCriteria, potentiallyEmptyCriteria, restrictedTypes);

            return false;
        }

        /// <summary>
        /// Gives a cell its own request when balancing left one axis empty. Default-typed
        /// identities leave the non-empty axis and move to the empty one. The remaining
        /// non-filter-only defaults of other types join them, and filter-only defaults become
        /// request defaults. The remaining criteria always go on the column axis and the moved ones
        /// on the row axis.
        /// </summary>
        private void AddRebalancedAxesRequest(
            CellAddress cellAddress, SheetValueRequestData requestBuildData,
            ReportElementIdentityCollection columnCriteria,
            ReportElementIdentityCollection rowCriteria, ReportElementIdentityCollection potentiallyEmptyCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            // At least one type in both criteria is empty
            // To fix this, move the default types from the other axis (and the remaining defaults) to the empty axis and make an independent request
            var rebalancedRequestInfo = new RequestInfo(
                this.CreateRequest(this.eventCorrelationId, requestBuildData),
                this.eventCorrelationId,
                this.document,
                requestBuildData,
                ValueRequestType.RebalancedCell);

            var mainRequest = rebalancedRequestInfo.Request;

            var reverseCriteria = rowCriteria == potentiallyEmptyCriteria ? columnCriteria : rowCriteria;

            // For example, take an empty row and a column with Account 4000 and Period Jan, where
            // Period is a default type. The defaults are Period Dec, Entity E1 and a filter-only
            // Scenario. Period Jan moves together with Entity E1, Account 4000 stays, and Scenario
            // becomes a default.
            var identitiesToRemove = reverseCriteria.Where(i => requestBuildData.IsDefaultType(i.ElementType)).ToList();
            var defaultIdentitiesToMove = identitiesToRemove.Union(requestBuildData.Defaults.Where(d =>
                !requestBuildData.IsFilterOnlyType(d.ElementType) &&
                !identitiesToRemove.Any(i => i.ElementType.Equals(d.ElementType)))).ToList();

            foreach (var identityType in identitiesToRemove.Select(i => i.ElementType))
            {
                reverseCriteria.Remove(identityType);
            }

            // If only default types were on the non-empty axis, nothing is left to place against
            // them. No request is then added and the cell is not mapped.
            if (reverseCriteria.IsNullOrEmpty())
            {
                return;
            }

            potentiallyEmptyCriteria.AddRange(defaultIdentitiesToMove);

            rebalancedRequestInfo.ColumnAxis.AddCoordinate(reverseCriteria);
            rebalancedRequestInfo.RowAxis.AddCoordinate(potentiallyEmptyCriteria);

            foreach (var identity in requestBuildData.Defaults.Where(d => requestBuildData.IsFilterOnlyType(d.ElementType)))
            {
                mainRequest.AddDefault(identity);
            }

            AddRestrictedTypes(requestBuildData, restrictedTypes);

            // Added like the main request, not like the override requests, and the cell is mapped
            // straight to this request's id.
            requestBuildData.AddValueRequest(mainRequest, false);

            requestBuildData.AddRequestCell(cellAddress, mainRequest.Id);
        }

        /// <summary>
        /// Adds a message for each restricted or unknown element.
        /// </summary>
        /// <param name="requestBuildData"></param>
        /// <param name="identitySet"></param>
        /// <param name="properties">
        /// The properties from which the filtered identity set was derived.
        /// </param>
        /// <returns>Whether there were any eliminated elements, and the most severe message type added.</returns>
        private async Task<(bool hasEliminated, ResultMessageType unhandled)> HandleEliminatedElements(
            SheetValueRequestData requestBuildData,
            FilteredElementIdentitySet identitySet,
            CoordinateProperties properties)
        {
            var hasEliminated = false;
            var unhandled = ResultMessageType.None;
            foreach (var identity in identitySet.UnknownIdentities)
            {
                var pass = identitySet.FilteredIdentities.Contains(identity.ElementType);
                hasEliminated |= !pass;

                var messageType = pass ? ResultMessageType.Info : ResultMessageType.Warning;
                if (messageType > unhandled)
                {
                    unhandled = messageType;
                }

                requestBuildData.Messages.Add(new ReportMessage(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.DataRefreshRestrictedOrUnknownElementExcluded,
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                        await this.elementHelper.GetElementTypeNameAsync(identity.ElementType).ConfigureAwait(false)),
#pragma warning restore VSTHRD103 // Call async methods when in an async method
                    messageType,
                    requestBuildData.Sheet.Id,
                    properties.CoordinateAddress.Row,
                    properties.CoordinateAddress.Column
                ));
            }

            return (hasEliminated, unhandled);
        }

        /// <summary>
        /// Adds at most one message. Unknown date parts are checked before unknown relative
        /// calendar identities, and a missing duration type is reported in place of the more
        /// specific text. The severity is Info when some calendar identity resolved and Warning
        /// otherwise. That severity is returned, or None when nothing was reported.
        /// </summary>
        private static ResultMessageType CheckUnresolvedCalendarElements(
            SheetValueRequestData requestBuildData,
            ICalendarProvider calendarProvider,
            FilteredElementIdentitySet identitySet,
            Guid sheetKey,
            int row,
            int column)
        {
            var messageType = identitySet.HasResolvedCalendarIdentities
                ? ResultMessageType.Info
                : ResultMessageType.Warning;

            if (identitySet.HasUnknownDateParts)
            {
                if (identitySet.UnknownDateParts.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshUnknownDurationType,
                        messageType,
                        sheetKey,
                        row,
                        column
                    ));
                }
                else
                {
                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshUnknownDatePart,
                        messageType,
                        sheetKey,
                        row,
                        column
                    ));
                }

                return messageType;
            }

            if (identitySet.HasUnknownRelativeCalendarIdentities)
            {
                if (identitySet.UnknownRelativeCalendarIdentities.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshUnknownDurationType,
                        messageType,
                        sheetKey,
                        row,
                        column
                    ));
                }
                else
                {
                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshUnresolvedRelativeCalendarElement,
                        messageType,
                        sheetKey,
                        row,
                        column
                    ));
                }

                return messageType;
            }

            return ResultMessageType.None;
        }

        /// <summary>
        /// Adds the standard unknown-calendar message at the cell, then one warning for unresolved
        /// date parts. The "missing year" text is chosen when none of the unresolved parts uses its
        /// calendar's year duration. Otherwise the text says the intersection does not resolve.
        /// </summary>
        private static void AddUnresolvedCalendarMessages(
            SheetValueRequestData requestBuildData,
            ICalendarProvider calendarProvider,
            Sheet sheet,
            CellAddress cellAddress,
            FilteredElementIdentitySet identitySet)
        {
            CheckUnresolvedCalendarElements(
                requestBuildData,
                calendarProvider,
                identitySet,
                sheet.Id,
                cellAddress.Row,
                cellAddress.Column);

            if (identitySet.HasUnresolvedDateParts)
            {
                string message;
                if (!identitySet.UnresolvedDateParts.Any(dp =>
                        dp.DurationTypeId == (calendarProvider.GetCalendar(dp.CalendarId).YearDuration?.Id ?? "0")))
                {
                    message = Strings.DataRefreshSegmentDateIntersectionMissingYear;
                }
                else
                {
                    message = Strings.DataRefreshSegmentDateIntersectionDoesntResolve;
                }

                requestBuildData.Messages.Add(new ReportMessage(
                    message,
                    ResultMessageType.Warning,
                    sheet.Id,
                    cellAddress.Row,
                    cellAddress.Column));
            }
        }

        /// <summary>
        /// Restricted types accumulate across all builders, and AddRestrictedElements resolves them
        /// once at the end.
        /// </summary>
        private static void AddRestrictedTypes(SheetValueRequestData requestBuildData, IEnumerable<ReportElementType> restrictedTypes)
        {
            foreach (var restrictedType in restrictedTypes)
            {
                requestBuildData.AddRestrictedType(restrictedType);
            }
        }

        /// <summary>
        /// Resolves the restricted types collected during building into element ids in one call,
        /// after all requests are built.
        /// </summary>
        private async Task AddRestrictedElements(SheetValueRequestData requestBuildData)
        {
            // Get the restricted element ids and add them to the request data
            var restrictedElementResults = await this.elementHelper.GetRestrictedElementsAsync(requestBuildData.RestrictedTypes).ConfigureAwait(false);
            requestBuildData.AddRestrictedElements(
                restrictedElementResults.Select(r => r.Id));
        }
    }
}
