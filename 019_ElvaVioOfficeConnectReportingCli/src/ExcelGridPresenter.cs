/*
 * Reads and writes blocks of cells on one Excel worksheet for the shared grid logic in
 * GridPresenter, and also bolds cells, colours them and adds cell notes. GetRangeResultAsync reads
 * a range's formulas and notes which cells hold array formulas. SetRangeAsync writes values back
 * through the filter client, which by default is an ExcelFilterClient that lifts and restores
 * autofilters around the write. It then turns the recorded cells back into array formulas. Unless
 * other helpers are passed in, the short constructor builds the filter client and an autofit
 * helper that caps column width at MaxColumnWidth (50), and the explicit IGridPresenter.Update
 * overloads forward to the base class.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.OfficeConnect.Clients.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using Range = Microsoft.Office.Interop.Excel.Range;
    using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

    /// <summary>
    /// Presenter for Grid that adapts to Excel.
    /// </summary>
    public class ExcelGridPresenter : GridPresenter, IGridPresenter, IGridPresenterAsync
    {
        /// <summary>
        /// Maximum column width allowed.
        /// </summary>
        private const int MaxColumnWidth = 50;

        /// <summary>
        /// Worksheet that every read, write and note in this presenter targets.
        /// </summary>
        private readonly Worksheet sheet;
        private readonly RangeHelper rangeHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelGridPresenter"/> class.
        /// </summary>
        /// <param name="worksheet"> worksheet to associate with grid presenter. </param>
        public ExcelGridPresenter(Worksheet worksheet)
            : this(worksheet, new ExcelFilterClient(worksheet), new AutoFitColumnHelper(worksheet, MaxColumnWidth))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelGridPresenter"/> class.
        /// </summary>
        /// <param name="worksheet"> worksheet to associate with grid presenter.</param>
        /// <param name="filterClient"> filter client. </param>
        /// <param name="autofitColumnHelper"> auto fit column helper. </param>
        public ExcelGridPresenter(Worksheet worksheet, IFilterClient filterClient, IAutoFitColumn autofitColumnHelper)
            : base(filterClient, autofitColumnHelper)
        {
            this.sheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
            // Bound to the same worksheet so that the CellAddress sets passed to BoldCells,
            // SetColor and GetFormatting resolve on this sheet.
            this.rangeHelper = new RangeHelper(worksheet);
        }

        /// <summary>
        /// Update grid values.
        /// </summary>
        /// <param name="range">range information for the values.</param>
        /// <param name="value">values to be updated.</param>
        public void Update(RangeInfo range, IValuesArray value)
        {
            Throw.IfNull(value, nameof(value));
            Range runtimeRange = this.GetRange(range);
            // The whole block is assigned in one interop call instead of cell by cell.
            runtimeRange.Value = value.Values;
        }

        /// <inheritdoc/>
        public void BoldCells(IEnumerable<CellAddress> cellAddresses)
        {
            // A null or empty set throws here, whereas SetColor throws only on null and returns
            // quietly on an empty set.
            if (cellAddresses.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(cellAddresses));
            }

            var cellRanges = this.rangeHelper.GetCellRanges(cellAddresses);
            foreach (var cellRange in cellRanges)
            {
                cellRange.Font.Bold = true;
            }
        }

        /// <inheritdoc />
        public void SetColor(IEnumerable<CellAddress> addresses, RangeFormat format)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            // The null checks run first, so an empty but non-null set just does nothing.
            if (!addresses.Any())
            {
                return;
            }

            var cellRanges = this.rangeHelper.GetCellRanges(addresses);
            foreach (var cellRange in cellRanges)
            {
                cellRange.SetInteriorColor(format);
            }
        }

        /// <inheritdoc />
        public RangeFormat GetFormatting(CellAddress cellAddress)
        {
            var cellRange = this.rangeHelper.GetRange(cellAddress);
            return cellRange.GetInteriorColor();
        }

        /// <inheritdoc />
        public void AddCellNote(CellAddress cellAddress, string note)
        {
            if (cellAddress == CellAddress.Empty)
            {
                throw new ArgumentException("The cell address cannot be empty.");
            }

            // An empty string is rejected too and is reported as ArgumentNullException.
            if (string.IsNullOrEmpty(note))
            {
                throw new ArgumentNullException(nameof(note));
            }

            var range = this.sheet.Range[ExcelAddressHelper.GetAddress(cellAddress)];
            var comment = range.AddComment(note);
            // The note box is sized to fit its text, and its characters are explicitly set to not
            // bold.
            comment.Shape.TextFrame.AutoSize = true;
            comment.Shape.TextFrame.Characters().Font.Bold = false;
        }

        /// <summary>
        /// The work is synchronous, so an already completed task is returned.
        /// </summary>
        public override Task BoldCellsAsync(IEnumerable<CellAddress> cellAddresses)
        {
            this.BoldCells(cellAddresses);
            return Task.CompletedTask;
        }

        protected override Task<RangeResult> GetRangeResultAsync(RangeInfo rangeInfo)
        {
            Range range = this.GetRange(rangeInfo);
            // Formula yields a single value for a one-cell range and an object[,] for a larger
            // one, which is why there are two branches below.
            var data = range.Formula;
            object[,] valueBlock = null;

            if (rangeInfo.IsSingleCellUpdate())
            {
                // Excel's multi-cell arrays are 1-based, so placing the single value at [1, 1]
                // gives both cases the same indexing for SetRangeAsync.
                valueBlock = new object[2, 2]; // [1, 1] is not set in Excel ([0, 0] is dummy) - see ExcelGridPresenter.Update() and RangeWriter

                valueBlock[1, 1] = data;
            }
            else if (data is object[,] rangeValues)
            {
                valueBlock = rangeValues;
            }

            // If a multi-cell read did not return an object[,], no result is produced.
            if (valueBlock == null)
            {
                return Task.FromResult<RangeResult>(null);
            }

            var arrayCells = RangeHelper.GetFormulaCells(range);
            var hasArrayFormulas = false;

            // HasArray is only queried when the range contains formula cells at all.
            if (arrayCells.Any())
            {
                var hasArray = range.HasArray;
                // DBNull is treated like true, so a range where only some cells are array formulas
                // still goes on to the per-cell check.
                hasArrayFormulas = hasArray is DBNull || hasArray == true;
            }

            var formulaArrayCells = new List<CellAddress>();

            if (hasArrayFormulas)
            {
                foreach (var currentCell in arrayCells)
                {
                    // The range's start row and column are passed in so that the indexer below is
                    // addressed relative to range rather than to the sheet.
                    var targetLocation = GetArrayLocation(currentCell, rangeInfo.StartRow, rangeInfo.StartColumn);
                    Range arrayRange = range[targetLocation.Row, targetLocation.Column];

                    if (arrayRange.HasArray.Equals(true))
                    {
                        formulaArrayCells.Add(currentCell);
                    }
                }
            }

            // ArrayFormulaCells holds only the cells confirmed one by one; SetRangeAsync uses it
            // to rebuild array formulas after writing.
            var result = new RangeResult(new ValuesArray(valueBlock), hasArrayFormulas, arrayCells, formulaArrayCells);

            return Task.FromResult(result);
        }

        protected override async Task<IEnumerable<ReportMessage>> SetRangeAsync(RangeInfo rangeInfo, RangeResult rangeResult)
        {
            Throw.IfNull(rangeResult, nameof(rangeResult));

            var range = this.GetRange(rangeInfo);
            // This cast requires the values to be the object[,] built by GetRangeResultAsync or
            // shaped the same way.
            var valuesToSet = (object[,])rangeResult.Values.Values;

            if (rangeInfo.IsSingleCellUpdate())
            {
                object valueToSet = valuesToSet[1, 1]; // [1, 1] is not set in Excel ([0, 0] is dummy) - see ExcelGridPresenter.Update() and RangeWriter
                // The Action overload runs the write synchronously inside the filter handling; for
                // a single cell only the scalar at [1, 1] is written.
                await this.FilterClient.ExecuteWithoutFiltersAsync(new Action(() => range.Value2 = valueToSet));
            }
            else
            {
                await this.FilterClient.ExecuteWithoutFiltersAsync(new Action(() => range.Value2 = valuesToSet));
            }

            // Writing through Value2 stores each formula as an ordinary formula, so the cells
            // recorded as array formulas are converted back afterwards.
            foreach (var currentCell in rangeResult.ArrayFormulaCells)
            {
                var targetLocation = GetArrayLocation(currentCell, rangeInfo.StartRow, rangeInfo.StartColumn);
                Range rangeToTransform = range[targetLocation.Row, targetLocation.Column];

                // transforms formulas to array formulas
                rangeToTransform.FormulaArray = rangeToTransform.Formula;
            }

            // No report messages are produced on this path, so callers always receive an empty
            // sequence.
            return Enumerable.Empty<ReportMessage>();
        }

        internal Range GetRange(RangeInfo rangeInfo)
        {
            // Converts the four bounds of RangeInfo into an interop Range on this sheet.
            return this.sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn);
        }

        /// <summary>
        /// These explicit interface implementations only forward to the matching base-class Update
        /// overloads.
        /// </summary>
        ReportPresentationResult IGridPresenter.Update(CellValueItemCollection newCellValues)
        {
            return base.Update(newCellValues);
        }

        ReportPresentationResult IGridPresenter.Update(CellValueItemCollection newCellValues, bool overwrite)
        {
            return base.Update(newCellValues, overwrite);
        }

        ReportPresentationResult IGridPresenter.Update(CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns)
        {
            return base.Update(newCellValues, overwrite, autoFitColumns);
        }

        ReportPresentationResult IGridPresenter.Update(ICellValueItemAggregator batchAggregator, bool overwrite, bool autoFitColumns)
        {
            return base.Update(batchAggregator, overwrite, autoFitColumns);
        }
    }   
}
