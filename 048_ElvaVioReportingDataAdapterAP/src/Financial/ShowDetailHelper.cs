/*
 * Builds show-details queries for a planning data provider, sends them, and turns the answer into
 * grid cells. Report elements become model filters, with a ToDate time element built from the
 * calendar and context when both are present, and every detail field goes onto one axis with a row
 * limit. Around the call, debug files may be kept or erased depending on the outcome and the
 * latency. The response is turned lazily into header and data cells, and members with an id get
 * hyperlink formulas. Other calls fetch the available detail-field containers or send a cancel
 * request for an earlier query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
    internal class ShowDetailHelper
    {
        private const string DebugOutputSubdirectory = "ShowDetails";
        /// <summary>
        /// Row cap set on the single request axis.
        /// </summary>
        private readonly int showDetailLimit;
        /// <summary>
        /// Row 0 holds each column's header, so data rows start at this index.
        /// </summary>
        private const int ColumnHeadersRowCount = 1;

        /// <summary>
        /// Data rows check for cancellation only when the row index is a multiple of this value,
        /// that is at rows 200, 400 and so on, which keeps the per-cell cost low.
        /// </summary>
        private const int BatchCellsCancellationCounter = 200;

        private readonly IPlanningDataProvider provider;
        private readonly AdapterSettings adapterSettings;

        public ShowDetailHelper(IPlanningDataProvider provider, int showDetailLimit, AdapterSettings adapterSettings)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this.adapterSettings = adapterSettings ?? throw new ArgumentNullException(nameof(adapterSettings));
            this.showDetailLimit = showDetailLimit;
        }

        public async Task<ShowDetailsResult> GetShowDetailsResult(ShowDetailRequest requestData, DataInstance dataInstance, CalendarResult calendarResult, Collection<DetailField> detailFields, CancellationToken cancellationToken)
        {
            ElvaVio.Planning.Client.ShowDetailRequest request = null;
            if (detailFields != null)
            {
                Guid guid = Guid.Empty;

                // The CalendarConverter is passed as null when there is no calendar result.
                request = CreateRequest(requestData, detailFields, dataInstance, calendarResult == null ? null : new CalendarConverter(calendarResult));

                // Only log the request if we detect some problematic behavior
                if (this.adapterSettings.LogMode == LogMode.ErrorAndHighLatency)
                {
                    // In ErrorAndHighLatency mode the request is written out under a fresh guid
                    // before sending, so the files exist even if the call hangs; the branch after
                    // the call decides which of them to keep.
                    guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
                    DebugHelper.Serialize(guid, request, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                }

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                var showDetailResponse = await this.provider.SubmitAsync(request, cancellationToken)
                    .ConfigureAwait(false);

                stopwatch.Stop();

                // If the token was cancelled, the files are erased. If
                // LowLatencyContainerDebugFiles is set, the response is written too and everything
                // is kept. A failed response has its error logged and the files erased, and so
                // does a call faster than LatencyThresholdInMilliseconds. Only a successful but
                // slow call, such as 7000 ms against a 5000 ms threshold, leaves its files in
                // place.
                if (this.adapterSettings.LogMode == LogMode.ErrorAndHighLatency)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // clean up the process files
                        DebugHelper.Erase(guid, showDetailResponse?.LogId, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                    }
                    else if (this.adapterSettings.LowLatencyContainerDebugFiles)
                    {
                        DebugHelper.Serialize(guid, showDetailResponse, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                    }
                    else if (showDetailResponse != null && !showDetailResponse.Success)
                    {
                        DebugHelper.LogError(guid, showDetailResponse, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                        // clean up the process files
                        DebugHelper.Erase(guid, showDetailResponse?.LogId, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                    }
                    else if (stopwatch.ElapsedMilliseconds < this.adapterSettings.LatencyThresholdInMilliseconds)
                    {
                        // clean up the process files
                        DebugHelper.Erase(guid, showDetailResponse?.LogId, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                    }
                }

                // A null response and a missing Output both give the unexpected-error text; only
                // the missing-Output case also carries the response's Details.
                if (showDetailResponse == null)
                {
                    return new ShowDetailsResult(Strings.UnexpectedErrorText);
                }

                if (showDetailResponse.Output == null)
                {
                    return new ShowDetailsResult(Strings.UnexpectedErrorText, showDetailResponse.Details);
                }

                // ProcessResponse is an iterator, so no cells are built here. They are made, and
                // cancellation is checked, when the result's cells are enumerated.
                return new ShowDetailsResult(ProcessResponse(showDetailResponse, cancellationToken));
            }

            // With no detail fields the result is a single cell at row 0, column 0 holding the
            // undefined-fields text.
            return new ShowDetailsResult(new DetailCell(0, 0, Strings.UndefinedDetailFieldsText));
        }

        /// <summary>
        /// Sends a cancel request built from the earlier request's CancelHeaderValue and returns
        /// whether the provider reported success. Non-critical exceptions, whether thrown directly
        /// or wrapped in an AggregateException, are logged and turned into false.
        /// </summary>
        public async Task<bool> IssueCancellationRequest(ElvaVio.Planning.Client.ShowDetailRequest request)
        {
            try
            {
                // This token source is never cancelled, so the cancel request is not tied to any
                // caller's token.
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    var cancelRequest = new ElvaVio.Planning.Client.ShowDetailRequest(true, request.CancelHeaderValue);

                    var showDetailResponse = await provider.SubmitAsync(cancelRequest, cancellationTokenSource.Token)
                        .ConfigureAwait(false);

                    return showDetailResponse.Success;
                }
            }
            catch (AggregateException aggregate) when (!aggregate.Flatten().InnerException.IsCriticalException())
            {
                Logger.LogException(aggregate);
                return false;
            }
            catch (Exception exception) when (!exception.IsCriticalException())
            {
                Logger.LogException(exception);
                return false;
            }
        }
        
        /// <summary>
        /// Gives null when the fetch was cancelled or when the response or its Output is null.
        /// </summary>
        public async Task<ICollection<DetailFieldsContainer>> GetDetailFields(CancellationToken cancellationToken)
        {
            var exportDetailFieldsResponse  = await this.GetExportDetailFieldsResponse(cancellationToken).ConfigureAwait(false);
            return exportDetailFieldsResponse?.Output?.DetailFieldsContainers;
        }
        
        private async Task<ExportDetailFieldsResponse> GetExportDetailFieldsResponse(CancellationToken cancellationToken)
        {
            try
            {
                var exportDetailFieldsRequest = new DetailFieldRequest();
                Guid guid = Guid.NewGuid();
                // The request and the response are serialized under the same guid whatever the log
                // mode, unlike the show-details query.
                DebugHelper.Serialize(guid, exportDetailFieldsRequest, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);

                
                var exportDetailFieldsResponse = await this.provider.SubmitAsync(exportDetailFieldsRequest, cancellationToken)
                    .ConfigureAwait(false);
                
                DebugHelper.Serialize(guid, exportDetailFieldsResponse, ShowDetailHelper.DebugOutputSubdirectory, adapterSettings);
                
                return exportDetailFieldsResponse;
            }
            catch (AggregateException ae) when (ae.Flatten().InnerException is OperationCanceledException)
            {
                // Only cancellation wrapped in an AggregateException is swallowed here; any other
                // exception propagates to the caller.
                return null;
            }
        }

        /// <summary>
        /// Builds the client request. The data source takes the instance code, the effective date,
        /// the version id and the model filters; the version id is null unless ElementsVersion is
        /// an ElementsVersionIdentity. One axis then gets a ShowDetailField per detail field plus
        /// the row limit. A null or empty field list returns null.
        /// </summary>
        private ElvaVio.Planning.Client.ShowDetailRequest CreateRequest(ShowDetailRequest requestData, IEnumerable<DetailField> detailFields, DataInstance dataInstance, CalendarConverter calendarConverter)
        {
            if (detailFields.IsNullOrEmpty())
            {
                return null;
            }

            var showDetailRequest = new ElvaVio.Planning.Client.ShowDetailRequest();
            showDetailRequest.DataSource = new ShowDetailDataSource
            {
                InstanceId = PlanningInstance.GetInstanceCode(dataInstance),
                ModelEffectiveDate = PlanningInstance.GetEffectiveDate(dataInstance),
                ModelVersionId = (requestData.ElementsVersion as ElementsVersionIdentity)?.Id,
                ModelFilters = ShowDetailHelper.CreateShowDetailModelFilters(requestData.Elements, calendarConverter)
            };

            var axis = new ShowDetailRequestAxis();
            foreach (var detailField in detailFields)
            {
                // Fields maps each field's name to its query expression: EnableHyperlink false
                // gives GET_DISPLAY_ID([id]), while true or unset gives [id]. For an Id of "Cost"
                // that is "GET_DISPLAY_ID([Cost])" or "[Cost]".
                showDetailRequest.Fields.Add(detailField.Name, detailField.EnableHyperlink == false ? $"GET_DISPLAY_ID([{detailField.Id}])" : $"[{detailField.Id}]");
                // A blank SortDirection is sent as null. UseDisplayName is sent as null when
                // EnableHyperlink is set and UseDisplayName is true; otherwise its own value,
                // including null, passes through.
                axis.Fields.Add(new ShowDetailField()
                {
                    Field = detailField.Name,
                    Sort = string.IsNullOrWhiteSpace(detailField.SortDirection) ? null : detailField.SortDirection,
                    Members = null,
                    UseDisplayName = detailField.EnableHyperlink.HasValue && detailField.UseDisplayName == true ? null : detailField.UseDisplayName
                });
            }
            axis.Limit = new ShowDetailLimit();
            axis.Limit.RowLimit = this.showDetailLimit;

            // Only this one axis is added, and ProcessResponse reads only the first axis of the
            // answer.
            showDetailRequest.Axes.Add(axis);

            return showDetailRequest;
        }

        /// <summary>
        /// Groups the elements by element type and builds one filter per group, except for Context
        /// and ToDate groups. The first context element's id is kept. The ToDate group is held
        /// until after the loop, then combined with the context into a single ToDate time filter,
        /// or added as an ordinary filter if no context was seen.
        /// </summary>
        private static Collection<ShowDetailModelFilter> CreateShowDetailModelFilters(IEnumerable<ReportElement> elements, CalendarConverter calendarConverter)
        {
            var filters = new Collection<ShowDetailModelFilter>();
            
            // Note: In Planning Model elements, the elements are treated as follows:
            // First PlanningContextElementIdentity is the Time Context that may have multiple values.  There will only be 1 value for the Planning Model use case.
            // Regardless of the other context elements, there will either be 0(CurrentPeriod) or 1(ToDate) associated CalendarElementIdentities present. If there is just the
            // context, the currently selected calendar point will be used in the query.  Otherwise, the calendar element is used in the ToDate operation.
            // All other types are treated as regular filters
            var filterGroupings = elements.GroupBy(g => g.Id.ElementType);
            PlanningContextElementIdentity contextId = null;
            IEnumerable<ReportElement> toDateElements = null;
            PlanningElementTypeIdentity toDateElementTypeId = null;
            foreach (var filterGrouping in filterGroupings)
            {
                if (filterGrouping.Key.KnownElementType == KnownElementType.Context)
                {
                    contextId = filterGrouping.First().Id as PlanningContextElementIdentity;
                    continue;
                }

                var currentElementType = filterGrouping.Key.Id as PlanningElementTypeIdentity;
                // The type's EntityType decides the planning element type. ToDate groups are set
                // aside so they can be paired with the context after every group is seen, whatever
                // the grouping order.
                var planningElementType = currentElementType.EntityType.GetElementType();
                if (planningElementType == ElementType.ToDate)
                {
                    toDateElements = filterGrouping;
                    toDateElementTypeId = currentElementType;
                }
                else
                {
                    filters.Add(CreateFilter(currentElementType, planningElementType, filterGrouping));
                }
            }

            if (toDateElements != null)
            {
                if (contextId == null)
                {
                    // Should never get here, but in the unlikely event it does...
                    // There isn't a Context to use in conjunction with a ToDate, so use the ToDate as a regular filter
                    filters.Add(CreateFilter(toDateElementTypeId, ElementType.ToDate, toDateElements));
                }
                else
                {
                    var showDetailFilters = new ShowDetailModelFilter()
                    {
                        ElementType = ElementType.ToDate.ToStringValue()
                    };

                    // Each ToDate element's id is cast to PlanningCalendarElementIdentity, and the
                    // calendar ids together with the context produce one time element.
                    showDetailFilters.Elements.Add(GetToDateElement(toDateElements.Select(e => (PlanningCalendarElementIdentity) e.Id), contextId, calendarConverter));
                    filters.Add(showDetailFilters);
                }
            }

            return filters;
        }

        private static ShowDetailModelFilter CreateFilter(PlanningElementTypeIdentity elementTypeId, ElementType elementType, IEnumerable<ReportElement> elements)
        {
            var filter = new ShowDetailModelFilter();
            // Dimension, subsidiary list, elimination list and meta-component types send the
            // element type's EntityId; all other types send the type's string value.
            filter.ElementType = ShowDetailHelper.RequiresEntityId(elementType) ? elementTypeId.EntityId : elementType.ToStringValue();

            foreach (var reportElement in elements)
            {
                var showDetailElement = new ShowDetailElement();
                // Each element contributes its planning id and its rollup mode, which is mapped to
                // the planning enum and then to its string value.
                showDetailElement.Id = ((IPlanningElementIdentity)reportElement.Id).Id;
                showDetailElement.RollupModeValue =
                    ConvertToPlanningRollupMode(reportElement.Id.RollupMode).ToStringValue();
                filter.Elements.Add(showDetailElement);
            }

            return filter;
        }

        // Create a ToDate element.
        //    When creating the ToDate element, the CalendarPointos are used to set the ToDate Calendar element
        //    The context is used to set the ToDate Row and Column elements since ReportElementType elements are treated as
        //    normal filters
        private static ShowDetailTimeElement GetToDateElement(IEnumerable<PlanningCalendarElementIdentity> reportElements, PlanningContextElementIdentity contextId, CalendarConverter calendarConverter)
        {
            // The converter's result is cast to TimeElement, and its AsOf, StratumId and
            // ComplexType are copied across.
            var calendarPoint = calendarConverter.CreateElement(reportElements, contextId) as TimeElement;
            return new ShowDetailTimeElement
            {
                AsOf = calendarPoint.AsOf,
                StratumId = calendarPoint.StratumId,
                ComplexType = calendarPoint.ComplexType.ToStringValue()
            };
        }

        /// <summary>
        /// Emits cells column by column: first a header cell at row 0 with the field name, then one
        /// cell per entry of that column's header index list, each entry indexing into the field's
        /// Members. For field "Name" with index list [2, 0], members[2] "B" and members[0] "A", it
        /// gives (0,0) "Name", (1,0) "B" and (2,0) "A". It stops without output on cancellation or
        /// when a needed part of the response is missing.
        /// </summary>
        private static IEnumerable<DetailCell> ProcessResponse(ShowDetailResponse showDetailResponse, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            if (showDetailResponse == null || showDetailResponse.Axes == null || showDetailResponse.Axes.Length == 0)
            {
                yield break;
            }

            var axes = showDetailResponse.Axes.FirstOrDefault();
            if (axes == null)
            {
                yield break;
            }

            var headers = axes.Headers;
            var fields = axes.Fields;

            if (headers == null || headers.Length == 0 || fields == null || fields.Length == 0)
            {
                yield break;
            }

            var formulaBuilder = new StringBuilder();
            var numberOfColumns = headers.Length;

            // Fields and headers are matched by position, so fields must have at least as many
            // entries as headers.
            for (var columnIndex = 0; columnIndex < numberOfColumns; columnIndex++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    yield break;
                }

                var members = fields[columnIndex].Members;
                var rowIndex = ShowDetailHelper.ColumnHeadersRowCount;
                var currentField = fields[columnIndex];
                // first yield the headers
                yield return new DetailCell(0, columnIndex, currentField.Field);

                // writing payload content
                foreach (var memberIndex in headers[columnIndex][currentField.Field])
                {
                    if (rowIndex%ShowDetailHelper.BatchCellsCancellationCounter == 0 &&
                        cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }
                    var currentMember = members[memberIndex];
                    // A null member still uses up its row, leaving a gap in the column instead of
                    // shifting later values up.
                    if (currentMember == null)
                    {
                        rowIndex++;
                        continue;
                    }

                    var text = currentMember.Descriptor;
                    if (!string.IsNullOrEmpty(currentMember.Id))
                    {
                        // The address is DataLinkFormat, then the part of the id before its first
                        // '$', a slash and the full id; the label is the descriptor or the default
                        // text. An id "A$7" with descriptor "Rent" gives
                        // =HYPERLINK("<format>A/A$7","Rent").
                        formulaBuilder.Append("=HYPERLINK(\"");
                        formulaBuilder.Append(showDetailResponse.DataLinkFormat);
                        formulaBuilder.Append(currentMember.Id, 0, currentMember.Id.IndexOf('$'));
                        formulaBuilder.Append('/');
                        formulaBuilder.Append(currentMember.Id);
                        formulaBuilder.Append("\",\"");
                        formulaBuilder.Append(string.IsNullOrEmpty(text) ? Strings.ShowDetailsHyperlinkDefaultText : text);
                        formulaBuilder.Append("\")");
                        text = formulaBuilder.ToString();
                        // The builder is shared across cells and cleared after each formula.
                        formulaBuilder.Clear();
                    }

                    yield return new DetailCell(rowIndex, columnIndex, text);

                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Default and Incremental map to their namesakes; every other value becomes Total.
        /// </summary>
        private static RollupMode ConvertToPlanningRollupMode(ReportElementRollupMode reportElementCategory)
        {
            return reportElementCategory == ReportElementRollupMode.Default
                ? RollupMode.Default
                : (reportElementCategory == ReportElementRollupMode.Incremental
                    ? RollupMode.Incremental
                    : RollupMode.Total);
        }

        private static bool RequiresEntityId(ElementType elementType)
        {
            // The elementTypeId is needed in Report Data Adapter Framework for member list evaluation
            return elementType == ElementType.Dimension || elementType == ElementType.ListSubsidiary || elementType == ElementType.ListElimination || elementType == ElementType.MetaComponent;
        }
    }
}
