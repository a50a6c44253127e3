/*
 * Sets report cells to a fixed replacement value, either across every sheet of a book or only at
 * chosen locations on one sheet. Both ClearAsync overloads follow the same order. First they
 * refresh locations through the update service. Then they ask the cell provider for the affected
 * cells and build one sheet result holding a CellResult per cell. Finally they pass that result to
 * the presentation service and hand its report messages back to the caller. The location refresh
 * always runs before cells are read, so the addresses that get written reflect the cells' current
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Clears all report values within a given book.
    /// </summary>
    /// <remarks>
    /// Use this method if you wish to clear all report values 
    /// because you intend to rebuild the book or need to
    /// clear the book out before replacing all values.
    /// </remarks>
    public class ReportValueClearingOperation : IReportValueClearingOperation
    {
        private readonly string bookName;
        
        private readonly IReportPresentationService presentationService;

        private readonly Document document;

        private readonly IUpdateLocationsService updateLocationService;

        private readonly IReportCellProvider reportCellProvider;

        /// <summary>
        /// String written into every cleared cell; it may be empty but never null, because the
        /// constructor rejects null.
        /// </summary>
        private readonly string replacementValue;

        public ReportValueClearingOperation(string bookName, IReportPresentationService presentationService, IUpdateLocationsService updateLocationsService, 
                                            IReportCellProvider reportCellProvider, Document document, string replacementValue)
        {
            // The book name must be non-empty because it identifies the book for the location
            // refresh in both overloads; every other argument only has to be non-null.
            this.bookName = !string.IsNullOrEmpty(bookName) ?  bookName : throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            this.presentationService = presentationService ?? throw new ArgumentNullException(nameof(presentationService));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.updateLocationService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.reportCellProvider = reportCellProvider ?? throw new ArgumentNullException(nameof(reportCellProvider));
            this.replacementValue = replacementValue ?? throw new ArgumentNullException(nameof(replacementValue));
        }

        /// <summary>
        /// This is a lazy async iterator, so nothing runs until the caller starts enumerating.
        /// Messages arrive sheet by sheet, and if the caller stops early, the sheets after that
        /// point are left unchanged.
        /// </summary>
        public async IAsyncEnumerable<ReportMessage> ClearAsync()
        {
            // Locations for the whole book are refreshed once, before any sheet is read.
            await updateLocationService.UpdateAsync(bookName, false).ConfigureAwait(false);

            await foreach (var sheet in document.GetSheetsAsync().ConfigureAwait(false))
            {
                var reportCells = reportCellProvider.GetReportCells(sheet);

                // A sheet without report cells is skipped, so the presentation service never
                // receives an empty sheet result.
                if (reportCells.Any())
                {
                    var result = GetSheetResult(sheet, reportCells);
                    ReportPresentationResult presentationResult = await presentationService.UpdateAsync(result).ConfigureAwait(false);
                    foreach(var message in presentationResult.ReportMessages)
                {
                    yield return message;
                }
            }
        }
        }

        /// <summary>
        /// Clears only the given locations on one sheet and returns all messages at once. It throws
        /// on a null sheet or on null or empty locations.
        /// </summary>
        public async Task<IEnumerable<ReportMessage>> ClearAsync(Sheet sheet, IEnumerable<Location> locations)
        {
            if (sheet is null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // Only this sheet's locations are refreshed, unlike the full refresh in the whole-book
            // overload.
            await updateLocationService.UpdateAsync(bookName, sheet, false).ConfigureAwait(false); // Update the Locations before doing changes

            // Cell addresses are resolved after the location refresh, so they are the cells' current
            // positions.
            var reportCells = reportCellProvider.GetReportCellAddresses(sheet, locations).ToArray(); // Materialize the collection to avoid multiple enumerations

            // If none of the locations resolve to cells, the presentation service is not called
            // and an empty array is returned.
            if (reportCells.Any())
            {
                var result = GetSheetResult(sheet, reportCells);
                var presentationResult = await presentationService.UpdateAsync(result).ConfigureAwait(false);
                // A null presentation result, or null messages inside it, both come back as an
                // empty array.
                return presentationResult?.ReportMessages ?? Array.Empty<ReportMessage>();
            }

            return Array.Empty<ReportMessage>();
        }

        /// <summary>
        /// Wraps the whole-book path's report cells under the sheet's id. For example, three report
        /// cells give one sheet result with three CellResults, each holding replacementValue.
        /// </summary>
        private CellValueSheetResult GetSheetResult(Sheet sheet, IEnumerable<ReportCell> reportCells)
        {
            var sheetResult = new CellValueSheetResult(sheet.Id);
            foreach (var cellResult in GetCellResults(reportCells))
                sheetResult.AddCellResult(cellResult);

            return sheetResult;
        }
        
        /// <summary>
        /// Counterpart for the location overload, which already has bare cell addresses instead of
        /// report cells.
        /// </summary>
        private CellValueSheetResult GetSheetResult(Sheet sheet, IEnumerable<CellAddress> reportCells)
        {
            var sheetResult = new CellValueSheetResult(sheet.Id);
            foreach (var cellResult in GetCellResults(reportCells))
                sheetResult.AddCellResult(cellResult);

            return sheetResult;
        }

        /// <summary>
        /// Lazily yields one CellResult per report cell, pairing its address with replacementValue;
        /// it runs only as GetSheetResult iterates it.
        /// </summary>
        private IEnumerable<CellResult> GetCellResults(IEnumerable<ReportCell> reportCells)
        {
            foreach (var reportCell in reportCells)
            {
                yield return new CellResult(reportCell.CellAddress, replacementValue);
            }
        }

        private IEnumerable<CellResult> GetCellResults(IEnumerable<CellAddress> cellAddresses)
        {
            foreach (var cellAddress in cellAddresses)
            {
                yield return new CellResult(cellAddress, replacementValue);
            }
        }
    }
}
