namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.OfficeConnect.Common;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The cell values of one sheet's refresh, with the bounds of its cells and the time and
    /// counts recorded for each refresh step.
    /// </summary>
    public class CellValueSheetResult : SheetResult<CellResult>
    {
        private readonly ConcurrentQueue<KeyValuePair<string, long>> refreshSteps = new ConcurrentQueue<KeyValuePair<string, long>>();
        private readonly ConcurrentQueue<KeyValuePair<string, long>> refreshDetails = new ConcurrentQueue<KeyValuePair<string, long>>();

        public CellValueSheetResult(Guid sheetId)
            : base(sheetId)
        {
        }

        /// <summary>
        /// True once any cell that is not a label holds a result; label cells never count as data.
        /// </summary>
        public bool HasData => this.CellResults.Any(c => !c.IsLabel);

        /// <summary>
        /// Bounds of the cells in the result; 0 while the result holds no cells.
        /// </summary>
        public int MinRow => this.CellResults.Select(c => c.CellAddress.Row).DefaultIfEmpty().Min();

        public int MaxRow => this.CellResults.Select(c => c.CellAddress.Row).DefaultIfEmpty().Max();

        public int MinColumn => this.CellResults.Select(c => c.CellAddress.Column).DefaultIfEmpty().Min();

        public int MaxColumn => this.CellResults.Select(c => c.CellAddress.Column).DefaultIfEmpty().Max();

        /// <summary>
        /// Time spent per refresh step, in call order; a step name may appear more than once.
        /// </summary>
        public IEnumerable<KeyValuePair<string, long>> RefreshStepResults => this.refreshSteps;

        public IEnumerable<KeyValuePair<string, long>> RefreshDetailResults => this.refreshDetails;

        public bool ContainsCellResultAtCellAddress(CellAddress cellAddress)
        {
            return this.CellResults.Any(c => c.CellAddress == cellAddress);
        }

        internal void AddRefreshStep(string refreshStep, long time)
        {
            if (string.IsNullOrWhiteSpace(refreshStep))
            {
                throw new ArgumentException("Refresh step can't be null or empty.", nameof(refreshStep));
            }

            this.refreshSteps.Enqueue(new KeyValuePair<string, long>(refreshStep, time));
        }

        internal void AddRefreshDetail(string refreshDetail, long count)
        {
            if (string.IsNullOrWhiteSpace(refreshDetail))
            {
                throw new ArgumentException("Refresh detail can't be null or empty.", nameof(refreshDetail));
            }

            this.refreshDetails.Enqueue(new KeyValuePair<string, long>(refreshDetail, count));
        }
    }
}
