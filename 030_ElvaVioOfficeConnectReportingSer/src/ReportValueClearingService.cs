/*
 * Overwrites report cells with a fixed replacement string, either across the whole workbook or for
 * chosen locations on one sheet. Each Clear first refreshes location data through
 * IUpdateLocationsService and then asks IReportCellProvider which cells belong to the report. It
 * builds a SheetResult in which every cell carries the replacement value and hands it to
 * IReportPresentationService. The paired GetSheetResult and GetCellResults overloads do the same
 * work for ReportCell and CellAddress inputs.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// An implementation of <see cref="IReportValueClearingService"/>.
    /// </summary>
    public class ReportValueClearingService : IReportValueClearingService
    {
        private readonly string bookName;
        private readonly IReportPresentationService presentationService;
        private readonly Document document;
        private readonly IUpdateLocationsService updateLocationService;
        private readonly IReportCellProvider reportCellProvider;
        private readonly string replacementValue;

        /// <summary>
        /// The <see cref="ReportValueClearingService"/> constructor.
        /// </summary>
        /// <param name="bookName">The name of the workbook.</param>
        /// <param name="presentationService">The injected presentation service.</param>
        /// <param name="updateLocationsService">The injected location service.</param>
        /// <param name="reportCellProvider">The injected cell provider.</param>
        /// <param name="document">The workbook document model.</param>
        /// <param name="replacementValue">The value with which to replace the report cells.</param>
        public ReportValueClearingService(
            string bookName,
            IReportPresentationService presentationService,
            IUpdateLocationsService updateLocationsService,
            IReportCellProvider reportCellProvider,
            Document document,
            string replacementValue)
        {
            // bookName must be non-empty because it is passed to every location refresh;
            // replacementValue may be an empty string but not null.
            this.bookName = !string.IsNullOrEmpty(bookName) ? bookName : throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            this.presentationService = presentationService ?? throw new ArgumentNullException(nameof(presentationService));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.updateLocationService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.reportCellProvider = reportCellProvider ?? throw new ArgumentNullException(nameof(reportCellProvider));
            this.replacementValue = replacementValue ?? throw new ArgumentNullException(nameof(replacementValue));
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // The whole book's locations are refreshed before any sheet's report cells are read.
            this.updateLocationService.Update(bookName, true);
            foreach (Sheet sheet in document.Sheets)
            {
                IEnumerable<ReportCell> reportCells = reportCellProvider.GetReportCells(sheet);
                // Sheets with no report cells are skipped, so the presentation service never
                // receives an empty result.
                if (reportCells.Any())
                {
                    SheetResult sheetResult = GetSheetResult(sheet, reportCells);
                    presentationService.Update(sheetResult);
                }
            }
        }

        /// <inheritdoc/>
        public void Clear(Sheet sheet, IEnumerable<Location> locations)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // An empty locations list is rejected here rather than treated as nothing to clear.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // Only this sheet's locations are refreshed, unlike the workbook-wide Clear.
            this.updateLocationService.Update(bookName, sheet, true);

            // ToArray materializes the provider's sequence once, so Any and the later loop in
            // GetSheetResult read the same addresses.
            IEnumerable<CellAddress> cellAddresses = this.reportCellProvider.GetReportCellAddresses(sheet, locations).ToArray();
            if (cellAddresses.Any())
            {
                SheetResult sheetResult = GetSheetResult(sheet, cellAddresses);
                presentationService.Update(sheetResult);
            }
        }

        /// <summary>
        /// GetCellResults creates each CellResult lazily as this loop pulls it, and adds it to a
        /// result tagged with the sheet's id.
        /// </summary>
        private SheetResult GetSheetResult(Sheet sheet, IEnumerable<ReportCell> reportCells)
        {
            var result = new SheetResult(sheet.Id);
            foreach (var cellResult in GetCellResults(reportCells))
            {
                result.AddCellResult(cellResult);
            }

            return result;
        }

        private SheetResult GetSheetResult(Sheet sheet, IEnumerable<CellAddress> reportCells)
        {
            var result = new SheetResult(sheet.Id);
            foreach (var cellResult in GetCellResults(reportCells))
            {
                result.AddCellResult(cellResult);
            }

            return result;
        }

        /// <summary>
        /// Iterator: nothing runs until it is enumerated, and each step pairs a cell address with
        /// the same replacementValue.
        /// </summary>
        private IEnumerable<CellResult> GetCellResults(IEnumerable<ReportCell> reportCells)
        {
            foreach (var reportCell in reportCells)
            {
                yield return new CellResult(reportCell.CellAddress, this.replacementValue);
            }
        }

        private IEnumerable<CellResult> GetCellResults(IEnumerable<CellAddress> cellAddresses)
        {
            foreach (var cellAddress in cellAddresses)
            {
                yield return new CellResult(cellAddress, this.replacementValue);
            }
        }
    }
}
