/*
 * Gathers structure-update requests from many sheets and runs them as shared batched calls to the
 * report structure updater. The constructor creates one pending input per distinct sheet id. Each
 * ProcessSheet call fills its sheet's input, registers an output source, and starts the single
 * background loop if it is not already running. The loop waits for a group of filled inputs, sends
 * them as one update, then completes and removes their outputs and inputs, repeating until no
 * inputs remain. Cancellation and loop failures are passed on to every pending output.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal class StructureUpdateProcessor
    {
        /// <summary>
        /// Keyed by sheet id; every entry is created in the constructor and only removed after its
        /// sheet has been processed, so each sheet can be processed once per processor.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<SheetUpdateStructureInput>> inputs;
        /// <summary>
        /// Holds the awaited result source of each submitted sheet that has not been completed yet.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<IReportStructureUpdateResult>> outputTasks;
        private readonly IReportStructureUpdater reportStructureUpdater;
        private readonly ICalendarProvider calendarManager;
        private readonly IReportElementResultProvider elementResultProvider;
        private readonly DataInstance dataInstance;
        private readonly DateTime reportDate;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Counts distinct sheet ids, because duplicate ids in the constructor's sheets overwrite
        /// each other.
        /// </summary>
        private readonly int numberOfSheets;
        /// <summary>
        /// Guarded by startingLock so that the background loop is started at most once.
        /// </summary>
        private bool started;
        private readonly object startingLock = new object();

        public StructureUpdateProcessor(
            IReportStructureUpdater reportStructureUpdater,
            ICalendarProvider calendarManager,
            IReportElementResultProvider elementResultProvider,
            DataInstance dataInstance,
            IEnumerable<SheetScope> sheets,
            DateTime reportDate,
            CancellationToken cancellationToken)
        {
            this.reportStructureUpdater = reportStructureUpdater;
            this.calendarManager = Throw.IfNull(calendarManager, nameof(calendarManager));
            this.elementResultProvider = Throw.IfNull(elementResultProvider, nameof(elementResultProvider));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));

            if (sheets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(sheets));
            }

            this.inputs = new ConcurrentDictionary<Guid, TaskCompletionSource<SheetUpdateStructureInput>>();
            this.outputTasks = new ConcurrentDictionary<Guid, TaskCompletionSource<IReportStructureUpdateResult>>();

            foreach (SheetScope scope in sheets)
            {
                // RunContinuationsAsynchronously keeps the loop's continuations from running
                // inline on the ProcessSheet thread that calls SetResult.
                this.inputs[scope.SheetId] = new TaskCompletionSource<SheetUpdateStructureInput>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            this.numberOfSheets = this.inputs.Count;
            this.reportDate = reportDate;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Returns the result of whichever batch this sheet ends up in; the same result object is
        /// shared by all sheets in that batch.
        /// </summary>
        public async Task<IReportStructureUpdateResult> ProcessSheet(SheetScope sheetScope, IReportSheetResult<ReportValue?> sheetResult, ReportHierarchyScope hierarchyScope)
        {
            if (sheetScope == null)
            {
                throw new ArgumentNullException(nameof(sheetScope));
            }

            if (sheetResult == null)
            {
                throw new ArgumentNullException(nameof(sheetResult));
            }

            // Set an output task that will wait until this sheet is updated and will return the result of the update.
            var outputTaskSource = new TaskCompletionSource<IReportStructureUpdateResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Cancellation completes only this sheet's output; the loop notices the token
            // separately.
            cancellationToken.Register(() =>
            {
                if (!outputTaskSource.Task.IsCompleted)
                {
                    outputTaskSource.SetCanceled();
                }
            });
            // A second submission of a sheet whose output is still pending is rejected before its
            // input is touched.
            if (!this.outputTasks.TryAdd(sheetScope.SheetId, outputTaskSource))
            {
                throw new InvalidOperationException("This sheet has already been submitted and is still pending.");
            }

            // Find the input task associated with this sheet and give it the correct input.
            // We can do this outside of the lock as the next time we have multiple
            // tasks trying to set data it will be some other sheet.
            if (!this.inputs.TryGetValue(sheetScope.SheetId, out var inputTaskSource))
            {
                throw new InvalidOperationException("This processor is not initialized to handle the updating of this sheet.");
            }

            // SetResult throws if this sheet's input already holds a result.
            inputTaskSource.SetResult(new SheetUpdateStructureInput
            {
                Scope = sheetScope,
                Result = sheetResult,
                HierarchyScope = hierarchyScope
            });

            // If this is the first time calling, start the main task that
            // will run in the background gathering results and processing them.
            // Wait until after the above assignments so that the first sheet
            // is actually in our input collection for the task to find.
            try
            {
                // Taken after the input is set, so the loop finds at least this sheet already
                // filled when it begins.
                Monitor.Enter(startingLock);
                if (started == false)
                {
                    // We don't use the Start But Don't Block When Awaiting
                    // because we only want to start the task once anyway, thus no 
                    // choice is necessary.
                    Task.Run(() => this.Start(), this.cancellationToken)
                                       .ContinueWith(
                                            (Task t) =>
                                            {
                                                // A faulted loop passes its base exception to every
                                                // still-pending output and clears both maps, which
                                                // also makes later submissions fail as not
                                                // initialized.
                                                if (t.Exception != null)
                                                {
                                                    Logger.LogException(t.Exception);

                                                    foreach (var output in this.outputTasks.Values)
                                                    {
                                                        output.TrySetException(t.Exception.GetBaseException());
                                                    }

                                                    this.outputTasks.Clear();
                                                    this.inputs.Clear();
                                                }

                                                // If the loop ended through cancellation, for
                                                // example by the ThrowIfCancellationRequested call
                                                // inside Start or by the token being cancelled
                                                // before Task.Run began, the task is canceled with
                                                // no exception, so this branch cancels the outputs.
                                                if (this.cancellationToken.IsCancellationRequested)
                                                {
                                                    foreach (var output in this.outputTasks.Values)
                                                    {
                                                        output.TrySetCanceled();
                                                    }

                                                    this.outputTasks.Clear();
                                                    this.inputs.Clear();
                                                }
                                            },
                                            TaskScheduler.Default);
                    this.started = true;
                }
            }
            finally
            {
                Monitor.Exit(startingLock);
            }

            // The caller waits here until the loop or the cancellation callback completes this
            // sheet's source.
            return await outputTaskSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Runs on the background task started by the first ProcessSheet call.
        /// </summary>
        private async Task Start()
        {
            // If we are processing a large number of sheets, increase the time
            // we wait for all sheets to execute, otherwise its unlikely some
            // sheets will execute fast enough in time and we will end up processing
            // pessimistically resulting in multiple loops of each sheet being updated.
            var taskWaitDelay = this.numberOfSheets < 100 ? 3_000 : 15_000;

            // Inputs are only removed after their sheet is processed, so a sheet that is never
            // submitted keeps this loop waiting.
            while (!this.inputs.IsEmpty)
            {
                // The wait is bounded by taskWaitDelay so that sheets which finish close together
                // share one batch instead of each being updated alone.
                var updated = await this.inputs.Values
                    .Select(t => t.Task)
                    .WhenOneOrMore(taskWaitDelay, this.cancellationToken)
                    .ConfigureAwait(false);

                var sheetScopes = new List<SheetScope>();
                var sheetResults = new List<IReportSheetResult<ReportValue?>>();
                ReportHierarchyScope hierarchyScope = null;
                foreach (var input in updated.Select(t => t.Result))
                {
                    sheetScopes.Add(input.Scope);
                    sheetResults.Add(input.Result);

                    // Only the first non-null hierarchy scope found in the batch is used; scopes
                    // from the other sheets are ignored.
                    if (hierarchyScope is null)
                    {
                        hierarchyScope = input.HierarchyScope;
                    }
                }

                // An empty group sends nothing and starts another wait.
                if (sheetScopes.Count == 0)
                {
                    continue;
                }

                // Throwing here ends the loop as canceled, and the continuation in ProcessSheet
                // then cancels every pending output.
                this.cancellationToken.ThrowIfCancellationRequested();

                IReportStructureUpdateResult result = null;
                Exception exception = null;
                // The filter is built from this batch's sheet results only.
                var filter = new ValueResultExpansionFilter(sheetResults, this.calendarManager, this.elementResultProvider, this.dataInstance, this.reportDate);
                try
                {
                    result = await this.reportStructureUpdater
                        .UpdateStructure(new ReportScope(sheetScopes), hierarchyScope, filter, this.cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex) when (!ex.IsCriticalException())
                {
                    exception = ex;
                }

                foreach (var sheetScope in sheetScopes)
                {
                    // Cancellation takes precedence: if the token was cancelled, outputs are
                    // canceled even when the update succeeded.
                    if (this.outputTasks.TryRemove(sheetScope.SheetId, out var input))
                    {
                        if (this.cancellationToken.IsCancellationRequested)
                        {
                            input.TrySetCanceled();
                        }
                        else if (exception == null)
                        {
                            input.TrySetResult(result);
                        }
                        else
                        {
                            input.TrySetException(exception);
                        }
                    }

                    // Removing the input brings the loop closer to its end and stops this sheet
                    // from being picked up again.
                    this.inputs.TryRemove(sheetScope.SheetId, out _);
                }

                result = null;
                exception = null;
            }
        }

        /// <summary>
        /// The data one sheet supplies to the loop when it is submitted through ProcessSheet.
        /// </summary>
        private class SheetUpdateStructureInput
        {
            public SheetScope Scope { get; set; }

            public IReportSheetResult<ReportValue?> Result { get; set; }

            public ReportHierarchyScope HierarchyScope { get; set; }
        }
    }
}
