/*
 * Collects the output of one sheet refresh: cell results keyed by address, report messages, and
 * named timing and count entries. The internal Add methods fill it, and the public read-only
 * properties expose it. Cell results and messages go into concurrent collections. Each added cell
 * result also updates the HasData and Succeeded flags and the sheet's row and column bounds under
 * one lock.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public class SheetResult : IReportResult
    {
        #region Constructor

        /// <summary>
        /// Rejects Guid.Empty. ResultTime is stamped once here, in UTC, and not when results are
        /// added.
        /// </summary>
        internal SheetResult(Guid sheetId)
        {
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "sheetId");
            }

            SheetId = sheetId;
            ResultTime = DateTime.UtcNow;
        }

        #endregion

        #region Properties

        public Guid SheetId { get; }
        /// <summary>
        /// Returns the dictionary's values, in no guaranteed order.
        /// </summary>
        public IEnumerable<CellResult> CellResults => cellResults.Values;
        public IEnumerable<ReportMessage> Messages => messages;
        public bool HasData { get; private set; }

        /// <summary>
        /// Each bound stays 0 until the first cell result is added, and AddCellResult treats 0 as
        /// "not set yet".
        /// </summary>
        private int minRow;
        public int MinRow => minRow;

        private int maxRow;
        public int MaxRow => maxRow;

        private int minColumn;
        public int MinColumn => minColumn;

        private int maxColumn;
        public int MaxColumn => maxColumn;

        public bool Succeeded { get; private set; }

        public DateTime ResultTime { get; }

        #endregion

        #region Methods

        public bool ContainsCellResultAtCellAddress(CellAddress cellAddress)
        {
            return cellResults.ContainsKey(cellAddress);
        }


        // Summarises where the time has been spent inside the refresh
        // For example it lists the time spent on service calls, formula evaluations etc.

        public long TotalProcessTime => refreshSteps.Sum(x => x.Value);

        /// <summary>
        /// Entries come back in the order they were added. A step name that is added twice stays as
        /// two entries, and TotalProcessTime sums both.
        /// </summary>
        public IEnumerable<KeyValuePair<string, long>> RefreshStepResults => refreshSteps;

        public IEnumerable<KeyValuePair<string, long>> RefreshDetailResults => refreshDetails;

        private readonly ConcurrentDictionary<CellAddress, CellResult> cellResults =
            new ConcurrentDictionary<CellAddress, CellResult>();

        private readonly ConcurrentBag<ReportMessage> messages = new ConcurrentBag<ReportMessage>();
        private readonly object cellResultStateLock = new object();
        /// <summary>
        /// These are typed as IEnumerable so that each Add call can replace the field with an
        /// Append-extended sequence.
        /// </summary>
        private IEnumerable<KeyValuePair<string, long>> refreshDetails = new List<KeyValuePair<string, long>>();
        private IEnumerable<KeyValuePair<string, long>> refreshSteps = new List<KeyValuePair<string, long>>();

        internal void AddRefreshStep(string refreshStep, long time)
        {
            if (string.IsNullOrWhiteSpace(refreshStep))
            {
                throw new ArgumentException("Refresh step can't be null or empty.", nameof(refreshStep));
            }

            // Append builds a new sequence instead of changing the old one, so the field must be
            // reassigned for the entry to be kept.
            refreshSteps = refreshSteps.Append(new KeyValuePair<string, long>(refreshStep, time));
        }

        internal void AddRefreshDetail(string refreshDetail, long count)
        {
            if (string.IsNullOrWhiteSpace(refreshDetail))
            {
                throw new ArgumentException("Refresh detail can't be null or empty.", nameof(refreshDetail));
            }

            refreshDetails = refreshDetails.Append(new KeyValuePair<string, long>(refreshDetail, count));
        }

        internal void AddCellResult(CellResult cellResult)
        {
            if (cellResult == null)
            {
                throw new ArgumentNullException(nameof(cellResult));
            }

            // A duplicate address fails here and throws before the flags and bounds below are
            // touched, so a rejected cell leaves the state unchanged.
            var added = cellResults.TryAdd(cellResult.CellAddress, cellResult);

            if (!added)
            {
                throw new ArgumentException(
                    $"Cell result at cell: ({cellResult.CellAddress.Row}, {cellResult.CellAddress.Column}) already exists in the results. All cell values must have unique addresses.",
                    nameof(cellResult));
            }


            // The lock keeps the two flags and the four bounds consistent when cells are added
            // from several threads.
            lock (cellResultStateLock)
            {
                // Label cells alone never set HasData or Succeeded. The first non-label cell sets
                // both, and nothing here resets them.
                if (!HasData && !cellResult.IsLabel)
                {
                    HasData = true;
                }

                if (HasData && !cellResult.IsLabel)
                {
                    Succeeded = true;
                }

                // Update the bounding box of the result.
                minRow = minRow == 0 ? cellResult.CellAddress.Row : Math.Min(minRow, cellResult.CellAddress.Row);
                // For example, a first cell at (5,3) sets minRow and maxRow to 5 and minColumn and
                // maxColumn to 3. A later cell at (2,7) then gives minRow 2, maxRow 5, minColumn 3
                // and maxColumn 7.
                minColumn = minColumn == 0 ? cellResult.CellAddress.Column : Math.Min(minColumn, cellResult.CellAddress.Column);
                maxRow = maxRow == 0 ? cellResult.CellAddress.Row : Math.Max(maxRow, cellResult.CellAddress.Row);
                maxColumn = maxColumn == 0 ? cellResult.CellAddress.Column : Math.Max(maxColumn, cellResult.CellAddress.Column);
            }
        }

        internal void AddMessage(ReportMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // The bag keeps no insertion order, so Messages may enumerate in any order.
            messages.Add(message);
        }

        #endregion
    }
}
