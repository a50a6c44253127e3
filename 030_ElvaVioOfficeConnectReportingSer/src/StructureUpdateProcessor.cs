/*
 * Batches structure updates for a fixed set of report sheets. Each ProcessSheet caller posts its
 * sheet's input and awaits that sheet's own output. A single background loop, started by the first
 * caller, gathers whichever inputs are ready and sends them to the structure updater in one call.
 * Inputs and outputs sit in two concurrent maps keyed by sheet id, which the callers and the loop
 * share. The loop removes each processed sheet's input and ends once every constructor sheet is
 * done. Sheets in one batch share a result or exception, and cancellation or a faulted loop
 * cancels pending outputs.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class StructureUpdateProcessor
    {
        /// <summary>
        /// One completion source per sheet id from the constructor. It is completed when that sheet
        /// is submitted and removed after the loop processes it, so the loop runs until this map is
        /// empty.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<SheetUpdateStructureInput>> inputs;

        /// <summary>
        /// Outputs awaited by ProcessSheet callers. An entry exists only between submission and
        /// delivery, which is how a sheet that is still pending gets rejected.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<IReportStructureUpdateResult>> outputTasks;

        private readonly IReportStructureUpdater reportStructureUpdater;

        private readonly ICalendarProvider calendarManager;

        private readonly IReportElementResultProvider elementResultProvider;

        private readonly DataInstance dataInstance;

        private readonly DateTime reportDate;

        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Guarded by startingLock so that only the first ProcessSheet call starts the loop.
        /// </summary>
        private bool started;

        private readonly object startingLock = new object();

        /// <summary>
        /// Counts distinct sheet ids, since duplicate ids collapse into one map entry. It chooses
        /// the batching wait in Start.
        /// </summary>
        private readonly int numberOfSheets;

        public StructureUpdateProcessor(IReportStructureUpdater reportStructureUpdater, ICalendarProvider calendarManager, IReportElementResultProvider elementResultProvider, DataInstance dataInstance, IEnumerable<SheetScope> sheets, DateTime reportDate, CancellationToken cancellationToken)
        {
            this.reportStructureUpdater = reportStructureUpdater;

            this.calendarManager = Throw.IfNull(calendarManager, "calendarManager");

            this.elementResultProvider = Throw.IfNull(elementResultProvider, "elementResultProvider");

            this.dataInstance = Throw.IfNull(dataInstance, "dataInstance");

            if (sheets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "sheets");
            }

            this.inputs = new ConcurrentDictionary<Guid, TaskCompletionSource<SheetUpdateStructureInput>>();

            this.outputTasks = new ConcurrentDictionary<Guid, TaskCompletionSource<IReportStructureUpdateResult>>();

            foreach (SheetScope sheetScope in sheets)
            {
                // RunContinuationsAsynchronously keeps the loop's continuations off the submitting
                // caller's thread when SetResult runs.
                this.inputs[sheetScope.SheetId] = new TaskCompletionSource<SheetUpdateStructureInput>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            this.numberOfSheets = this.inputs.Count;
            this.reportDate = reportDate;
            this.cancellationToken = cancellationToken;
        }

        public async Task<IReportStructureUpdateResult> ProcessSheet(SheetScope sheetScope, IReportSheetResult sheetResult, ReportHierarchyScope hierarchyScope)
        {
            if (sheetScope == null)
            {
                throw new ArgumentNullException("sheetScope");
            }

            if (sheetResult == null)
            {
                throw new ArgumentNullException("sheetResult");
            }

            // Asynchronous continuations keep each caller's await from running inline inside the
            // loop when the loop sets results.
            TaskCompletionSource<IReportStructureUpdateResult> outputTaskSource = new TaskCompletionSource<IReportStructureUpdateResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // If the token fires before a result is delivered, the caller's await ends as
            // cancelled.
            this.cancellationToken.Register(() =>
            {
                if (!outputTaskSource.Task.IsCompleted)
                {
                    outputTaskSource.SetCanceled();
                }
            });
            // The output is registered before the input is completed, so the loop always finds it
            // when it processes this sheet.
            if (!this.outputTasks.TryAdd(sheetScope.SheetId, outputTaskSource))
            {
                throw new InvalidOperationException("This sheet has already been submitted and is still pending.");
            }

            TaskCompletionSource<SheetUpdateStructureInput> inputTask;
            // Only sheet ids passed to the constructor can be processed.
            if (!this.inputs.TryGetValue(sheetScope.SheetId, out inputTask))
            {
                throw new InvalidOperationException("This processor is not initialized to handle the updating of this sheet.");
            }

            // Completing the input is what makes this sheet visible to the loop's next wait.
            inputTask.SetResult(new SheetUpdateStructureInput { Scope = sheetScope, Result = sheetResult, HierarchyScope = hierarchyScope });

            try
            {
                Monitor.Enter(this.startingLock);
                if (!this.started)
                {
                    // The loop runs on the thread pool, and its continuation logs any exception
                    // the loop ended with.
                    Task.Run(() => this.Start(), this.cancellationToken).ContinueWith(
                        t =>
                        {
                            if (t.Exception != null)
                            {
                                Logger.LogException(t.Exception);
                            }

                            // Every remaining output is cancelled and both maps are cleared, so no
                            // caller keeps waiting after cancellation or a failed loop.
                            if (t.IsFaulted || this.cancellationToken.IsCancellationRequested)
                            {
                                foreach (var task in this.outputTasks.Values)
                                {
                                    task.TrySetCanceled();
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
                Monitor.Exit(this.startingLock);
            }

            return await outputTaskSource.Task;
        }

        private async Task Start()
        {
            // Chooses the wait passed to WhenOneOrMore. For example, 40 sheets gives 3000 and 250
            // sheets gives 15000.
            int taskWaitDelay = this.numberOfSheets < 100 ? 3000 : 15000;
            while (!this.inputs.IsEmpty)
            {
                // Waits on the input tasks of all sheets still in the map, using the chosen wait
                // and the token. Each returned task's Result becomes one entry of this batch.
                IEnumerable<Task<SheetUpdateStructureInput>> tasksWithUpdatedInputs = await this.inputs.Values.Select(t => t.Task).WhenOneOrMore(taskWaitDelay, this.cancellationToken);
                var sheetScopes = new List<SheetScope>();
                var sheetResults = new List<IReportSheetResult>();
                ReportHierarchyScope hierarchyScope = null;
                foreach (var readyInput in tasksWithUpdatedInputs.Select(t => t.Result))
                {
                    sheetScopes.Add(readyInput.Scope);
                    sheetResults.Add(readyInput.Result);
                    // ReportHierarchyScope is the structure that has hierarchies relevant to the entire report, so it doesn't have sheet-specific data to go with it. We can just take whichever one we got back first because they'll all be the same.
                    hierarchyScope = hierarchyScope ?? readyInput.HierarchyScope;
                }

                // An empty batch skips the update, and the loop waits again.
                if (sheetScopes.Count > 0)
                {
                    // Throwing here ends the loop as cancelled, which lets the continuation in
                    // ProcessSheet cancel every pending output.
                    cancellationToken.ThrowIfCancellationRequested();

                    IReportStructureUpdateResult result = null;
                    Exception exception = null;

                    // The filter is built only from this batch's sheet results.
                    var expansionFilter = new ValueResultExpansionFilter(sheetResults, this.calendarManager, this.elementResultProvider, this.dataInstance, this.reportDate);

                    try
                    {
                        // One update call covers every sheet in the batch.
                        result = await this.reportStructureUpdater.UpdateStructure(new ReportScope(sheetScopes), hierarchyScope, expansionFilter, this.cancellationToken);
                    }

                    catch (Exception e) when (!e.IsCriticalException())
                    {
                        // Non-critical failures are captured so they can be handed to each sheet
                        // in the batch rather than ending the loop. Critical exceptions propagate
                        // and fault the loop.
                        exception = e;
                    }

                    foreach (SheetScope outputScope in sheetScopes)
                    {
                        TaskCompletionSource<IReportStructureUpdateResult> output;
                        if (this.outputTasks.TryRemove(outputScope.SheetId, out output))
                        {
                            // Cancellation takes precedence over both a result and an exception.
                            if (this.cancellationToken.IsCancellationRequested)
                            {
                                output.TrySetCanceled();
                            }
                            else if (exception == null)
                            {
                                // Every sheet in the batch receives the same result object.
                                output.TrySetResult(result);
                            }
                            else
                            {
                                output.TrySetException(exception);
                            }
                        }

                        TaskCompletionSource<SheetUpdateStructureInput> input;
                        // Removing the input drops the sheet from later waits and lets the loop
                        // end once all sheets are done.
                        this.inputs.TryRemove(outputScope.SheetId, out input);
                    }

                    result = null;
                    exception = null;
                }
            }
        }

        /// <summary>
        /// Carries a sheet's scope and result, plus the hierarchy scope supplied with them, from
        /// ProcessSheet to the loop.
        /// </summary>
        private class SheetUpdateStructureInput
        {
            public SheetScope Scope { get; set; }
            public IReportSheetResult Result { get; set; }
            public ReportHierarchyScope HierarchyScope { get; set; }
        }
    }
}
