/*
 * Turns a report document's sheet criteria into the value requests sent for data, along with the
 * warnings and failures found while resolving that criteria. For one sheet, BuildMainRequest
 * resolves the sheet defaults, column coordinates and row coordinates into a main request. While
 * doing so it records in the shared SheetValueRequestData which rows are row overrides, which rows
 * are postponed to cell requests, and which types are column or default types.
 * BuildRowOverrideRequests and then BuildCellOverrideRequests read that recorded state, so the
 * three steps must run in that order. Cell criteria that would leave an axis empty are filled from
 * defaults or moved into a separate rebalanced request, and every request is stamped with
 * identifying properties and a sequence number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Holds the document, its report definition and the session services for the provider's
    /// lifetime. Each call to GetSheetValueRequestData builds a new SheetValueRequestData, and that
    /// object is the only state passed between the build steps of that call.
    /// </summary>
    internal class ValueRequestDataProvider
    {
        /// <summary>
        /// Read once, when the type is first used, and copied into the appVersion property of every
        /// request that RequestInfo builds.
        /// </summary>
        private static readonly string appVersion = GeneralUtility.GetExecutingAssemblyFileVersion();
        private readonly Document document;
        private readonly ReportDocumentDefinition reportDefinition;
        private readonly ICalendarProvider calendarProvider;
        private readonly ReportElementHelper elementHelper;
        private readonly DataSession session;
        /// <summary>
        /// Written in "N" format as the correlationId property of every request this provider
        /// builds, so all requests from one provider share the same value.
        /// </summary>
        private readonly Guid eventCorrelationId;

        /// <summary>
        /// Holds the various component pieces of a value request.
        /// </summary>
        private class RequestInfo
        {
            /// <summary>
            /// Creates one request for the sheet and adds its two axes. The zero-result and
            /// elements-version settings are copied from sheetRequestData, so they must already be
            /// set on it before any RequestInfo is built, as GetSheetValueRequestData does in its
            /// object initializer.
            /// </summary>
            public RequestInfo(Guid correlationId, Document document, SheetValueRequestData sheetRequestData, ValueRequestType requestType)
            {
                var sheet = sheetRequestData.Sheet;
                this.Request = new ReportValueRequest(correlationId, sheet.Name)
                {
                    IncludeZeroResults = sheetRequestData.IncludeZeroResults,
                    ElementsVersion = sheetRequestData.ElementsVersion,
                };
                // Only the main request adds the row axis first; override and rebalanced requests
                // add the column axis first, so the order of the axes inside the request depends
                // on the request type.
                if (requestType == ValueRequestType.Default)
                {
                    this.RowAxis = this.Request.AddAxis(sheetRequestData.RowAxisId);
                    this.ColumnAxis = this.Request.AddAxis(sheetRequestData.ColumnAxisId);
                }
                else
                {
                    this.ColumnAxis = this.Request.AddAxis(sheetRequestData.ColumnAxisId);
                    this.RowAxis = this.Request.AddAxis(sheetRequestData.RowAxisId);
                }
                // Guids use the "N" format (32 hex digits, no hyphens). requestType records the
                // enum member name, for example "RowOverrides" or "RebalancedCell".
                this.Request.RequestProperties.SetProperty("correlationId", correlationId.ToString("N"));
                this.Request.RequestProperties.SetProperty("containerId", document.Id.ToString("N"));
                this.Request.RequestProperties.SetProperty("reportId", sheet.Id.ToString("N"));
                this.Request.RequestProperties.SetProperty("appVersion", appVersion);
                this.Request.RequestProperties.SetProperty("requestType", requestType.ToString());
            }

            public ReportValueRequest Request { get; }

            public ReportAxis RowAxis { get; }

            public ReportAxis ColumnAxis { get; }

            /// <summary>
            /// Criteria already placed on the column axis. Callers call AddCoordinate only when Add
            /// returns true here, so criteria equal to one already added is not put on the axis a
            /// second time.
            /// </summary>
            public HashSet<ReportElementCriteria> Columns { get; } = new HashSet<ReportElementCriteria>();

            public HashSet<ReportElementCriteria> Rows { get; } = new HashSet<ReportElementCriteria>();
        }

        /// <summary>
        /// The kind of request being built. Its name is written to the requestType property, and
        /// Default is used only for the sheet's main request.
        /// </summary>
        private enum ValueRequestType
        {
            Default,
            RowOverrides,
            CellOverrides,
            RebalancedCell,
        }

        /// <summary>
        /// Validates everything up front so later calls can use the document, report definition,
        /// session and element helper without further checks. Throws ArgumentNullException for a
        /// null document, session or helper, and ArgumentException when the document has no sheets
        /// or no ReportDocumentDefinition.
        /// </summary>
        public ValueRequestDataProvider(Document document, DataSession session, ReportElementHelper elementHelper, Guid eventCorrelationId)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));

            int sheetCount = this.document.Sheets.Count;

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
            // The session was checked on the line above, and that check throws before this read
            // when the session is null.
            this.calendarProvider = session.CalendarManager;
            this.elementHelper = elementHelper ?? throw new ArgumentNullException(nameof(elementHelper));
            this.eventCorrelationId = eventCorrelationId;
        }

        /// <summary>
        /// Builds all value requests for one sheet. Requests are built only when the criteria
        /// provider reports criteria on the sheet; otherwise this method adds no requests. The
        /// order main, row overrides, cell overrides matters because each step reads what the step
        /// before it recorded in requestBuildData.
        /// </summary>
        public SheetValueRequestData GetSheetValueRequestData(Sheet sheet, CriteriaProvider criteriaProvider)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            bool hasDynamicHierarchies = CriteriaProvider.HasDynamicHierarchies(sheet);

            // Read once and shared. Its elements version is copied to every request, read with a
            // null check here, and its required type sets are checked after the main request is
            // built.
            ReportElementResult reportElementResult = this.session.GetElements();

            var requestBuildData = new SheetValueRequestData(this.session.DataInstance, this.reportDefinition.ReportDate, sheet, this.elementHelper, reportElementResult?.ElementsVersion)
            {
                IncludeZeroResults = !this.reportDefinition.Options.DisplayZeroForBlank | hasDynamicHierarchies,
                SheetHasCriteria = criteriaProvider.HasCriteria(sheet),
                HasDynamicExpansions = hasDynamicHierarchies,
            };

            if (requestBuildData.SheetHasCriteria)
            {
                this.BuildMainRequest(requestBuildData, criteriaProvider, reportElementResult);

                // Must follow BuildMainRequest, because OverrideRows is filled during its row
                // pass.
                this.BuildRowOverrideRequests(requestBuildData, criteriaProvider);

                // Must come last. It skips rows recorded as override rows and forces a request for
                // rows recorded as postponed, and both sets are filled during the main build.
                this.BuildCellOverrideRequests(requestBuildData, criteriaProvider);
            }

            // Numbers each request as "index/total" with a 1-based index; three requests get
            // "1/3", "2/3" and "3/3". An empty request list makes the loop do nothing.
            for (int requestIndex = 0; requestIndex < requestBuildData.ValueRequests.Count; requestIndex++)
            {
                requestBuildData.ValueRequests[requestIndex].RequestProperties.SetProperty(
                    "sequence",
                    (requestIndex + 1).ToString(CultureInfo.InvariantCulture) + "/" + requestBuildData.ValueRequests.Count.ToString());
            }

            return requestBuildData;
        }

        /// <summary>
        /// Resolves the workbook-level filter criteria against the report date. Only when unknown
        /// filters are enabled does it return warnings for unknown elements; otherwise it returns
        /// an empty sequence. Guid.Empty is passed as the sheet id, so these messages are not
        /// attached to any sheet.
        /// </summary>
        public IEnumerable<ReportMessage> ValidateDocument()
        {
            FilteredElementIdentitySet filteredBookIdentities = this.elementHelper.GetFilteredElementIdentities( 
                CriteriaProvider.GetBookProperties(this.reportDefinition), 
                this.reportDefinition.ReportDate,
                hasCalendarDefaults: true);

            IEnumerable<ReportMessage> messages = Enumerable.Empty<ReportMessage>();

            if (this.reportDefinition.Options.EnableUnknownFilters)
            {
                messages = this.GetUnknownDefaultElementWarnings(Guid.Empty, filteredBookIdentities, Strings.DataRefreshWorkbookFilterUnknownElement);
            }

            return messages;
        }

        /// <summary>
        /// Builds the sheet's main request in a fixed order: sheet defaults, columns, rows, sheet
        /// filter warnings, and then the required type set check. The request is added to
        /// requestBuildData here, before either override step creates its own requests.
        /// </summary>
        private void BuildMainRequest(
            SheetValueRequestData requestBuildData, 
            CriteriaProvider criteriaProvider,
            ReportElementResult reportElementResult)
        {
            var requestInfo = new RequestInfo(this.eventCorrelationId, this.document, requestBuildData, ValueRequestType.Default);

            ReportValueRequest request = requestInfo.Request;

            request.ExcludeDefaultsInResult = true;

            ReportAxis rowAxis = requestInfo.RowAxis;

            ReportAxis columnAxis = requestInfo.ColumnAxis;

            var sheet = requestBuildData.Sheet;

            var columnNumbers = new List<int>();

            var unresolvedDatePartColumns = new List<int>();

            FilteredElementIdentitySet filteredSheetIdentities = this.elementHelper.GetFilteredElementIdentities(
                criteriaProvider.GetDefaultsProperties(sheet), 
                requestBuildData.ReportDate,
                hasCalendarDefaults: true);

            // Each resolved sheet default is stored twice, with AddDefault on the request and on
            // requestBuildData. IsDefaultType, the Defaults list used to fill empty cell axes, and
            // the required type set check all read the copy on requestBuildData later. Wrapped
            // identities are unwrapped so the inner identity is the one stored.
            foreach (ReportElementIdentity identity in filteredSheetIdentities.FilteredIdentities)
            {
                ReportElementIdentity reportIdentity = identity;

                if (identity is WrappedReportElementIdentity wrappedElementIdentity)
                {
                    reportIdentity = wrappedElementIdentity.WrappedElementIdentity;
                }

                request.AddDefault(reportIdentity);

                requestBuildData.AddDefault(reportIdentity);
            }

            // Columns are processed first because the row pass needs three things this call fills:
            // the column types, the list of column numbers on the axis, and the columns with
            // unresolved date parts.
            this.ProcessColumns(requestBuildData, criteriaProvider, columnAxis, columnNumbers, unresolvedDatePartColumns);

            this.ProcessRows(requestBuildData, criteriaProvider, rowAxis, columnNumbers, unresolvedDatePartColumns);

            // Warnings for unknown elements in the sheet-level filters carry the sheet id but row
            // and column 0.
            if (this.reportDefinition.Options.EnableUnknownFilters)
            {
                FilteredElementIdentitySet filteredElementIdentities = this.elementHelper.GetFilteredElementIdentities(
                    criteriaProvider.GetSheetProperties(sheet), 
                    requestBuildData.ReportDate,
                    hasCalendarDefaults: true);

                foreach (var warning in this.GetUnknownDefaultElementWarnings(requestBuildData.Sheet.Id, filteredElementIdentities, Strings.DataRefreshWorksheetFilterUnknownElement))
                {
                    requestBuildData.Messages.Add(warning);
                }
            }

            // The main request is added only after both of its axes are complete.
            requestBuildData.AddValueRequest(request, false, true);

            // Runs after the defaults loop above, because the check reads IsDefaultType.
            CheckRequiredElementTypeSets(requestBuildData, reportElementResult);
        }

        /// <summary>
        /// Builds one warning for each unknown identity, naming its element type through the
        /// supplied format string. The Select is deferred, so type names are looked up only when
        /// the caller enumerates the result. Row and column are 0 because these filters are not
        /// tied to a cell.
        /// </summary>
        private IEnumerable<ReportMessage> GetUnknownDefaultElementWarnings(Guid sheetId, FilteredElementIdentitySet identities, string message)
        {
            return identities.UnknownIdentities
                .Select(i => 
                    new ReportMessage(
                        string.Format(CultureInfo.CurrentCulture, message, this.elementHelper.GetElementTypeName(i.ElementType)), ResultMessageType.Warning, sheetId, 0, 0));
        }

        /// <summary>
        /// Records each required element type set that has no type among the sheet defaults as
        /// unsatisfied. For example, a set of types X and Y is satisfied when the defaults include
        /// an element of type Y, and is recorded when neither type is a default type.
        /// </summary>
        private static void CheckRequiredElementTypeSets(SheetValueRequestData requestBuildData, ReportElementResult elementResult)
        {
            foreach (RequiredElementTypeSet requiredElementTypeSet in elementResult.RequiredElementTypeSets)
            {
                bool isOnRow = requiredElementTypeSet.Types.Any(t => requestBuildData.IsDefaultType(t));
                if (!isOnRow)
                {
                    requestBuildData.AddUnsatisfiedRequiredElementTypeSet(requiredElementTypeSet);
                }
            }
        }

        /// <summary>
        /// Builds the column axis for the main data request from the criteria.
        /// </summary>
        /// <remarks>
        /// Also populates columnNumbers with the column numbers of all columns, so that rows can later check whether it would be ambiguous if they were left out. </remarks>
        private void ProcessColumns(SheetValueRequestData requestBuildData, 
            CriteriaProvider criteriaProvider, 
            ReportAxis columnAxis, 
            List<int> columnNumbers,
            List<int> unresolvedDatePartColumns)
        {
            Sheet sheet = requestBuildData.Sheet;

            // Each column coordinate is resolved against the report date, with the
            // calendar-defaults flag taken from the sheet data.
            foreach (CoordinateProperties coordinate in criteriaProvider.ColumnProperties(sheet))
            {
                FilteredElementIdentitySet identities = this.elementHelper.GetFilteredElementIdentities(
                    coordinate,
                    requestBuildData.ReportDate,
                    requestBuildData.HasCalendarDefaults);

                // True when an unknown element's type has no filtered identity left. The same call
                // adds the elimination messages for this column.
                bool removeCoordinate = this.HandleEliminatedElements(requestBuildData, identities, coordinate).Eliminated;

                // A column whose date parts were excluded and that has no resolved calendar
                // identity is completed with the calendar defaults instead of being reported now.
                bool havePartialUnresolvedElement = !identities.HasResolvedCalendarIdentities && identities.AreDatePartsExcluded;

                // Postpone the decision of what to do about partial dates until the rows are done. 
                // One resolved calendar identity is sufficient to hide the partially unresolved cells in any row; 
                // even the row that doesn't have a resolved calendar element.
                if (havePartialUnresolvedElement)
                {
                    identities.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }
                else
                {
                    // Messages for this column use row 0. A column with unresolved date parts and
                    // no resolved calendar identity is remembered, so the row pass can add a
                    // failure for each row cell that has no cell override at that column.
                    CheckUnresolvedCalendarElements(requestBuildData, this.calendarProvider, identities, sheet.Id, 0, coordinate.CoordinateAddress.Column);

                    if (identities.HasUnresolvedDateParts && !identities.HasResolvedCalendarIdentities)
                    {
                        unresolvedDatePartColumns.Add(coordinate.CoordinateAddress.Column);
                    }
                }

                // Types are recorded from all identities, including those of columns removed
                // below, so rows that use those types are still treated as row overrides.
                requestBuildData.AddColumnTypes(identities.AllIdentities.Select(i => i.ElementType));

                // Only columns that survive elimination and still have filtered identities get an
                // axis coordinate and an entry in columnNumbers. A column whose only element is
                // unknown gets neither.
                if (!removeCoordinate && identities.FilteredIdentities.Count != 0)
                {
                    columnNumbers.Add(coordinate.CoordinateAddress.Column);

                    var criteria = new ReportElementCriteria(identities.FilteredIdentities);
                    AddRestrictedTypes(requestBuildData, identities.RestrictedTypes);

                    // Ties the coordinate to the sheet and the column's address.
                    criteria.Tag = new LocationTag(sheet.Id, coordinate.CoordinateAddress);

                    columnAxis.AddCoordinate(criteria);
                }
            }
        }

        /// <summary>
        /// Builds the row axis for the main data request from the criteria.
        /// </summary>
        /// <remarks>
        /// Also identifies any cell criteria that would be ambiguous with the standard criteria from the rows 
        /// (making those rows ineligible).
        /// And identifies which values can be skipped in the output due to another cell request producing it.
        /// </remarks>
        private void ProcessRows(
            SheetValueRequestData requestBuildData, 
            CriteriaProvider criteriaProvider, 
            ReportAxis axis, 
            List<int> columnNumbers,
            List<int> unresolvedPartialDateColumns)
        {
            Sheet sheet = requestBuildData.Sheet;

            // The cell override addresses, and the rows that contain them, are gathered once for
            // the per-row checks below.
            var cellAddressSet = new HashSet<CellAddress>();
            var rowNumberSet = new HashSet<int>();
            GatherCellOverrideLocationData(sheet, criteriaProvider, cellAddressSet, rowNumberSet);

            foreach (CoordinateProperties rowCriteria in criteriaProvider.RowProperties(sheet, true))
            {
                // Severity starts at Trivia and is raised by the elimination, calendar and
                // date-part checks. For a dynamic hierarchy root, the final value is passed to
                // ProcessExpansion.
                ResultMessageType mostSevereMessageType = ResultMessageType.Trivia;
                bool addRow = false;
                HashSet<EntityIdentity> overrideTypes = null;
                ReportElementType rootOverrideType = null;

                FilteredElementIdentitySet identities = this.elementHelper.GetFilteredElementIdentities(
                    rowCriteria, 
                    requestBuildData.ReportDate,
                    requestBuildData.HasCalendarDefaults);

                // No point in attempting to expand a row criteria if it includes any restricted or unknown items.
                if (rowCriteria.IsDynamicHierarchyRoot && rowCriteria.IsExpandedHierarchyDescendant && identities.UnknownIdentities.Count > 0)
                {
                    continue;
                }

                // Uses the same elimination handling as columns. The flag is acted on only after
                // the override checks, so an eliminated row that uses a column type is still
                // recorded as an override row.
                var (eliminated, resultType) = this.HandleEliminatedElements(requestBuildData, identities, rowCriteria);

                if (resultType > mostSevereMessageType)
                {
                    mostSevereMessageType = resultType;
                }

                // Uses the same partial-date test as columns, and the same completion with
                // calendar defaults.
                bool havePartialUnresolvedElement = !identities.HasResolvedCalendarIdentities && identities.AreDatePartsExcluded;

                // Postpone the decision of what to do about partial dates until the other rows are done. 
                // One resolved calendar identity is sufficient to hide the partially unresolved cells in any row.
                if (havePartialUnresolvedElement)
                {
                    identities.FilteredIdentities.AddRange(requestBuildData.CalendarDefaults);
                }

                //-------------
                // Postpones processing columns until the end, so that we know whether any row overrides were necessary.
                //----
                List<ReportElementType> defaultTypesOverridenOnRow = null;

                // A single pass over all identities. Any column type makes this a row override,
                // and the first such type found becomes rootOverrideType for the message below.
                // Default types are collected separately for rows that turn out not to be
                // overrides.
                foreach (ReportElementIdentity identity in identities.AllIdentities)
                {
                    if (requestBuildData.IsColumnType(identity.ElementType))
                    {
                        addRow = true;

                        if (overrideTypes == null)
                        {
                            overrideTypes = new HashSet<EntityIdentity>();
                            rootOverrideType = identity.ElementType;
                        }

                        overrideTypes.Add(identity.ElementType.Id);
                    }

                    if (requestBuildData.IsDefaultType(identity.ElementType))
                    {
                        if (defaultTypesOverridenOnRow == null)
                        {
                            defaultTypesOverridenOnRow = new List<ReportElementType>();
                        }

                        defaultTypesOverridenOnRow.Add(identity.ElementType);
                    }
                }

                if (addRow)
                {
                    //-------
                    // The row is a row override - defer processing until we know whether any such rows exist, 
                    // since we don't want to set any default filters on the columns.
                    //----
                    requestBuildData.AddOverrideRow(overrideTypes, rowCriteria, identities.AllIdentities.Select(i => i.ElementType));

                    // A dynamic hierarchy root that is also an override row gets a Failure message
                    // naming the first column type found, plus a telemetry event. Its expansion is
                    // never processed, because the row leaves the loop on the next statement.
                    if (rowCriteria.IsDynamicHierarchyRoot)
                    {
                        string message = string.Format(
                            CultureInfo.CurrentCulture, 
                            Strings.RefreshExpandCantFilterNoDataWithRowOverridesMessage, 
                            rootOverrideType.Name);

                        requestBuildData.Messages.Add(
                            new ReportMessage(message, ResultMessageType.Failure, sheet.Id, rowCriteria.CoordinateAddress.Row, 0));

                        this.session.TrackTelemetry(
                            new TelemetryFeatureData(
                                DateTime.UtcNow, 
                                requestBuildData.Instance.Id.ToString(),
                                CommonStrings.ProductName,
                                rootOverrideType.AnonymizedName,
                                FeatureUse.DynamicExpansionWithRowOverride.GetDescription()));
                    }
                    // Override rows never get a coordinate on the main row axis. Their cells are
                    // requested by BuildRowOverrideRequests instead.
                    continue;
                }

                //-------
                // Process default types since they weren't found in row override types.
                //----
                if (defaultTypesOverridenOnRow?.Count > 0)
                {
                    // If we get this far, mark any default identities remaining that were eliminated
                    // so that its column is removed if it doesn't resolve elsewhere
                    defaultTypesOverridenOnRow.ForEach(
                       t => requestBuildData.AddDefaultTypeUsedOnRow(t));
                }

                // Row-level calendar messages use column 0. Override rows never reach this point.
                ResultMessageType eliminatedExpansionResult = CheckUnresolvedCalendarElements(requestBuildData, this.calendarProvider, identities, sheet.Id, rowCriteria.CoordinateAddress.Row, 0);

                if (eliminatedExpansionResult > mostSevereMessageType)
                {
                    mostSevereMessageType = eliminatedExpansionResult;
                }

                // Eliminated rows are skipped only at this point, after their default types and
                // calendar messages have been recorded.
                if (eliminated)
                {
                    continue;
                }

                // A row with no filtered identities and no unresolved date parts has nothing to
                // request.
                if (identities.FilteredIdentities.Count == 0 && identities.UnresolvedDateParts.Count == 0)
                {
                    continue;
                }

                // True when at least one cell in this row has its own criteria.
                bool anyMatchingOverride = rowNumberSet.Contains(rowCriteria.CoordinateAddress.Row);

                // For each column with unresolved date parts, the intersection with this row fails
                // unless a cell override sits at that address. For example, with column 3
                // unresolved, row 5 gets a Failure at (5, 3) unless a cell override exists at (5,
                // 3).
                foreach (int columnNumber in unresolvedPartialDateColumns)
                {
                    if (anyMatchingOverride)
                    {
                        if (cellAddressSet.Contains(new CellAddress(rowCriteria.CoordinateAddress.Row, columnNumber)))
                        {
                            continue;
                        }
                    }

                    requestBuildData.Messages.Add(new ReportMessage(
                        Strings.DataRefreshSegmentDateIntersectionMissingYear,
                        ResultMessageType.Failure,
                        sheet.Id,
                        rowCriteria.CoordinateAddress.Row,
                        columnNumber));

                    mostSevereMessageType = ResultMessageType.Failure;
                }

                // If an unresolved date has been partially eliminated, set to true to check it against cell requests.
                if (identities.HasUnresolvedDateParts || anyMatchingOverride)
                {
                    // addRow starts true and stays true only when every column on the main axis
                    // has a cell override in this row, which includes the case of no columns at
                    // all. Each uncovered column clears it and, when the row has unresolved date
                    // parts, adds a Failure at that cell. With columns 2 and 3 and overrides at
                    // (7, 2) and (7, 3), row 7 keeps addRow; with only (7, 2) it is cleared.
                    addRow = true;

                    foreach (int columnNumber in columnNumbers)
                    {
                        var cell = new CellAddress(rowCriteria.CoordinateAddress.Row, columnNumber);

                        if (!cellAddressSet.Contains(cell))
                        {
                            addRow = false;

                            if (identities.HasUnresolvedDateParts)
                            {
                                requestBuildData.Messages.Add(new ReportMessage(
                                    Strings.DataRefreshSegmentDateIntersectionMissingYear,
                                    ResultMessageType.Failure,
                                    sheet.Id,
                                    cell.Row,
                                    cell.Column));

                                mostSevereMessageType = ResultMessageType.Failure;
                            }
                        }
                    }

                    // A fully covered row that has cell overrides is postponed, which makes
                    // BuildCellOverrideRequests build a request for every cell override on that
                    // row.
                    if (addRow && anyMatchingOverride)
                    {
                        requestBuildData.AddPostponedRow(rowCriteria.CoordinateAddress.Row);
                    }
                }

                // Here addRow can only be true from the coverage check above. A row whose every
                // column is covered is therefore left off the main axis, and its values come from
                // cell requests.
                if (identities.FilteredIdentities.Count == 0 || addRow)
                {
                    continue;
                }

                var criteria = new ReportElementCriteria(identities.FilteredIdentities);

                AddRestrictedTypes(requestBuildData, identities.RestrictedTypes);

                criteria.Tag = new LocationTag(sheet.Id, rowCriteria.CoordinateAddress);

                axis.AddCoordinate(criteria);

                // Only process expansions for dynamic expansion root coordinates that don't correspond 
                // to an override row (already handled above, excluded) or an eliminated coordinate.
                if (rowCriteria.IsDynamicHierarchyRoot)
                {
                    this.ProcessExpansion(rowCriteria, axis, requestBuildData, criteriaProvider, sheet.Id, mostSevereMessageType);
                }
            }
        }

        /// <summary>
        /// Adds the child coordinates of a dynamic hierarchy root to the main row axis. It does
        /// nothing unless a summary exists and is marked as a dynamic expansion. Elements common to
        /// all children are resolved once, removed from each child, and passed with each child's
        /// own identities.
        /// </summary>
        private void ProcessExpansion(
            CoordinateProperties coordinate, 
            ReportAxis axis, 
            SheetValueRequestData requestBuildData, 
            CriteriaProvider criteriaProvider,
            Guid sheetId,
            ResultMessageType mostSevereMessageType)
        {
            ExpansionSummaryInfo expansionSummary = criteriaProvider.GetExpansionSummary(requestBuildData.Sheet, coordinate);

            if (expansionSummary?.IsDynamicExpansion != true)
            {
                return;
            }

            // A root that drew any warning or failure gets one extra message at its row, with that
            // same severity.
            if (mostSevereMessageType > ResultMessageType.Trivia)
            {
                requestBuildData.Messages.Add(
                    new ReportMessage(Strings.DynamicExpansionRootRefreshMessage, mostSevereMessageType, sheetId, coordinate.CoordinateAddress.Row, 0));
            }

            HashSet<ReportElementIdentity> commonFilteredElements = null;
            // With no common elements, commonFilteredElements stays null and an empty sequence is
            // passed in its place.
            if (expansionSummary.CommonElements.Any())
            {
                CoordinateProperties commonCoordinateProperties = CoordinateProperties.Create(new ReportCriteria(requestBuildData.Instance, expansionSummary.CommonElements));
                commonFilteredElements = this.elementHelper.GetFilteredElementIdentities(commonCoordinateProperties, requestBuildData.ReportDate)
                    .FilteredIdentities.ToHashSet();
            }

            // A child left with no identities after the common ones are removed is not added to
            // the axis.
            foreach (CoordinateProperties childCoordinate in criteriaProvider.GetExpansionCoordinates(requestBuildData.Sheet, coordinate))
            {
                IEnumerable<ReportElementIdentity> expandedIdentities = this.elementHelper.GetFilteredElementIdentities(childCoordinate, requestBuildData.ReportDate).FilteredIdentities;
                if (commonFilteredElements != null)
                {
                    expandedIdentities = expandedIdentities.Where(e => !commonFilteredElements.Contains(e));
                }

                if (expandedIdentities.Any())
                {
                    axis.AddExpansionCoordinate(expandedIdentities, commonFilteredElements ?? Enumerable.Empty<ReportElementIdentity>());
                }
            }
        }

        /// <summary>
        /// Collects the address of every cell that has its own criteria, and the set of rows that
        /// contain such a cell.
        /// </summary>
        private static void GatherCellOverrideLocationData(
            Sheet sheet,
            CriteriaProvider criteriaProvider,
            HashSet<CellAddress> cellAddressSet,
            HashSet<int> rowNumberSet)
        {
            foreach (var cell in criteriaProvider.CellProperties(sheet).Select(c => c.CoordinateAddress))
            {
                cellAddressSet.Add(cell);
                rowNumberSet.Add(cell.Row);
            }
        }

        /// <summary>
        /// Builds cell requests for any cells with overriden criteria.
        /// </summary>
        private void BuildCellOverrideRequests(SheetValueRequestData requestBuildData, CriteriaProvider criteriaProvider)
        {
            Sheet sheet = requestBuildData.Sheet;
            DateTime reportDate = requestBuildData.ReportDate;
            DataInstance dataInstance = requestBuildData.Instance;
            // Cell requests are shared: cells whose overridden types form an equal IdentitySet go
            // into one request.
            var sharedCellRequestInfoBySetOfTypes = new Dictionary<IdentitySet, RequestInfo>();
            foreach (CellAddress cell in criteriaProvider.CellProperties(sheet).Select(c => c.CoordinateAddress))
            {
                // Cells on override rows are covered by the row override requests, so they are
                // skipped here.
                if (requestBuildData.IsOverrideRow(cell.Row))
                {
                    continue;
                }

                CombinedProperties cellProperties = criteriaProvider.GetCellProperties(sheet, cell.Row, cell.Column);

                // Row and column criteria are null when the cell has no row or column properties.
                // The null checks below treat a missing side as not matching.
                ReportElementCriteria rowElementCriteria = cellProperties.RowProperties?.ToElementCriteria(dataInstance, this.calendarProvider, reportDate, requestBuildData.HasCalendarDefaults);

                ReportElementCriteria columnElementCriteria = cellProperties.ColumnProperties?.ToElementCriteria(dataInstance, this.calendarProvider, reportDate, requestBuildData.HasCalendarDefaults);

                // Collect types on the cell and if they differ from the types on the row or column create a new cell request for it, 
                // replacing them with defaults.
                HashSet<EntityIdentity> cellTypes = new HashSet<EntityIdentity>();

                ReportElementCriteria cellCriteria = cellProperties.CellProperties.ToElementCriteria(dataInstance, 
                    this.calendarProvider,
                    reportDate,
                    requestBuildData.HasCalendarDefaults);

                bool needsRequest = false;

                // matchesColumn is tested only when the row lacks the type, and identities are
                // compared in order with SequenceEqual. A request is needed once any type is on
                // neither row nor column, differs from the side that has it, or the row is
                // postponed; after that, needsRequest stays true. For example, a cell repeating
                // its row's element of type X needs nothing for X.
                foreach (ReportElementType type in cellCriteria.ElementTypes)
                {
                    bool matchesRow = rowElementCriteria?.ContainsType(type) ?? false;
                    bool matchesColumn = !matchesRow && (columnElementCriteria?.ContainsType(type) ?? false);

                    if (!needsRequest && !requestBuildData.IsPostponedRow(cell.Row) && (matchesRow || matchesColumn))
                    {
                        if (!(matchesRow && rowElementCriteria.OfType(type).SequenceEqual(cellCriteria.OfType(type))) && !(matchesColumn && columnElementCriteria.OfType(type).SequenceEqual(cellCriteria.OfType(type))))
                        {
                            needsRequest = true;
                        }
                    }
                    else
                    {
                        needsRequest = true;
                    }

                    // Every cell type is collected even after needsRequest is set, because the
                    // full set chooses the shared request.
                    cellTypes.Add(type.Id);
                }

                // A cell whose criteria only repeats its row or column gets no cell request and is
                // left to the main request.
                if (!needsRequest)
                {
                    continue;
                }

                var identitySetForAllCellTypes = new IdentitySet(cellTypes);

                // The first cell with a given type set creates the request, and later cells with
                // an equal set reuse it.
                if (!sharedCellRequestInfoBySetOfTypes.TryGetValue(identitySetForAllCellTypes, out RequestInfo cellRequestInfo))
                {
                    cellRequestInfo = new RequestInfo(this.eventCorrelationId, this.document, requestBuildData, ValueRequestType.CellOverrides);
                    sharedCellRequestInfoBySetOfTypes.Add(identitySetForAllCellTypes, cellRequestInfo);
                }

                this.BuildCellRequestCriteria(requestBuildData, cellProperties, rowElementCriteria, cellTypes, cellRequestInfo);
            }

            // Each shared request is added once, after all cells have been placed.
            foreach (RequestInfo cellRequestInfo in sharedCellRequestInfoBySetOfTypes.Values)
            {
                requestBuildData.AddValueRequest(cellRequestInfo.Request, true);
            }
        }

        /// <summary>
        /// Builds all the cells requests that are needed due to overriden cell criteria.
        /// </summary>
        private void BuildCellRequestCriteria(
            SheetValueRequestData requestBuildData, 
            CombinedProperties cellProperties, 
            ReportElementCriteria rowElementCriteria, 
            HashSet<EntityIdentity> cellTypes, 
            RequestInfo cellRequestInfo)
        {
            var rowCriteria = new ReportElementIdentityCollection();
            var columnCriteria = new ReportElementIdentityCollection();

            // Restricted types are recorded before the elimination check, so they are recorded
            // even for a cell that is then dropped.
            FilteredElementIdentitySet elementIdentities = this.elementHelper.GetFilteredElementIdentities(cellProperties.Properties, requestBuildData.ReportDate);

            AddRestrictedTypes(requestBuildData, elementIdentities.RestrictedTypes);

            if (this.HandleEliminatedElements(requestBuildData, elementIdentities, cellProperties.Properties).Eliminated)
            {
                return;
            }

            // Calendar problems add messages at the cell. The cell is dropped only when no
            // calendar identity resolved.
            if (elementIdentities.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(requestBuildData, this.calendarProvider, requestBuildData.Sheet, cellProperties.CellAddress, elementIdentities);
                if (!elementIdentities.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            bool containsTime = false;

            // Time identities and column types go to the column side. Other identities go to the
            // row side only when the row criteria or the cell's own types include their type. Any
            // other identity is left out of this cell's criteria.
            foreach (ReportElementIdentity i in elementIdentities.FilteredIdentities)
            {
                // Both DaySlice and TimePeriod set containsTime, and both go to the column side.
                bool hasTimeType = i.ElementType.KnownElementType == KnownElementType.DaySlice;
                bool isTimeType = hasTimeType || i.ElementType.KnownElementType == KnownElementType.TimePeriod;

                if (isTimeType || requestBuildData.IsColumnType(i.ElementType))
                {
                    if (!containsTime)
                    {
                        containsTime = isTimeType;
                    }

                    columnCriteria.Add(i);
                }
                else if (rowElementCriteria?.ContainsType(i.ElementType) == true || cellTypes.Contains(i.ElementType.Id))
                {
                    rowCriteria.Add(i);
                }
            }

            // Coordinates are added only when a time element is present and the empty axis could be
            // filled; otherwise nothing is added, or a rebalanced request is made in its place.
            if (containsTime && this.FixEmptyCellRequestCriteria(cellProperties.CellAddress, requestBuildData, rowCriteria, columnCriteria, elementIdentities.RestrictedTypes))
            {
                AddCellRequestCoordinates(requestBuildData, cellProperties.CellAddress, cellRequestInfo, rowCriteria, columnCriteria);
            }
        }

        /// <summary>
        /// Fills whichever axis is empty, checking the row first, from the non-filter-only defaults
        /// whose types are not already on the other axis. Returns true when neither axis was empty
        /// or when the fill added something; otherwise it builds a rebalanced request and returns
        /// false. When both axes are empty, only the row side is filled. Example: with an empty
        /// row, a column holding a time identity, and one non-filter-only default of another type,
        /// the row receives that default and the method returns true.
        /// </summary>
        private bool FixEmptyCellRequestCriteria(CellAddress cellAddress,
            SheetValueRequestData requestBuildData,
            ReportElementIdentityCollection rowCriteria,
            ReportElementIdentityCollection columnCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            ReportElementIdentityCollection emptyCriteria = null;

            if (rowCriteria.Count == 0)
            {
                emptyCriteria = rowCriteria;
                rowCriteria.AddRange(requestBuildData.Defaults.Where(
                    t => !this.elementHelper.IsFilterOnly(t) && !columnCriteria.Contains(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                emptyCriteria = columnCriteria;
                columnCriteria.AddRange(requestBuildData.Defaults.Where(
                    t => !this.elementHelper.IsFilterOnly(t) && !rowCriteria.Contains(t.ElementType)));
            }
            
            if (emptyCriteria == null || emptyCriteria.Count > 0)
            {
                return true;
            }

            this.AddRebalancedAxesRequest(cellAddress, requestBuildData, columnCriteria, rowCriteria, emptyCriteria, restrictedTypes);

            return false;
        }

        /// <summary>
        /// Adds a cell's criteria only when both sides are non-empty. The cell is registered
        /// against the request id even when equal row or column criteria are already on the axis,
        /// so several cells can share one coordinate.
        /// </summary>
        private static void AddCellRequestCoordinates(SheetValueRequestData requestBuildData, CellAddress cellAddress, RequestInfo cellRequestInfo, ReportElementIdentityCollection rowCriteria, ReportElementIdentityCollection columnCriteria)
        {
            if (rowCriteria.Count > 0 && columnCriteria.Count > 0)
            {
                var tag = new LocationTag(requestBuildData.Sheet.Id, cellAddress);

                var rowElementCriteria = new ReportElementCriteria(rowCriteria) { Tag = tag };
                requestBuildData.AddRequestCell(cellAddress, cellRequestInfo.Request.Id);

                if (cellRequestInfo.Rows.Add(rowElementCriteria))
                {
                    cellRequestInfo.RowAxis.AddCoordinate(rowElementCriteria);
                }

                var columnElementCriteria = new ReportElementCriteria(columnCriteria) { Tag = tag };
                if (cellRequestInfo.Columns.Add(columnElementCriteria))
                {
                    cellRequestInfo.ColumnAxis.AddCoordinate(columnElementCriteria);
                }
            }
        }

        /// <summary>
        /// Builds one request for each OverrideRows entry, that is, for each recorded set of
        /// overriding types, and processes every cell of each row in that entry. The request is
        /// added even when no cell put a coordinate on it.
        /// </summary>
        private void BuildRowOverrideRequests(SheetValueRequestData requestBuildData, CriteriaProvider criteriaProvider)
        {
            foreach (KeyValuePair<IdentitySet, RequestOverrideRowSet> pair in requestBuildData.OverrideRows)
            {
                //-------
                // Gather overriden types and coordinates 
                //----
                var requestInfo = new RequestInfo(this.eventCorrelationId, this.document, requestBuildData, ValueRequestType.RowOverrides);

                // When a time type is among the override types, ProcessCellForRowOverrides places
                // time identities on the row side instead of the column side.
                bool overrideTypeIsKnown = pair.Value.Types.Any(t => (t.KnownElementType == KnownElementType.DaySlice) || (t.KnownElementType == KnownElementType.TimePeriod));

                foreach (CoordinateProperties rowCriteria in pair.Value.Coordinates)
                {
                    // The row criteria are resolved once per row and reused for every cell in that
                    // row.
                    ReportElementCriteria rowElementCriteria = this.GetElementCriteria(rowCriteria, requestBuildData);

                    foreach (CombinedProperties cellForRowOverride in criteriaProvider.CombinedProperties(requestBuildData.Sheet, rowCriteria.CoordinateAddress.Row))
                    {
                        this.ProcessCellForRowOverrides(cellForRowOverride, rowElementCriteria, pair, requestBuildData, requestInfo, overrideTypeIsKnown);
                    }
                }

                requestBuildData.AddValueRequest(requestInfo.Request, true);
            }
        }

        /// <summary>
        /// Splits one cell of an override row into row and column criteria for the row-override
        /// request. It adds nothing when the cell's own criteria eliminate an element, when no
        /// calendar identity resolves, or when nothing is left after filtering.
        /// </summary>
        private void ProcessCellForRowOverrides(
            CombinedProperties cell, 
            ReportElementCriteria rowElementCriteria, 
            KeyValuePair<IdentitySet, RequestOverrideRowSet> overrideRow, 
            SheetValueRequestData requestBuildData, 
            RequestInfo requestInfo,
            bool timeIsOverrideType)
        {
            //-------
            // Gather cell coordinates
            //----
            var colCriteria = new ReportElementIdentityCollection();
            var rowCriteria = new ReportElementIdentityCollection();
            FilteredElementIdentitySet elementIdentities = null;

            // Bail out from row override if criteria on entire column tried to remove coordinate.
            if (cell.CellProperties != null)
            {
                // Only the cell's own criteria are checked for elimination. The combined
                // properties are resolved again below for the split.
                elementIdentities = this.elementHelper.GetFilteredElementIdentities(cell.CellProperties, requestBuildData.ReportDate);
                if (this.HandleEliminatedElements(requestBuildData, elementIdentities, cell.CellProperties).Eliminated)
                {
                    return;
                }
            }

            elementIdentities = this.elementHelper.GetFilteredElementIdentities(cell.Properties, requestBuildData.ReportDate);

            AddRestrictedTypes(requestBuildData, elementIdentities.RestrictedTypes);

            if (elementIdentities.HasAnyUnresolvedOrUnknownCalendarIdentity)
            {
                AddUnresolvedCalendarMessages(requestBuildData, this.calendarProvider, requestBuildData.Sheet, cell.CellAddress, elementIdentities);
                if (!elementIdentities.HasResolvedCalendarIdentities)
                {
                    return;
                }
            }

            if (elementIdentities.FilteredIdentities.Count == 0)
            {
                return;
            }

            ReportElementCriteria columnElementCriteria = this.GetElementCriteria(cell.ColumnProperties, requestBuildData);

            // The order of the checks matters. Time types are placed first by the flag, then
            // override types go to the row side, then column types to the column side. Remaining
            // identities go to the row side when the row or column criteria contain them or their
            // type is not a default type. A default-type identity that matches none of these is
            // dropped.
            foreach (ReportElementIdentity i in elementIdentities.FilteredIdentities)
            {
                if (i.ElementType.KnownElementType == KnownElementType.DaySlice || i.ElementType.KnownElementType == KnownElementType.TimePeriod)
                {
                    ReportElementIdentityCollection timeCriteria = timeIsOverrideType ? rowCriteria : colCriteria;
                    timeCriteria.Add(i);
                }
                else if (overrideRow.Key.Identities.Contains(i.ElementType.Id))
                {
                    rowCriteria.Add(i);
                }
                else if (requestBuildData.IsColumnType(i.ElementType))
                {
                    colCriteria.Add(i);
                }
                else if (rowElementCriteria.Contains(i) || columnElementCriteria?.Contains(i) == true || !requestBuildData.IsDefaultType(i.ElementType))
                {
                    rowCriteria.Add(i);
                }
            }

            //-------
            // Add the cell as a row for the request.
            //----
            this.AddRowRequestCriteria(requestBuildData, overrideRow.Value, requestInfo, cell, colCriteria, rowCriteria, elementIdentities.RestrictedTypes);
        }

        /// <summary>
        /// Returns null for null properties, which callers treat as having no criteria on that
        /// side.
        /// </summary>
        private ReportElementCriteria GetElementCriteria(CoordinateProperties coordinateProperties, SheetValueRequestData requestBuildData)
        {
            return coordinateProperties?.ToElementCriteria(requestBuildData.Instance, this.calendarProvider, requestBuildData.ReportDate, requestBuildData.HasCalendarDefaults);
        }

        /// <summary>
        /// When FixEmptyRowRequestCriteria returns false, the cell has gone to a rebalanced request
        /// and nothing is added here. Otherwise each non-empty side becomes an axis coordinate
        /// tagged with the cell's column or row, and the cell is registered to this request.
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
            Sheet sheet = requestBuildData.Sheet;

            if (!this.FixEmptyRowRequestCriteria(cell.CellAddress, requestBuildData, requestOverrideRowSet, columnCriteria, rowCriteria, restrictedTypes))
            {
                return;
            }

            AddRequestCoordinate(requestInfo, columnCriteria, sheet, false, cell.CellAddress.Column);

            AddRequestCoordinate(requestInfo, rowCriteria, sheet, true, cell.CellAddress.Row);

            requestBuildData.AddRequestCell(cell.CellAddress, requestInfo.Request.Id);
        }

        /// <summary>
        /// Empty criteria add nothing. The tag is set only on the first criteria that is added, so
        /// a shared coordinate keeps the location of the first cell that produced it. Row tags use
        /// (index, 0) and column tags use (0, index); row 7 gives (7, 0) and column 4 gives (0, 4).
        /// </summary>
        private static void AddRequestCoordinate(
            RequestInfo requestInfo,
            ReportElementIdentityCollection criteria,
            Sheet sheet, bool isRow, int rowOrColumnIndex)
        {
            if (criteria.Count > 0)
            {
                var elementCriteria = new ReportElementCriteria(criteria);

                var accumulator = isRow ? requestInfo.Rows : requestInfo.Columns;

                ReportAxis targetAxis = isRow ? requestInfo.RowAxis : requestInfo.ColumnAxis;

                if (accumulator.Add(elementCriteria))
                {
                    elementCriteria.Tag = new LocationTag(sheet.Id, new CellAddress(isRow ? rowOrColumnIndex : 0, !isRow ? rowOrColumnIndex : 0));
                    targetAxis.AddCoordinate(elementCriteria);
                }
            }
        }

        /// <summary>
        /// Ensures the cell criteria would not overlap with any other request, either due to empty criteria, or missing default coordinates.
        /// </summary>
        /// <remarks>
        /// Any empty criteria is filled with the defaults; if it stays empty, the defaults are moved to the empty axis, 
        /// so that a new request can be formed without any of the overlap problems. 
        /// It returns false in that case, in which case, the caller should not produce a cell request.
        /// </remarks>
        /// <returns>True if the request would still pull a parent member, false if the cell criteria was empty </returns>
        private bool FixEmptyRowRequestCriteria(CellAddress cellAddress,
            SheetValueRequestData requestBuildData,
            RequestOverrideRowSet requestOverrideRowSet,
            ReportElementIdentityCollection columnCriteria,
            ReportElementIdentityCollection rowCriteria,
            IEnumerable<ReportElementType> restrictedTypes)
        {
            ReportElementIdentityCollection emptyCriteria = null;

            // The row side takes non-filter-only defaults whose types are not column types.
            if (rowCriteria.Count == 0)
            {
                emptyCriteria = rowCriteria;
                rowCriteria.AddRange(requestBuildData.Defaults.Where(
                    t => !this.elementHelper.IsFilterOnly(t) && !requestBuildData.IsColumnType(t.ElementType)));
            }
            else if (columnCriteria.Count == 0)
            {
                emptyCriteria = columnCriteria;

                // The column side takes non-filter-only defaults that are neither override types
                // nor already on the row.
                IEnumerable<ReportElementIdentity> columnDefaults = requestBuildData.Defaults.Where(
                    t => !this.elementHelper.IsFilterOnly(t) && !requestOverrideRowSet.Types.Contains(t.ElementType) && !rowCriteria.Contains(t.ElementType));

                // With no such defaults, time identities are moved from the row side to the column
                // side. ToArray takes a snapshot before the removal loop; a deferred Where over
                // rowCriteria would no longer see the identities once they were removed.
                if (columnDefaults.IsNullOrEmpty())
                {
                    columnDefaults = rowCriteria.Where(
                        identity => identity.ElementType.KnownElementType == KnownElementType.DaySlice || identity.ElementType.KnownElementType == KnownElementType.TimePeriod).ToArray();

                    foreach (ReportElementIdentity identity in columnDefaults)
                    {
                        rowCriteria.Remove(identity);
                    }
                }

                columnCriteria.AddRange(columnDefaults);
            }

            // Same outcome rule as the cell version: an untouched or successfully filled axis lets
            // the caller continue, and a still-empty axis leads to a rebalanced request.
            if (emptyCriteria == null || emptyCriteria.Count > 0)
            {
                return true;
            }

            this.AddRebalancedAxesRequest(cellAddress, requestBuildData, columnCriteria, rowCriteria, emptyCriteria, restrictedTypes);

            return false;
        }

        /// <summary>
        /// Creates a "rebalanced axes" value request, which is run whenever the typical cell request would otherwise cover members it is not supposed to. 
        /// </summary>
        /// <remarks>
        /// This method moves the default types off the other axis and assigns all defaults to the empty axis, 
        /// after which a new request is produced to cover the cell's values.
        /// </remarks>
        private void AddRebalancedAxesRequest(
            CellAddress cellAddress,
            SheetValueRequestData requestBuildData, 
            ReportElementIdentityCollection columnCriteria, 
            ReportElementIdentityCollection rowCriteria,
            ReportElementIdentityCollection potentiallyEmptyCriteria, 
            IEnumerable<ReportElementType> restrictedTypes)
        {
            var requestInfo = new RequestInfo(this.eventCorrelationId, this.document, requestBuildData, ValueRequestType.RebalancedCell);
            ReportValueRequest cellRequest = requestInfo.Request;

            // The empty axis is identified by reference, so the collection passed in must be the
            // same instance as rowCriteria or columnCriteria.
            ReportElementIdentityCollection otherCoordinate = ReferenceEquals(potentiallyEmptyCriteria, rowCriteria) ? columnCriteria : rowCriteria;

            // ToList fixes the default-type identities before they are removed from the other axis
            // below.
            List<ReportElementIdentity> identitiesToRemove = 
                otherCoordinate.Where(i => requestBuildData.IsDefaultType(i.ElementType)).ToList();

            // The empty axis receives the removed identities plus every non-filter-only default
            // whose type was not among them. Example: the column holds time T and element E of
            // default type X, and the defaults are E0 of type X and A0 of type Y (not
            // filter-only). E leaves the column, and the row receives E and A0 but not E0.
            IEnumerable<ReportElementIdentity> identitiesToAdd = identitiesToRemove.Union(requestBuildData.Defaults.Where(
                d => !elementHelper.IsFilterOnly(d) && !identitiesToRemove.Any(i => i.ElementType.Equals(d.ElementType))));

            foreach (ReportElementType type in identitiesToRemove.Select(i => i.ElementType))
            {
                otherCoordinate.Remove(type);
            }

            // When only default types were on the other axis, nothing remains there. In that case
            // no request is made and the cell is not registered.
            if (otherCoordinate.IsNullOrEmpty())
            {
                return;
            }

            //-------
            // Add the defaults to the empty axis.
            //----
            potentiallyEmptyCriteria.AddRange(identitiesToAdd);
            // Whichever axis was empty, the other axis becomes the column axis and the filled axis
            // becomes the row axis.
            requestInfo.ColumnAxis.AddCoordinate(otherCoordinate);

            //-------
            // The other axis is non-empty, so the report is valid to send, as long as the cell request coordinate is removed 
            // (since its values are basically duplicated elsewhere).
            //----
            requestInfo.RowAxis.AddCoordinate(potentiallyEmptyCriteria);
            // Filter-only defaults, which are kept off both axes, are added to the request as
            // defaults.
            foreach (ReportElementIdentity defaultIdentity in requestBuildData.Defaults.Where(d => elementHelper.IsFilterOnly(d)))
            {
                cellRequest.AddDefault(defaultIdentity);
            }

            AddRestrictedTypes(requestBuildData, restrictedTypes);

            requestBuildData.AddValueRequest(cellRequest, false);

            // The cell is registered to this rebalanced request instead of the shared cell
            // request.
            requestBuildData.AddRequestCell(cellAddress, cellRequest.Id);
        }

        /// <summary>
        /// Reports each unknown identity at the coordinate's address. It counts as removed, with a
        /// Failure, when no filtered identity of its type remains, and as a Warning when another
        /// identity of that type survives. Returns whether any identity was removed and the highest
        /// severity by enum order, or Trivia when there are no unknowns.
        /// </summary>
        private (bool Eliminated, ResultMessageType MessageType) HandleEliminatedElements(SheetValueRequestData requestBuildData,
            FilteredElementIdentitySet identitySet, 
            CoordinateProperties properties)
        {
            bool eliminated = false;
            ResultMessageType messageType = ResultMessageType.Trivia;

            foreach (ReportElementIdentity unknownIdentity in identitySet.UnknownIdentities)
            {
                bool removed = !identitySet.FilteredIdentities.Contains(unknownIdentity.ElementType);
                eliminated |= removed;
                ResultMessageType curMessageType = removed ? ResultMessageType.Failure : ResultMessageType.Warning;

                if (curMessageType > messageType)
                {
                    messageType = curMessageType;
                }

                requestBuildData.Messages.Add(
                    new ReportMessage(
                       string.Format(
                           CultureInfo.CurrentCulture,
                           Strings.DataRefreshRestrictedOrUnknownElementExcluded,
                           this.elementHelper.GetElementTypeName(unknownIdentity.ElementType)),
                       curMessageType,
                       requestBuildData.Sheet.Id, 
                       properties.CoordinateAddress.Row,
                       properties.CoordinateAddress.Column));
            }

            return (eliminated, messageType);
        }

        /// <summary>
        /// Adds at most one message, checking unknown date parts before unknown relative calendar
        /// identities. The severity is Warning when some calendar identity did resolve and Failure
        /// otherwise. A duration type the calendar provider cannot find produces the
        /// unknown-duration message. Returns the severity used, or Trivia when nothing was
        /// reported.
        /// </summary>
        private static ResultMessageType CheckUnresolvedCalendarElements(
            SheetValueRequestData requestBuildData, 
            ICalendarProvider calendarProvider, 
            FilteredElementIdentitySet identitySet, 
            Guid sheetKey, 
            int row, 
            int column)
        {
            var messageType = identitySet.HasResolvedCalendarIdentities ? ResultMessageType.Warning : ResultMessageType.Failure;

            if (identitySet.HasUnknownDateParts)
            {
                // Check if the cause of the unknown element is an unknown calendar element (such as holidays, seasons, holiday-pay-periods, etc.).
                if (identitySet.UnknownDateParts.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDurationType, messageType, sheetKey, row, column));
                }
                else
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDatePart, messageType, sheetKey, row, column));
                }

                return messageType;
            }
            else if (identitySet.HasUnknownRelativeCalendarIdentities)
            {
                // Check if the cause of the unknown element is an unknown calendar element (such as holidays, seasons, holiday-pay-periods, etc.).
                if (identitySet.UnknownRelativeCalendarIdentities.Any(i => calendarProvider.GetDurationType(i.DurationTypeId) == null))
                {
                    requestBuildData.Messages.Add(new ReportMessage(Strings.DataRefreshUnknownDurationType, messageType, sheetKey, row, column));
                }
                else
                {
                    requestBuildData.Messages.Add(
                        new ReportMessage(Strings.DataRefreshUnresolvedRelativeCalendarElement, messageType, sheetKey, row, column));
                }

                return messageType;
            }

            return ResultMessageType.Trivia;
        }

        /// <summary>
        /// Adds the calendar messages from CheckUnresolvedCalendarElements at the cell, plus one
        /// Failure at the cell when date parts remain unresolved.
        /// </summary>
        private static void AddUnresolvedCalendarMessages(SheetValueRequestData requestBuildData, ICalendarProvider calendarProvider, Sheet sheet, CellAddress cellAddress, FilteredElementIdentitySet identitySet)
        {
            CheckUnresolvedCalendarElements(requestBuildData, calendarProvider, identitySet, sheet.Id, cellAddress.Row, cellAddress.Column);

            if (identitySet.HasUnresolvedDateParts)
            {
                string message;

                // When none of the unresolved parts has the year duration type of its calendar,
                // the missing-year message is used. Otherwise the parts include a year but still
                // do not resolve.
                if (!identitySet.UnresolvedDateParts.Any(dp => dp.DurationTypeId == (calendarProvider.GetCalendar(dp.CalendarId).YearDuration?.Id ?? "0")))
                {
                    message = Strings.DataRefreshSegmentDateIntersectionMissingYear;
                }
                else
                {
                    message = Strings.DataRefreshSegmentDateIntersectionDoesntResolve;
                }

                requestBuildData.Messages.Add(new ReportMessage(message, ResultMessageType.Failure, sheet.Id, cellAddress.Row, cellAddress.Column));
            }
        }

        /// <summary>
        /// Forwards each restricted type to the sheet data, and adds nothing for an empty sequence.
        /// </summary>
        private static void AddRestrictedTypes(SheetValueRequestData requestBuildData, IEnumerable<ReportElementType> restrictedTypes)
        {
            foreach (var type in restrictedTypes)
            {
                requestBuildData.AddRestrictedType(type);
            }
        }
    }
}
