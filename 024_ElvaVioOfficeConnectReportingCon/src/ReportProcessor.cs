using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Processes and refreshes a report.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    /// <typeparam name="TResult">The type of the results.</typeparam>
    public abstract class ReportProcessor<TValue, TResult>
        where TResult : ReportResult<TValue>
    {
        private readonly Document document;
        private readonly ReportScope reportScope;
        private readonly IInstanceDataAccess session;
        private readonly string bookName;
        private readonly Guid eventCorrelationId;

        /// <summary>
        /// Serializes the shared session check across sheets processed concurrently by this
        /// instance.
        /// </summary>
        private readonly AsyncLock asyncLock = new AsyncLock();
        /// <summary>
        /// Null means the session has not been checked yet; false makes every later sheet of this
        /// instance stop with no result.
        /// </summary>
        private bool? sessionCheckResult;

        private static readonly Guid emptyRequestId = Guid.Empty;
        /// <summary>
        /// Static, so the request limit is shared by all processors in the process, not per report
        /// or per sheet.
        /// </summary>
        private static readonly Throttler throttler = new Throttler(AppThreading.MaxParallelWebRequests);

        /// <summary>
        /// Gets the <see cref="ReportRequestDataProvider"/> object.
        /// </summary>
        protected abstract ReportRequestDataProvider ReportRequestProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportProcessor{TValue, TResult}"/> class.
        /// </summary>
        /// <param name="session">Data session.</param>
        /// <param name="document">The spreadsheet document model for the entire book.</param>
        /// <param name="reportScope">The scope of affected report parts and locations.</param>
        /// <param name="calendarProvider">The calendar provider.</param>
        /// <param name="elementHelper">The report element helper.</param>
        /// <param name="bookName">The book name.</param>
        /// <param name="eventCorrelationId">The correlation id for event logging.</param>
        protected ReportProcessor(
            IInstanceDataAccess session,
            Document document,
            ReportScope reportScope,
            ICalendarProvider calendarProvider,
            ReportElementHelper elementHelper,
            string bookName,
            Guid eventCorrelationId)
        {
            if (calendarProvider == null)
            {
                throw new ArgumentNullException(nameof(calendarProvider));
            }

            if (elementHelper == null)
            {
                throw new ArgumentNullException(nameof(elementHelper));
            }

            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.reportScope = reportScope ?? throw new ArgumentNullException(nameof(reportScope));
            this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));

            // Checked up front so processing never starts on a book with no sheets.
            int sheetCount = this.document.SheetIdentities.Count;
            if (sheetCount == 0)
            {
                throw new ArgumentException("The document must have at least one sheet to process.");
            }

            this.eventCorrelationId = eventCorrelationId;
        }

        /// <summary>
        /// Processes the document for validity.
        /// </summary>
        /// <returns>A collection of <see cref="ReportMessage"/> objects.</returns>
        public async Task<IEnumerable<ReportMessage>> ProcessDocument()
        {
            return await ReportRequestProvider.ValidateDocumentAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Processes <paramref name="sheetScope"/>.
        /// </summary>
        /// <param name="sheetScope">The sheet scope to refresh.</param>
        /// <param name="criteriaProvider">The provider of cell-criteria mappings.</param>
        /// <param name="operationToken">The data adapter operation token.</param>
        /// <param name="cancellationToken">Cancellation for this refresh session.</param>
        /// <returns>A <see cref="SheetProcessingResult{TValue}"/> object holding the report results.</returns>
        public async Task<SheetProcessingResult<TValue>> ProcessSheetAsync(
                        SheetScope sheetScope,
            CriteriaProvider criteriaProvider,
            DataAdapterOperationToken operationToken,
            System.Threading.CancellationToken cancellationToken)
        {
            Throw.IfNull(sheetScope, nameof(sheetScope));
            Throw.IfNull(criteriaProvider, nameof(criteriaProvider));
            Throw.IfNull(operationToken, nameof(operationToken));

            var sheetReportData = await GenerateReport(sheetScope, criteriaProvider, operationToken, cancellationToken).ConfigureAwait(false);

            // A cancelled refresh or a skipped sheet, deleted or cancelled early, gives null, not
            // a partial result.
            if (cancellationToken.IsCancellationRequested || sheetReportData == null)
            {
                return null;
            }

            var sheetResult = GetResult(sheetReportData.SheetId, sheetReportData.Results, sheetReportData.Messages, sheetReportData.TypeData);

            return sheetResult == null
                ? null
                : new SheetProcessingResult<TValue>(
                    sheetResult,
                    sheetReportData.Results.First().Success,
                    sheetReportData.Requests.Count);
        }

        /// <summary>
        /// Gets the valid and failed results, along with the value processing data to apply those results.
        /// </summary>
        /// <param name="resultKey">The result key for any DataAdapter level/task level messages.</param>
        /// <param name="results">The sheet results.</param>
        /// <param name="additionalMessages">Any additional messages to include.</param>
        /// <param name="valueProcessingData">The data storage for value processing (may be null if only one failed result).</param>
        /// <returns>The <see cref="ReportSheetResult{TValue}"/> holding successful results, failed results, and value processing data.</returns>
        private static ReportSheetResult<TValue> GetResult(Guid resultKey, IEnumerable<ReportResult<TValue>> results, IEnumerable<ReportMessage> additionalMessages, ISheetRequestValueProcessingData valueProcessingData)
        {
            ReportSheetResult<TValue> result;

            // A single result may be the failure placeholder that needs no value processing data;
            // several results always need it.
            bool hasOneResult = results.HasOnlyOneItem();
            ReportResult<TValue> soleResult = hasOneResult ? results.First() : null;

            if (hasOneResult && soleResult == null)
            {
                // No result, no value processing data, nothing to add.
                return null;
            }
            else if (hasOneResult && !soleResult.Success)
            {
                // A lone failed result is packaged without value processing data, which may be
                // null in this case.
                result = new ReportSheetResult<TValue>(resultKey, soleResult);
            }
            else
            {
                if (valueProcessingData == null)
                {
                    throw new ArgumentException("Value can't be null for a successful result.", nameof(valueProcessingData));
                }

                // Reached for several results or one success; failures among several results stay
                // in the same collection.
                result = new ReportSheetResult<TValue>(resultKey, results, valueProcessingData, valueProcessingData.UnsatisfiedRequiredElementTypeSets);
            }

            if (additionalMessages != null)
            {
                result.AddMessages(additionalMessages);
            }

            return result;
        }

        /// <summary>
        /// Represents the report request data.
        /// </summary>
        private class SheetReportData
        {
            public Guid SheetId { get; }

            public string Name { get; }

            public Collection<ReportRequest> Requests { get; }

            public Collection<ReportMessage> Messages { get; }

            public ISheetRequestValueProcessingData TypeData { get; }

            public bool IsFailedResult { get; }

            /// <summary>
            /// A concurrent bag because results are added after awaits that may resume on other
            /// threads.
            /// </summary>
            public ConcurrentBag<ReportResult<TValue>> Results { get; } = new ConcurrentBag<ReportResult<TValue>>();

            public SheetReportData(Guid sheetId, ReportResult<TValue> failedResult, Collection<ReportMessage> messages)
            {
                this.SheetId = sheetId;

                // The failure path carries exactly one result and no requests, so the request
                // count reported for it is zero.
                this.Results.Add(failedResult);

                this.Requests = new Collection<ReportRequest>();
                this.Messages = messages;
                this.IsFailedResult = true;
            }

            public SheetReportData(Guid sheetId, string name, SheetValueRequestData requestBuildData)
            {
                this.SheetId = sheetId;
                this.Name = name;
                this.Requests = requestBuildData.ValueRequests;
                this.Messages = requestBuildData.Messages;
                this.TypeData = requestBuildData;
            }
        }

        /// <summary>
        /// Generates the report information for the given sheet scope.
        /// </summary>
        /// <param name="sheetScope">The sheet scope.</param>
        /// <param name="criteriaProvider">Provider of cell-criteria mapping.</param>
        /// <param name="operationToken">The data adapter operation token.</param>
        /// <param name="cancellationToken">Cancellation for this refresh session.</param>
        /// <returns>The report sheet info.</returns>
        /// <remarks>Decorated with a parent category lock guard because all calls need a datasession,
        /// and the processed dataslice object is not syncronized, and all calls cannot touch UI except
        /// via Dispatcher.Invoke on a seperate thread.</remarks>
        private async Task<SheetReportData> GenerateReport(SheetScope sheetScope, CriteriaProvider criteriaProvider, DataAdapterOperationToken operationToken, System.Threading.CancellationToken cancellationToken)
        {
            SheetReportData result = null;
            var exceptions = new ConcurrentQueue<DataAdapterException>();

            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                var sheetId = sheetScope.SheetId;
                var sheet = await this.document.GetSheetAsync(sheetId).ConfigureAwait(false);

                if (sheet == null)
                {
                    // A null sheet means it was removed since the scope was built, so it is
                    // silently skipped.
                    return result; // Sheet must've been deleted, skip the refresh.
                }

                TimingEventSource.Log.SheetGenerateStarted(sheet.Name, bookName, eventCorrelationId);
                var sheetRequestsData = await this.ReportRequestProvider.GetSheetValueRequestDataAsync(sheet, criteriaProvider).ConfigureAwait(false);
                TimingEventSource.Log.SheetGenerateCompleted(sheet.Name, bookName, eventCorrelationId, sheetRequestsData.ValueRequests.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                // No requests to send. We should return this sheetProcess because it may contain other messages
                Guid sheetProcessGuid = emptyRequestId;
                // Without criteria the failed result keeps the empty id; with criteria it is tied
                // to the document id.
                if (sheetRequestsData.SheetHasCriteria)
                {
                    sheetProcessGuid = document.Id;
                }

                if (sheetRequestsData.ValueRequests.Count == 0)
                {
                    // The sheet's own messages are kept; the generic no-requests error is added
                    // only if there are none.
                    var failedResult = CreateFailedResult(sheetProcessGuid, sheetRequestsData.Messages.Count > 0);

                    // This request is an intermediate case, so it doesn't need to show errors to the user. We want to keep this because the other
                    // messages may be more serious (no criteria). We can use the HadNoValidRequests field to determine whether to hide this message.
                    // See ReportResult.HadNoValidRequests for more information.
                    failedResult.HadNoValidRequests = true;

                    return new SheetReportData(sheet.Id, failedResult, sheetRequestsData.Messages);
                }
                else
                {
                    result = new SheetReportData(sheet.Id, sheet.Name, sheetRequestsData);
                }

                // With several sheets only the first to take the lock calls CheckSessionAsync, and
                // the stored outcome is reused by the rest.
                if (this.reportScope.SheetCount > 1)
                {
                    // Only lock if there are multiple sheets being refreshed. Otherwise this will just slow things down.
                    //
                    // We use the asyncLock to deal with multiple concurrent calls to this method. This is not the ideal solution.
                    //
                    // While this solution does protect us from two sheets each checking the session, the problem is more complicated
                    // than this, as other workflows might call CheckSession in the meantime. The current design of the session is not
                    // reentrant, as it contains a lot of state related to the session. The best solution would be to turn session into
                    // a concurrent object, and/or perform checks that execute at the book level instead of the sheet level.
                    using (await this.asyncLock.LockAsync().ConfigureAwait(false))
                    {
                        if (!this.sessionCheckResult.HasValue)
                        {
                            this.sessionCheckResult = await this.session.CheckSessionAsync().ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    // If sheet count > 1 we call CheckSession in the outside asyncLock block. If sheet count == 1, still call CheckSession
                    if (result.Requests.Any())
                    {
                        this.sessionCheckResult = await this.session.CheckSessionAsync().ConfigureAwait(true);
                    }
                }

                // CheckSession can throw, so this graceful exit has to be here.
                if (this.sessionCheckResult == false)
                {
                    return null;
                }

                // Requests are awaited one after another here; the throttler caps how many run
                // across all sheets at once.
                foreach (var request in result.Requests)
                {
                    try
                    {
                        var localDataResult = await throttler.ExecuteAsync(async () =>
                        {
                            return await this.GetResultCoreAsync(request, operationToken, cancellationToken).ConfigureAwait(false);
                        }, cancellationToken).ConfigureAwait(false);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            // A result that arrives after cancellation is dropped and the
                            // remaining requests are not sent.
                            break;
                        }

                        result.Results.Add(localDataResult);
                    }
                    catch (DataAdapterException exception)
                    {
                        // A data adapter failure does not stop the remaining requests; all
                        // failures are thrown together at the end.
                        exceptions.Enqueue(exception);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Swallow cancellations.
            }

            // Collected exceptions win over partial results, so the caller never sees a
            // half-filled sheet as success.
            if (!exceptions.IsEmpty)
            {
                throw new AggregateException(exceptions);
            }

            return result;
        }

        /// <summary>
        /// Creates an empty result with a message encapsulating the failure.
        /// </summary>
        /// <param name="correlationId">An identifier for the related request.</param>
        /// <param name="hasMessages">Indicates whether any messages were already detected.</param>
        /// <returns>The result.</returns>
        private TResult CreateFailedResult(Guid correlationId, bool hasMessages)
        {
            var builder = this.GetResultBuilder(new RequestProperties(correlationId, null));

            // It is weird that a sheet with no
            // requests would dump out the same message here and above, so don't
            if (!hasMessages)
            {
                // This usually indicates a protocol error fetching elements needed
                builder.AddMessage(ResultMessageType.Error, Strings.DataRefreshSheetHasNoRequests);
            }

            // Marking it failed is what makes GetResult package it without value processing data.
            builder.SetRequestFailed();

            return builder.Result;
        }

        /// <summary>
        /// Gets the requisite result (either the fetched result or a placeholder) from the server.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="operationToken">The data adapter operation token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result.</returns>
        protected abstract Task<TResult> GetResultCoreAsync(ReportRequest request, DataAdapterOperationToken operationToken, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Gets the result builder.
        /// </summary>
        /// <param name="requestProperties">The request properties to send to the result builder.</param>
        /// <returns>The result builder.</returns>
        protected abstract ReportResultBuilder<TValue, TResult> GetResultBuilder(RequestProperties requestProperties);
    }
}
