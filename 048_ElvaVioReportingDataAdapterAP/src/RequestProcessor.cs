/*
 * Turns a two-axis report value request into a planning-client custom report values request,
 * submits it, and converts the reply into a report value result. The constructor checks its inputs
 * and builds the helpers. Process then sets request traits and zero suppression and calls
 * CreateAxes, which runs the analyzer, places default members and turns every report coordinate
 * into segments, tiers and rollups. After that it submits the request, maps client and HTTP
 * failures to result messages or exceptions, and hands the reply to ProcessResponse. CreateAxes
 * must run before ProcessResponse, because it fills the value axes whose expansion flags the
 * response decoding reads. Defaults data and the result builder are shared, mutable state that
 * both phases update.
 */
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.Cancel;
using ElvaVio.Planning.Client.CustomReportValues;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Each instance holds the axes, defaults and result builder of one request, and all messages
    /// and values accumulate in the builder created by the constructor.
    /// </summary>
    internal class RequestProcessor
    {
        /// <summary>
        /// Becomes the message of the authorization exception raised on an HTTP forbidden reply;
        /// when it is null, the web exception's own message is used.
        /// </summary>
        internal string ForbiddenUserErrorMessage { get; set; }

        /// <summary>
        /// Only when this is true and the token can be canceled does the request get an id, and a
        /// cancel request can be sent to the server only if that id exists.
        /// </summary>
        internal bool ShouldCancellationRequestBeIssued { get; set; }

        /// <summary>
        /// Pairs a planning-client axis with the id of the report axis it was built from, and
        /// records whether any of that axis's coordinates was an expansion.
        /// </summary>
        private class ValueAxis
        {
            public Axis Axis { get; set; }

            /// <summary>
            /// ConvertAxis sets this with OR, so a single expansion coordinate marks the whole
            /// axis; ProcessResponse passes the flag on to the response decoder.
            /// </summary>
            public bool HasExpansions { get; set; }

            public int ReportAxisId { get; set; }

            public bool IsRowAxis { get; set; }
        }

        /// <summary>
        /// Folder name given to the debug serializer for both the outgoing request and the reply,
        /// so the two land side by side.
        /// </summary>
        private const string DebugOutputSubdirectory = "GetValues";

        /// <summary>
        /// A snapshot of the request's axes; its row and column indexes line up with those of the
        /// value axes.
        /// </summary>
        private readonly ReportAxis[] reportAxes;
        /// <summary>
        /// Fixed at two slots; the constructor rejects any request whose axis count differs, and
        /// CreateAxes fills both slots.
        /// </summary>
        private readonly ValueAxis[] valueAxes = new ValueAxis[2];

        private readonly ReportValueRequest request;
        private readonly IPlanningDataProvider dataProvider;
        /// <summary>
        /// Converts calendar identities, together with an optional context, into request elements
        /// for calendar tiers.
        /// </summary>
        private readonly CalendarConverter calendarConverter;
        /// <summary>
        /// A single builder is also handed to the request analyzer, so analysis messages and
        /// response values end up in the same result.
        /// </summary>
        private readonly ReportValueResultBuilder resultBuilder;
        private readonly IPlanningElementTypeFactory elementTypeFactory;
        private readonly IPlanningClientExceptionHandler planningClientExceptionHandler;
        /// <summary>
        /// Built from the request, changed during axis conversion (axis registration and required
        /// restricted types), and finally applied to the result through SetDefaults.
        /// </summary>
        private readonly DefaultsData defaultsData;
        private readonly AdapterSettings adapterSettings;
        /// <summary>
        /// Read from the instance feature flags; AddElements uses it to decide whether a lone
        /// restricted-type member is wrapped in its own rollup.
        /// </summary>
        private readonly bool useRestrictedTypeRollups;

        /// <summary>
        /// Decides which report axis each element type belongs to, and whether an axis is a time,
        /// account or level axis.
        /// </summary>
        private readonly ReportRequestAnalyzer requestAnalyzer;

        /// <summary>
        /// The calendar result is not checked here; it goes straight into the calendar converter.
        /// </summary>
        public RequestProcessor(
            IPlanningDataProvider dataProvider,
            CalendarResult calendarResult,
            ReportValueRequest request,
            IPlanningElementTypeFactory elementTypeFactory,
            IPlanningClientExceptionHandler planningClientExceptionHandler,
            AdapterSettings adapterSettings,
            InstanceProductFeatures instanceFeatures)
        {
            if (dataProvider == null)
            {
                throw new ArgumentNullException(nameof(dataProvider));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            this.request = request;
            this.adapterSettings = adapterSettings ?? throw new ArgumentNullException(nameof(adapterSettings));
            // Calls HasFlag on the feature flag value.
            this.useRestrictedTypeRollups = instanceFeatures.HasFlag(InstanceProductFeatures.RestrictedTypeRollups);
            this.elementTypeFactory = elementTypeFactory ?? throw new ArgumentNullException(nameof(elementTypeFactory));
            this.planningClientExceptionHandler = (planningClientExceptionHandler ?? throw new ArgumentNullException(nameof(planningClientExceptionHandler)));
            this.calendarConverter = new CalendarConverter(calendarResult, elementTypeFactory);
            // Copying the axes to an array fixes their count and order for the length check and
            // for index access later on.
            this.reportAxes = request.Axes.ToArray();
            this.resultBuilder = new ReportValueResultBuilder(request.RequestProperties);

            // This check runs after the result builder has been created. A request with one axis
            // or three axes fails here, because the value axis array always has two slots.
            if (this.reportAxes.Length != valueAxes.Length)
            {
                throw new ArgumentException("Request must have exactly two axes.", nameof(request));
            }

            this.dataProvider = dataProvider;

            this.defaultsData = new DefaultsData(request);
            this.requestAnalyzer = new ReportRequestAnalyzer(request, this.defaultsData, this.elementTypeFactory, this.resultBuilder);
        }

        /// <summary>
        /// Cancellation seen before or after submission returns the current result without
        /// throwing. Cancellation during submission rethrows, after a cancel request has been sent
        /// when the request carries an id.
        /// </summary>
        public async Task<ReportValueResult> Process(CancellationToken cancellationToken)
        {
            ReportValueResult valueResult;

            DataAdapterEventSource.Log.RequestCreationStarted(this.request.RequestProperties);
            var planningRequest = new CustomReportValuesRequest
            {
                RequestInfo = this.CreateRequestInfo(this.request.RequestProperties),
            };

            // The id is attached only when it can be used. The cancellation catch block tests for
            // its presence to decide whether to notify the server.
            if (cancellationToken.CanBeCanceled && this.ShouldCancellationRequestBeIssued)
            {
                planningRequest.RequestId = new RequestId(Guid.NewGuid());
            }

            // Zero results are kept when requested (no suppression); otherwise rows with no data
            // are suppressed.
            planningRequest.Report.SuppressDataOption = this.request.IncludeZeroResults
                ? SuppressDataOption.None
                : SuppressDataOption.Rows;

            // A false return from CreateAxes leaves the result as it is: no failure flag is set,
            // though messages added by the analyzer remain in it.
            if (!this.CreateAxes(planningRequest))
            {
                return this.resultBuilder.Result;
            }

            DataAdapterEventSource.Log.RequestCreationCompleted(this.request.RequestProperties);

            // Errors collected during analysis or conversion stop the request before submission
            // and mark it as failed.
            if (this.resultBuilder.Result.HasErrors)
            {
                this.resultBuilder.SetRequestFailed();
                return this.resultBuilder.Result;
            }

            // A cancellation raised while the request was being built returns the result without
            // contacting the server.
            if (cancellationToken.IsCancellationRequested)
            {
                return this.resultBuilder.Result;
            }

            DebugHelper.Serialize(this.request.RequestProperties.RequestId, planningRequest, RequestProcessor.DebugOutputSubdirectory, this.adapterSettings);

            try
            {
                DataAdapterEventSource.Log.RequestSubmissionStarted(this.request.RequestProperties);
                // ConfigureAwait(false) lets the rest of the method run on any thread rather than
                // on the captured context.
                CustomReportValuesResponse data = await this.dataProvider.SubmitAsync(planningRequest, cancellationToken).ConfigureAwait(false);
                DataAdapterEventSource.Log.RequestSubmissionCompleted(this.request.RequestProperties);
                DebugHelper.Serialize(this.request.RequestProperties.RequestId, data, RequestProcessor.DebugOutputSubdirectory, this.adapterSettings);

                // When cancellation arrives with the reply, the reply is not decoded and the
                // result so far is returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    return this.resultBuilder.Result;
                }

                DataAdapterEventSource.Log.ResponseProcessingStarted(this.request.RequestProperties);
                valueResult = this.ProcessResponse(data, cancellationToken);
                DataAdapterEventSource.Log.ResponseProcessingCompleted(this.request.RequestProperties);
                return valueResult;
            }
            catch (WebException ex) when (ex.IsHttpUnauthorised())
            {
                throw new AuthenticationException(ex.Message, ex);
            }
            catch (WebException ex) when (ex.IsHttpForbidden())
            {
                throw new AuthorizationException(this.ForbiddenUserErrorMessage ?? ex.Message, ex);
            }
            catch (MaxSecuredFiltersExceededException ex)
            {
                // The detailed message is built only when the exception's data has at least two
                // entries. It reads the SecuredDimensions and Combinations keys; any value that is
                // missing or not a string formats as empty.
                if (ex.Data.Count >= 2)
                {
                    string securedDimensions = ex.Data["SecuredDimensions"] as string;
                    string combinations = ex.Data["Combinations"] as string;
                    this.resultBuilder.AddMessage(
                        ResultMessageType.Error,
                        string.Format(
                            CultureInfo.CurrentCulture, Strings.MaxSecuredDimFilterCombinationsReachedMessage,
                            securedDimensions,
                            combinations));
                }
                else
                {
                    this.resultBuilder.AddMessage(ResultMessageType.Error, Strings.UnexpectedExceptionMessage);
                }

                this.resultBuilder.SetRequestFailed();
                return this.resultBuilder.Result;
            }
            catch (PlanningClientException pce) when (pce.MessageKey == "show-message")
            {
                var exception = this.planningClientExceptionHandler.ToDataSourceException(pce);
                Logger.LogException(exception);
                this.resultBuilder.AddMessage(ResultMessageType.Error, exception.Message);
                this.resultBuilder.SetRequestFailed();
                return this.resultBuilder.Result;
            }
            catch (PlanningClientException ex) when (!IsUnexpectedError(ex.MessageKey))
            {
                return resultBuilder.Result;
            }
            catch (OperationCanceledException)
            {
                // The cancel request is fire-and-forget, and the bare throw preserves the original
                // cancellation exception and its stack.
                if (planningRequest.RequestId != null)
                {
                    this.IssueCancellation(planningRequest.RequestId);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns null when the properties are null or empty; otherwise each key and value pair
        /// becomes one trait. Process passes the request's own properties, so the collection
        /// checked is the one iterated.
        /// </summary>
        private RequestInfo CreateRequestInfo(RequestProperties requestProperties)
        {
            if (requestProperties.Properties?.Any() != true)
            {
                return null;
            }

            RequestInfo requestInfo = new RequestInfo();
            foreach (var properties in this.request.RequestProperties.Properties)
            {
                requestInfo.Traits.Add(new RequestInfoTrait(properties.Key, properties.Value));
            }

            return requestInfo;
        }

        /// <summary>
        /// Sends a cancel request for the given id under a separate token source and attaches a
        /// continuation that logs failures; the call is not awaited. The catch blocks cover
        /// exceptions thrown while starting the call. Non-critical ones are logged and critical
        /// ones propagate.
        /// </summary>
        private void IssueCancellation(RequestId requestId)
        {
            try
            {
                using (var cancelCancellationTokenSource = new CancellationTokenSource())
                {
                    this.dataProvider
                        .SubmitAsync(
                            new CancelRequest { RequestId = requestId },
                            cancelCancellationTokenSource.Token)
                        .ContinueWith(
                            (task) =>
                            {
                                // The test holds both for a null response and for one whose
                                // Success is false.
                                if (task.Result?.Success != true)
                                {
                                    // Null entries are dropped, so each log line has a message to
                                    // read key, type and text from.
                                    var failureMessages = task.Result?.Messages?.Where(m => m != null);

                                    if (failureMessages != null)
                                    {
                                        foreach (var m in failureMessages)
                                        {
                                            Logger.WriteError(
                                                @"Custom report values cancellation request failed. RequestId={0}, Key = {1}, Type = {2}, Text = {3}",
                                                requestId.Id,
                                                m.Key,
                                                m.MessageType,
                                                m.Text);
                                        }
                                    }
                                }
                            },
                            cancelCancellationTokenSource.Token,
                            TaskContinuationOptions.None,
                            TaskScheduler.Current);
                }
            }
            catch (AggregateException ex) when (!ex.Flatten().InnerException.IsCriticalException())
            {
                Logger.LogException(ex);
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Only error-type messages count, and the first one with an unexpected key returns true.
        /// An empty sequence, or one with only warnings, returns false.
        /// </summary>
        private static bool ContainsUnexpectedErrors(IEnumerable<Message> messages)
        {
            var errors = messages.Where(m => m.MessageType == MessageType.Error);

            foreach (var error in errors)
            {
                if (IsUnexpectedError(error.Key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exactly three keys are treated as non-fatal; any other key, null included, counts as
        /// unexpected. This rule serves both for reply messages and for client exception keys.
        /// </summary>
        private static bool IsUnexpectedError(string messageKey)
        {
            // The following messages are non-fatal errors.
            if (messageKey == "no-accounts-match-attributes" ||
                messageKey == "no-dims-match-attributes" ||
                messageKey == "no-levels-match-attributes")
            {
                return false;
            }

            return true;
        }

        private ReportValueResult ProcessResponse(CustomReportValuesResponse response, CancellationToken cancellationToken)
        {
            // A failed reply is marked as failed only if it contains an unexpected error. A reply
            // whose errors are all "no ... match attributes" returns an unflagged, possibly empty
            // result.
            if (!response.Success)
            {
                if (ContainsUnexpectedErrors(response.Messages))
                {
                    this.resultBuilder.SetRequestFailed();
                }

                return this.resultBuilder.Result;
            }

            // Each message becomes a block of Type, Key and Text lines followed by a blank line.
            // With no messages the text is empty and nothing is logged.
            var aggregate = response.Messages.Aggregate(
                new StringBuilder(),
                (sb, message) => sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "Type: {0}{1}Key: {2}{3}Text: {4}{5}",
                        message.MessageType,
                        Environment.NewLine,
                        message.Key,
                        Environment.NewLine,
                        message.Text,
                        Environment.NewLine).AppendLine());

            var messages = aggregate.ToString();

            if (!string.IsNullOrEmpty(messages))
            {
                StringBuilder logMessage = new StringBuilder();
                logMessage.AppendFormat(CultureInfo.InvariantCulture, "{0} messages:", nameof(CustomReportValuesResponse));
                logMessage.AppendLine().AppendLine();
                logMessage.AppendLine(messages);
                Logger.WriteInformation(logMessage.ToString());
            }

            // Maps each requested identity to itself, taken from the axis coordinate criteria,
            // then the filters, then the global defaults. Duplicates collapse into one key, and
            // the last occurrence in that order supplies the stored instance.
            Dictionary<ReportElementIdentity, ReportElementIdentity> requestedIdentities = new Dictionary<ReportElementIdentity, ReportElementIdentity>();
            
            foreach (var identity in this.request.Axes.SelectMany(c => c.Coordinates).SelectMany(c => c.Criteria.ElementIdentities).Concat(this.request.Filters).Concat(this.request.GlobalDefaults))
            {
                requestedIdentities[identity] = identity;
            }

            // The axis ids label the row and column coordinate results, so the caller can match
            // them to its own axes.
            int reportRowAxisId = this.reportAxes[ReportAxes.RowAxisIndex].Id;
            int reportColumnAxisId = this.reportAxes[ReportAxes.ColumnAxisIndex].Id;

            // The expansion flags come from the value axes filled in CreateAxes, so this method
            // depends on CreateAxes having run first.
            var responseValueData = new ResponseValueData(
                response,
                this.calendarConverter,
                this.defaultsData,
                this.elementTypeFactory,
                requestedIdentities,
                this.valueAxes[ReportAxes.RowAxisIndex].HasExpansions,
                this.valueAxes[ReportAxes.ColumnAxisIndex].HasExpansions,
                reportRowAxisId,
                reportColumnAxisId,
                this.adapterSettings);

            AxisCoordinateResult rowResult = new AxisCoordinateResult(reportRowAxisId);
            AxisCoordinateResult columnResult = new AxisCoordinateResult(reportColumnAxisId);

            // On cancellation the loop stops early, but the coordinates and values gathered so far
            // are still added with the defaults and returned.
            foreach (var criteriaResult in responseValueData.CriteriaResults)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
 
                switch (criteriaResult.Value.Type)
                {
                    case CriteriaType.Row:
                        rowResult.AddCoordinate(criteriaResult.Key);
                        break;

                    case CriteriaType.Column:
                        columnResult.AddCoordinate(criteriaResult.Key);
                        break;

                    // Cells without a payload are skipped. If the builder already holds a value
                    // for the key, the first value stays. Cells flagged invalid record an
                    // invalid-criteria entry instead of a value.
                    case CriteriaType.Cell:
                        var cell = criteriaResult.Value.Cell;

                        if (cell != null)
                        {
                            if (!this.resultBuilder.Result.GetResult(criteriaResult.Key).HasValue)
                            {
                                if (cell.Invalid != YesNo.Yes)
                                {
                                    this.resultBuilder.AddValue(new ReportValue(cell.Value), criteriaResult.Key);
                                }
                                else
                                {
                                    this.resultBuilder.AddValueForInvalidCriteria(criteriaResult.Key);
                                }
                            }
                        }

                        break;
                }
            }

            // Coordinate results are added only when they contain at least one coordinate, so an
            // axis with no matches adds nothing.
            if (rowResult.HasCoordinates)
            {
                this.resultBuilder.AddCoordinateResult(rowResult);
            }

            if (columnResult.HasCoordinates)
            {
                this.resultBuilder.AddCoordinateResult(columnResult);
            }

            // Defaults are applied after all values and coordinates so that they complete the
            // finished result.
            this.resultBuilder.SetDefaults(this.defaultsData);
            return this.resultBuilder.Result;
        }

        /// <summary>
        /// Returns false when there are no axes, when the analyzer rejects the request, or when an
        /// axis ends up with no segments. Process then returns the result without marking it
        /// failed. Both value axes are created before analysis, so they exist even when analysis
        /// fails.
        /// </summary>
        private bool CreateAxes(CustomReportValuesRequest planningRequest)
        {
            if (this.reportAxes.Length == 0)
            {
                return false;
            }

            // The row axis becomes the Y axis and the column axis becomes the X axis.
            this.valueAxes[ReportAxes.RowAxisIndex] = new ValueAxis { Axis = planningRequest.Report.AddYAxis(), IsRowAxis = true, ReportAxisId = this.reportAxes[ReportAxes.RowAxisIndex].Id };
            this.valueAxes[ReportAxes.ColumnAxisIndex] = new ValueAxis { Axis = planningRequest.Report.AddXAxis(), ReportAxisId = this.reportAxes[ReportAxes.ColumnAxisIndex].Id };

            if (!this.requestAnalyzer.Analyze())
            {
                return false;
            }

            // Create a segment for each set of defaults on non-displayed or restricted axis
            Segment defaultSegment = null;
            // Default sets are grouped by element type. A type the analyzer places on a report
            // axis is registered for that axis and filled in per coordinate by ConvertAxis. Every
            // other type goes into one shared filter segment, created on first need, with rollups
            // on. For example, two unplaced default types give one filter axis holding one segment
            // with two tiers.
            foreach (var grouping in this.defaultsData.DefaultSets)
            {
                var reportAxis = this.requestAnalyzer.GetAxisForType(grouping.Key);

                if (reportAxis != null)
                {
                    this.defaultsData.RegisterAxisType(reportAxis.Id, grouping.Key);
                }
                else
                {
                    if (defaultSegment == null)
                    {
                        Axis filterAxis = planningRequest.Report.AddFilterAxis();
                        defaultSegment = filterAxis.AddSegment();
                    }

                    this.AddElements(
                        defaultSegment,
                        grouping.Key.Id as PlanningElementTypeIdentity,
                        grouping.Cast<IPlanningElementIdentity>(),
                        true);
                }
            }

            // The report axes and value axes share an index, so each report axis fills its own
            // value axis. An axis left with no segments after consolidation, for example because
            // every coordinate was invalid, makes the request stop.
            for (int i = 0; i < this.reportAxes.Length; ++i)
            {
                this.ConvertAxis(this.reportAxes[i], this.valueAxes[i]);
                this.valueAxes[i].Axis.ConsolidateSegments();

                if (this.valueAxes[i].Axis.Segments.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one detached segment per coordinate and attaches it only if the coordinate, or
        /// the defaults, supply the required time, account or level element for that axis kind. The
        /// set of types in the segment decides which default types are added afterwards.
        /// </summary>
        private void ConvertAxis(ReportAxis reportAxis, ValueAxis valuesAxis)
        {
            foreach (var coordinate in reportAxis.Coordinates)
            {
                Segment segment = Axis.CreateSegment();
                bool timeAdded = false;
                bool accountAdded = false;
                bool levelAdded = false;
                bool invalidAxis = false;
                HashSet<PlanningElementTypeIdentity> segmentTypes = new HashSet<PlanningElementTypeIdentity>();

                // The elements of an expansion coordinate are added one by one, without rollups,
                // so each yields its own value; other coordinates roll their elements up.
                var expansion = coordinate as ReportExpansionCoordinate;
                bool hasExpansion = expansion != null;
                bool hasCommonCriteria = hasExpansion && expansion.HasCommonCriteria;

                valuesAxis.HasExpansions |= hasExpansion;

                // The context is the first context-type element, taken from the common criteria
                // when present and otherwise from the coordinate's own criteria; calendar
                // conversion uses it.
                PlanningContextElementIdentity contextId = (hasCommonCriteria ? expansion.CommonCriteria : coordinate.Criteria).OfType(elementTypeFactory.ContextElementType).FirstOrDefault() as PlanningContextElementIdentity;

                // These two sets track which common criteria types were merged into leaf elements,
                // so the second pass can add only those left over.
                var commonCriteriaTypes = (hasExpansion && expansion.HasCommonCriteria) ? new HashSet<ReportElementType>(expansion.CommonCriteria.ElementTypes) : null;
                var usedCommonTypes = hasCommonCriteria ? new HashSet<ReportElementType>() : null;

                // Handles one criteria set, grouped by element type. Context elements never become
                // tiers, because they only feed calendar conversion.
                void ConvertElements(ReportElementCriteria criteria, bool createRollups)
                {
                    foreach (var grouping in criteria.ElementIdentities.GroupBy(id => id.ElementType))
                    {
                        if (grouping.Key.KnownElementType == KnownElementType.Context)
                        {
                            continue;
                        }

                        // A type is a common criterion at leaf level when it appears both in the
                        // coordinate and in the common criteria. On the second pass, types already
                        // merged are skipped so they are not added twice.
                        bool isCommonCriteriaAtLeaf = hasCommonCriteria && commonCriteriaTypes.Contains(grouping.Key);

                        if (isCommonCriteriaAtLeaf)
                        {
                            if (usedCommonTypes?.Contains(grouping.Key) ?? false)
                            {
                                continue;
                            }
                        }

                        PlanningElementTypeIdentity elementTypeId = grouping.Key.Id as PlanningElementTypeIdentity;
                        segmentTypes.Add(elementTypeId);

                        // Time elements are either merged with the common calendar elements or
                        // added plainly. The continue skips the account and level flags and the
                        // restricted-type registration for time.
                        if (grouping.Key.KnownElementType == KnownElementType.Time)
                        {
                            IEnumerable<PlanningCalendarElementIdentity> calendarElementIds = grouping.Cast<PlanningCalendarElementIdentity>();

                            if (isCommonCriteriaAtLeaf && !createRollups)
                            {
                                this.AddExpansionTimeElements(segment, calendarElementIds, expansion.CommonCriteria.OfType(grouping.Key).Cast<PlanningCalendarElementIdentity>(), contextId);
                                usedCommonTypes.Add(grouping.Key);
                            }
                            else
                            {
                                this.AddTimeElements(segment, calendarElementIds, contextId, createRollups);
                            }

                            timeAdded = true;
                            continue;
                        }

                        // Attribute types count as account or level elements for the axis validity
                        // checks further on.
                        if (elementTypeId.EntityType == EntityType.Account || elementTypeId.EntityType == EntityType.AccountAttribute)
                        {
                            accountAdded = true;
                        }
                        else if (elementTypeId.EntityType == EntityType.Level || elementTypeId.EntityType == EntityType.LevelAttribute)
                        {
                            levelAdded = true;
                        }

                        IEnumerable<IPlanningElementIdentity> elementIds = grouping.Cast<IPlanningElementIdentity>();

                        // Each leaf element becomes its own rollup together with all common
                        // elements: leaves A and B with common X give rollups {A, X} and {B, X}.
                        if (isCommonCriteriaAtLeaf && !createRollups)
                        {
                            AddCartesianRollups(segment, elementTypeId, elementIds, expansion.CommonCriteria.OfType(grouping.Key).Cast<IPlanningElementIdentity>());
                            usedCommonTypes.Add(grouping.Key);
                        }
                        else
                        {
                            this.AddElements(segment, elementTypeId, elementIds, createRollups);
                        }

                        // Register all element types that have overriden default members on this axis.
                        var planningElementType = grouping.Key as PlanningElementType;

                        // A restricted type is registered at most once, and only when its members
                        // on this axis match the defaults.
                        if (defaultsData.IsRestrictedType(planningElementType)
                            && !defaultsData.IsRequiredRegisteredType(planningElementType)
                            && defaultsData.HasDefaultsMatch(reportAxis.Id, planningElementType, grouping))
                        {
                            defaultsData.AddRequiredRegisteredType(planningElementType);
                        }
                    }
                }

                // The first pass uses the coordinate's own criteria, with rollups only when it is
                // not an expansion.
                ConvertElements(coordinate.Criteria, !hasExpansion);

                // Convert common criteria at leaf
                if (hasExpansion && expansion.HasCommonCriteria)
                {
                    // The second pass runs only when some common types never appeared at leaf
                    // level. For example, common types {Time, Account} with only Time at the leaf
                    // leave Account, which is then added as a rollup. Because rollups are on in
                    // that pass, nothing goes through the merge branches again.
                    if (commonCriteriaTypes?.IsProperSupersetOf(usedCommonTypes) ?? false)
                    {
                        // Not all of the common criteria are leaves in the expansion coordinate. Convert any extra elements.
                        ConvertElements(expansion.CommonCriteria, true);
                    }
                }

                // Check if there is a default element on time axis
                if (this.requestAnalyzer.IsTimeAxis(reportAxis) &&
                    !timeAdded &&
                    !this.requestAnalyzer.DefaultsIncludeTime)
                {
                    invalidAxis = true;
                }

                // Check if there is a default element on account axis
                if (this.requestAnalyzer.IsAccountAxis(reportAxis) &&
                    !accountAdded &&
                    !this.requestAnalyzer.DefaultsIncludeAccount)
                {
                    invalidAxis = true;
                }

                // Check if there is a default element on level axis
                if (this.requestAnalyzer.IsLevelAxis(reportAxis) &&
                    !levelAdded &&
                    !this.requestAnalyzer.DefaultsIncludeLevel)
                {
                    invalidAxis = true;
                }

                // The segment is attached before the defaults are added to it; because the same
                // object is changed afterwards, those additions are still sent.
                if (!invalidAxis)
                {
                    valuesAxis.Axis.AddSegment(segment);

                    // A default type is added to this coordinate only if the analyzer places it on
                    // this axis and the coordinate does not already hold that type. Defaults are
                    // always added as rollups.
                    foreach (var defaultElementTypeGroup in this.defaultsData.DefaultSets)
                    {
                        PlanningElementTypeIdentity defaultElementTypeId = defaultElementTypeGroup.Key.Id as PlanningElementTypeIdentity;

                        // If there's no default defined for the axis then the value using the defaults set
                        // shouldn't be added to this coordinate.
                        if (this.requestAnalyzer.GetAxisForType(defaultElementTypeGroup.Key) == reportAxis &&
                            !segmentTypes.Contains(defaultElementTypeId))
                        {
                            PlanningElementTypeIdentity defaultTimePlanningElementTypeId = defaultElementTypeGroup.Key.Id as PlanningElementTypeIdentity;
                            // Time defaults go through the calendar converter with the
                            // coordinate's context; every other type goes through AddElements.
                            if (defaultTimePlanningElementTypeId == elementTypeFactory.TimeElementType.Id)
                            {
                                AddTimeElements(segment, defaultElementTypeGroup.Cast<PlanningCalendarElementIdentity>(), contextId, true);
                            }
                            else
                            {
                                AddElements(
                                    segment,
                                    defaultTimePlanningElementTypeId,
                                    defaultElementTypeGroup.Cast<IPlanningElementIdentity>(),
                                    true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests for the time type are delegated with no context. Any other type gets one tier.
        /// With rollups on and more than one member, a single rollup holds them all: [A, B] gives
        /// rollup {A, B}. Otherwise each member is its own element, giving separate values for A
        /// and B.
        /// </summary>
        private void AddElements(
            Segment segment,
            PlanningElementTypeIdentity typeId,
            IEnumerable<IPlanningElementIdentity> elementIds,
            bool createRollup)
        {
            // Use the calendar converter to convert calendar elements
            if (typeId == this.elementTypeFactory.TimeElementType.Id)
            {
                this.AddTimeElements(segment, elementIds.Cast<PlanningCalendarElementIdentity>(), null, createRollup);
                return;
            }

            Tier tier = CreateTier(segment, typeId);

            // The list is materialized once so that it can be counted and then iterated.
            var ids = elementIds.ToList();

            if (ids.Count > 1 && createRollup)
            {
                // Instead of a rollup-expr, we'll create a rollup so that subtotals/grand totals will
                // be taken into account later.
                var rollup = tier.AddRollup();

                foreach (var id in ids)
                {
                    rollup.AddElement(id.Id, ConvertToPlanningRollupMode(id.RollupMode));
                }
            }
            else
            {
                // If we're using restricted type rollup, we need to create a rollup that is somewhat pointless
                // This applies only when there is a single member on an axis
                // as the Planning Client will return same data in different restricted typed rollups.
                // This means that no totals and subtotals will be computed properly.
                if (this.useRestrictedTypeRollups &&
                    ids.Count == 1 &&
                    this.defaultsData.IsRestrictedType(ids[0].ElementType)
                    && ids[0] is TypeElementIdentity typeElementIdentity)
                {
                    Rollup restrictedRollup = tier.AddRollup();
                    restrictedRollup.AddElement(typeElementIdentity.Id, ConvertToPlanningRollupMode(typeElementIdentity.RollupMode));
                    return;
                }

                foreach (var id in ids)
                {
                    tier.AddElement(id.Id, ConvertToPlanningRollupMode(id.RollupMode));
                }
            }
        }

        /// <summary>
        /// The tier is bound to the entity id when the type identity has one, and otherwise only to
        /// the element type.
        /// </summary>
        private static Tier CreateTier(Segment segment, PlanningElementTypeIdentity typeId)
        {
            Tier tier;
            if (typeId.HasEntityId)
            {
                tier = segment.AddTier(typeId.EntityType.GetElementType(), typeId.EntityId);
            }
            else
            {
                tier = segment.AddTier(typeId.EntityType.GetElementType());
            }

            return tier;
        }

        /// <summary>
        /// With rollups on, the whole group becomes one calendar element; otherwise each identity
        /// becomes its own element. The context may be null when called through AddElements.
        /// </summary>
        private void AddTimeElements(Segment segment, IEnumerable<PlanningCalendarElementIdentity> elementIdGroup, PlanningContextElementIdentity contextId, bool createRollup)
        {
            Tier tier = segment.AddTier(ElvaVio.Planning.Client.ElementType.Calendar);

            if (createRollup)
            {
                RequestElement calendarElement = this.calendarConverter.GetCalendarElement(elementIdGroup, contextId);
                tier.AddElement(calendarElement);
            }
            else
            {
                foreach (var identity in elementIdGroup)
                {
                    RequestElement calendarElement = this.calendarConverter.GetCalendarElement(new[] { identity }, contextId);
                    tier.AddElement(calendarElement);
                }
            }
        }

        /// <summary>
        /// Down maps to descendants and DownAndHere to descendants and self; every other mode,
        /// including unknown values, maps to self.
        /// </summary>
        private static RollupMode ConvertToPlanningRollupMode(ReportElementRollupMode reportElementCategory)
        {
            switch (reportElementCategory)
            {
                case ReportElementRollupMode.Down:
                    return RollupMode.Descendants;
                case ReportElementRollupMode.DownAndHere:
                    return RollupMode.DescendantsAndSelf;
                default:
                    return RollupMode.Self;
            }
        }

        /// <summary>
        /// Adds a calendar tier to the segment for an expansion,
        /// appending all the common element identities to each element.
        /// </summary>
        /// <param name="segment">The segment to add the calendar tier to.</param>
        /// <param name="elementIds">The element identities</param>
        /// <param name="commonElementIds">The common element identities</param>
        /// <param name="contextId">The context associated with calendar or fiscal elements</param>
        private void AddExpansionTimeElements(
            Segment segment,
            IEnumerable<PlanningCalendarElementIdentity> elementIds,
            IEnumerable<PlanningCalendarElementIdentity> commonElementIds,
            PlanningContextElementIdentity contextId)
        {
            Tier tier = segment.AddTier(ElvaVio.Planning.Client.ElementType.Calendar);

            foreach (PlanningCalendarElementIdentity elementId in elementIds)
            {
                // Each leaf is appended after all common identities, giving one calendar element
                // per leaf. The common sequence is enumerated again for every leaf.
                RequestElement calendarElement = this.calendarConverter.GetCalendarElement(commonElementIds.Append(elementId), contextId);
                tier.AddElement(calendarElement);
            }
        }

        /// <summary>
        /// Builds one rollup per leaf element, each holding that leaf plus every common element,
        /// all in a single tier for the type.
        /// </summary>
        private static void AddCartesianRollups(
            Segment segment,
            PlanningElementTypeIdentity typeId,
            IEnumerable<IPlanningElementIdentity> elementIds,
            IEnumerable<IPlanningElementIdentity> commonElementIds)
        {
            Tier tier = CreateTier(segment, typeId);

            // The projection is lazy, so each enumeration, once per rollup, creates new Element
            // objects and no rollup shares instances with another.
            var commonElements = commonElementIds.Select(e => new Element
            {
                Id = e.Id,
                RollupMode = ConvertToPlanningRollupMode(e.RollupMode)
            });

            foreach (var id in elementIds)
            {
                var rollup = tier.AddRollup();
                rollup.AddElement(id.Id, ConvertToPlanningRollupMode(id.RollupMode));
                rollup.AddElements(commonElements);
            }
        }
    }
}
