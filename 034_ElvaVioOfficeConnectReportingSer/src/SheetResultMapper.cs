/*
 * Turns a report sheet result into a per-sheet result of cell values and messages for one
 * document. MapResultsAsync gathers sheet-level messages from the report result and any structure
 * update. It then stops early when the sheet is missing, has no criteria, failed, or cancellation
 * is requested. Otherwise it applies sheet offsets, gets cell properties from the criteria
 * provider and passes them to MapCells. MapCells runs MapCell on cells in parallel, and each cell
 * gets either an error result through ProcessCellErrors or a value result built by the derived
 * class. The sheet result is created lazily and shared by both paths, and cancellation is
 * swallowed so the partial result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Derived classes decide the result shapes: how to create the sheet container, how to build a
    /// value or error cell, and what counts as a value.
    /// </summary>
    internal abstract class SheetResultMapper<TValue, TCellResult, TSheetResult>
        where TCellResult : ICellResult
        where TSheetResult : SheetResult<TCellResult>
    {
        private readonly Document document;
        private readonly string bookName;
        private readonly Guid eventCorrelationId;
        private readonly DataInstance dataInstance;
        private readonly IReportElementResultProvider elementResultProvider;

        protected abstract TCellResult GetErrorCellResult(CellAddress address);

        protected abstract TCellResult GetCellResult(CellAddress address, TValue value, ReportOptions reportOptions, PartSuppressions suppressions);
        protected abstract TSheetResult CreateSheetResult(Guid sheetKey);

        /// <summary>
        /// A false result makes MapCell look for a missing-required-type warning before it adds a
        /// cell result.
        /// </summary>
        protected abstract bool HasValue(TValue value);


        /// <summary>
        /// Throws on a null document, data instance or provider, or on a null or empty book name;
        /// the correlation id is only passed to the timing events.
        /// </summary>
        protected SheetResultMapper(
            Document document,
            string bookName,
            Guid eventCorrelationId,
            DataInstance dataInstance,
            IReportElementResultProvider elementResultProvider)
        {
            this.document = Throw.IfNull(document, "document");
            this.bookName = Throw.IfNullOrEmpty(bookName, "bookName");
            this.eventCorrelationId = eventCorrelationId;
            this.dataInstance = Throw.IfNull(dataInstance, "dataInstance");
            this.elementResultProvider = Throw.IfNull(elementResultProvider, "elementResultProvider");
        }

        /// <summary>
        /// Maps values from report sheet result to a document.
        /// </summary>
        public async Task<TSheetResult> MapResultsAsync(
            IReportSheetResult<TValue> reportSheetResult,
            bool sheetResultSucceeded,
            CriteriaProvider criteriaProvider,
            ReportElementHelper elementHelper,
            CancellationToken cancellationToken) => await MapResultsAsync(reportSheetResult, null, sheetResultSucceeded, criteriaProvider, elementHelper, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// Maps values from report sheet result to a document.
        /// </summary>
        public async Task<TSheetResult> MapResultsAsync(
            IReportSheetResult<TValue> reportSheetResult,
            IReportStructureUpdateResult updateResult,
            bool sheetResultSucceeded,
            CriteriaProvider criteriaProvider,
            ReportElementHelper elementHelper,
            CancellationToken cancellationToken)
        {
            Throw.IfNull(reportSheetResult, "reportSheetResult");
            Throw.IfNull(criteriaProvider, "criteriaProvider");
            Throw.IfNull(elementHelper, "elementHelper");
            
            // Stays null until getSheetResult first runs, so an early return with no messages
            // yields null rather than an empty result.
            TSheetResult sheetResult = default(TSheetResult);
            try
            {
                // Groups structure-update messages by sheet key; the lookup is null when there is
                // no update result, so only the report's own messages are used.
                ILookup<Guid, ReportMessage> updateMessagesLookup = updateResult?.ReportMessages.ToLookup(m => m.SheetKey);

                if (cancellationToken.IsCancellationRequested)
                {
                    return sheetResult;
                }

                // Check report structure update errors
                Sheet sheet = await document.GetSheetAsync(reportSheetResult.ResultKey).ConfigureAwait(false);
                if (sheet != null)
                {
                    // Cell messages are left out here because ProcessCellErrors attaches them per
                    // cell.
                    IEnumerable<ReportMessage> messages = 
                        reportSheetResult.GetMessages().Where(m => !m.IsCellMessage);
                    
                    if(updateMessagesLookup != null)
                    {
                        // A lookup returns an empty sequence for an unknown key, so a sheet
                        // without update messages adds nothing.
                        messages = messages.Concat(updateMessagesLookup[reportSheetResult.ResultKey]);
                    }

                    foreach (ReportMessage message in messages)
                    {
                        // The sheet result is only created once a message exists.
                        getSheetResult().AddMessage(message);
                    }
                }

                // A missing sheet or a sheet without criteria returns only the messages gathered
                // above.
                if (sheet == null || !await criteriaProvider.HasCriteriaAsync(sheet).ConfigureAwait(false))
                {
                    return sheetResult;
                }

                // When the failure came from having no valid requests, mapping still continues, so
                // those cells still get results or error markers.
                if (!sheetResultSucceeded && !reportSheetResult.HadNoValidRequests)
                {
                    // Return results if there were errors for this sheet, unless there were no valid requests.
                    return sheetResult;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return sheetResult;
                }

                TimingEventSource.Log.SheetMappingStarted(sheet.Name, bookName, eventCorrelationId);

                // Apply offsets
                CellAddressCombinedOffsets sheetOffset = 
                    updateResult?.ReportOffsetResult?.GetSheetOffset(reportSheetResult.ResultKey);
                if(sheetOffset != null)
                {
                    // Offsets are applied before the data provider is taken and cells are looked
                    // up, so later address lookups use the shifted positions.
                    reportSheetResult.ApplyOffsets(sheetOffset);
                }

                ISheetResultDataProvider sheetResultDataProvider = reportSheetResult.GetResultDataProvider(this.dataInstance);
                // If some errors occurred with report collection and we need additional dynamic ranges outside of those errors,
                // check to see if we should use default criteria to find criteria - this is because resolution of elements in criteria that didn't error
                // is all that matters in this case... other elements are based on a process they may not have/be able to complete
                IAsyncEnumerable<CombinedProperties> cellProperties;
                // With restricted types, cells are resolved against the user default criteria plus
                // the restricted elements instead of the sheet's own criteria.
                if(reportSheetResult.RestrictedTypes.Any())
                {
                    ReportCriteria uniqueCriteria = await criteriaProvider.GetUserDefaultCriteriaWithRestrictedElementsAsync(elementResultProvider, elementHelper, reportSheetResult.RestrictedTypes).ConfigureAwait(false);
                    cellProperties = criteriaProvider.CombinedPropertiesAsync(sheet, uniqueCriteria, sheetResultDataProvider);
                }
                else
                {
                    cellProperties = criteriaProvider.CombinedPropertiesAsync(sheet, sheetResultDataProvider);
                }

                // Calling getSheetResult here means a sheet that reaches mapping always returns a
                // non-null result, even if no cell adds anything.
                await MapCells(getSheetResult(), document, reportSheetResult, cellProperties, elementHelper, cancellationToken).ConfigureAwait(false);

                TimingEventSource.Log.SheetMappingCompleted(sheet.Name, bookName, eventCorrelationId);
            }
            catch (OperationCanceledException)
            {
            }
            // On cancellation this returns whatever messages and cells were added before it.
            return sheetResult;

            // Local function that captures sheetResult, so every caller in this method shares one
            // instance.
            TSheetResult getSheetResult()
            {
                if (sheetResult == null)
                {
                    sheetResult = CreateSheetResult(reportSheetResult.ResultKey);
                }
                return sheetResult;
            }
        }

        /// <summary>
        /// Runs Parallel.ForEach on a thread-pool thread over a blocking view of the async cell
        /// sequence, so the awaiting caller is not blocked. Cells are mapped only when they have no
        /// cell properties or a null label. Parallelism is capped by
        /// AppThreading.GeneralMaxThreadCount. A cancelled token makes the enumeration or the loop
        /// throw OperationCanceledException, which is swallowed so MapResultsAsync still returns
        /// its partial result.
        /// </summary>
        private async Task MapCells(
            TSheetResult sheetResult,
            Document document,
            IReportSheetResult<TValue> reportSheetResult,
            IAsyncEnumerable<CombinedProperties> cellProperties,
            ReportElementHelper elementHelper,
            CancellationToken cancellationToken)
        {
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount
            };
            ReportDocumentDefinition report = document.GetDefinition<ReportDocumentDefinition>();
            try
            {
                // Each iteration waits for its MapCell to complete, so the loop ends only after
                // the cells are mapped.
                await Task.Run(
                    () =>
                        Parallel.ForEach(
                        cellProperties.ToBlockingEnumerable(cancellationToken).Where(c => c.CellProperties?.Label == null),
                        parallelOptions,
                        (cell, loopState) =>
            {
                // Break stops iterations with later indexes from starting once cancellation is
                // seen.
                if (cancellationToken.IsCancellationRequested)
                {
                    loopState.Break();
                }

                // The Parallel.ForEach body is synchronous, so the async MapCell is waited on in
                // place.
                MapCell(sheetResult, reportSheetResult, elementHelper, cell, report).GetAwaiter().GetResult();
            })).ConfigureAwait(false);
            }
            catch (OperationCanceledException) {}
        }

        /// <summary>
        /// Resolves the cell's element identities at the report date. A cell with none gets no
        /// result and no messages. Otherwise the error path runs first; only when it reports no
        /// error is a value looked up. An empty value with a missing-required-type message gives a
        /// warning at the cell's row and column and no cell result. Any other value, including an
        /// empty one, becomes a cell result from the derived class.
        /// </summary>
        private async Task MapCell(
            TSheetResult sheetResult, 
            IReportSheetResult<TValue> reportSheetResult, 
            ReportElementHelper elementHelper,
            CombinedProperties cell,
            ReportDocumentDefinition report)
        {
            FilteredElementIdentitySet elementIdentitySet = await elementHelper.GetFilteredElementIdentitiesAsync(cell.Properties, report.ReportDate).ConfigureAwait(false);
            ReportElementCriteria elementCriteria = new ReportElementCriteria(elementIdentitySet.FilteredIdentities);

            if (elementCriteria.ElementIdentities.Count > 0)
            {
                if (ProcessCellErrors(cell, reportSheetResult, sheetResult))
                {
                    // This cell has errors that need processing independently.
                }
                else
                {
                    TValue value = reportSheetResult.GetValue(cell.CellAddress, elementCriteria);
                    if (!HasValue(value))
                    {
                        // check for required element message
                        string missingRequiredTypesMessage = await elementHelper.GetMissingRequiredTypeMessageAsync(reportSheetResult, elementCriteria).ConfigureAwait(false);
                        if (!String.IsNullOrEmpty(missingRequiredTypesMessage))
                        {
                            sheetResult.AddMessage(new ReportMessage(missingRequiredTypesMessage, ResultMessageType.Warning, reportSheetResult.ResultKey, cell.CellAddress.Row, cell.CellAddress.Column));
                            return;
                        }
                    }
                    sheetResult.AddCellResult(GetCellResult(cell.CellAddress, value, report.Options, cell.Properties.Suppressions));
                }
            }
        }

        /// <summary>
        /// Copies every message for the cell's row and column into the sheet result and notes
        /// whether any has type Error. Then one of three rules applies. A cell with its own
        /// criteria is an error only if such a message exists. A cell with row overrides and no
        /// Error message is an error when its row has an error. Any other cell is an error when
        /// such a message exists or when the report marks that address as failed. Returns true
        /// exactly when an error cell result was added. Example: a cell at row 5 with row
        /// overrides, no Error messages, and HasError(5) true gets an error result and returns
        /// true.
        /// </summary>
        private bool ProcessCellErrors(CombinedProperties cell, IReportSheetResult<TValue> reportSheetResult, SheetResult<TCellResult> sheetRefreshResult)
        {
            bool hasError = false;
            bool hasMissingElementError = false;
            foreach (ReportMessage message in reportSheetResult.GetMessages(cell.CellAddress.Row, cell.CellAddress.Column))
            {
                if(!hasMissingElementError && message.MessageType == ResultMessageType.Error)
                {
                    hasMissingElementError = true;
                }
                sheetRefreshResult.AddMessage(message);
            }

            // Null cell properties count as having no criteria.
            if (cell.CellProperties?.HasCriteria ?? false)
            {
                if (hasMissingElementError)
                {
                    hasError = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            else if (cell.HasRowOverrides && !hasMissingElementError)
            {
                if(reportSheetResult.HasError(cell.CellAddress.Row))
                {
                    hasError = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            else
            {
                if (hasMissingElementError || reportSheetResult.HasError(cell.CellAddress, false))
                {
                    hasError = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            return hasError;
        }
    }
}
