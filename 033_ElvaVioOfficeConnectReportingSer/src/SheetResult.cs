using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The cell results and messages of one sheet, one result per cell address.
    /// </summary>
    /// <typeparam name="TCellResult">The kind of result held for each cell.</typeparam>
    public class SheetResult<TCellResult> : IReportResult
        where TCellResult : ICellResult
    {
        private readonly ConcurrentDictionary<CellAddress, TCellResult> cellResults =
            new ConcurrentDictionary<CellAddress, TCellResult>();

        private readonly ConcurrentBag<ReportMessage> messages = new ConcurrentBag<ReportMessage>();

        /// <summary>
        /// The sheet id must not be Guid.Empty. ResultTime is taken in UTC when the result is
        /// created.
        /// </summary>
        public SheetResult(Guid sheetId)
        {
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(sheetId));
            }

            SheetId = sheetId;
            ResultTime = DateTime.UtcNow;
        }

        public Guid SheetId { get; }

        public IEnumerable<TCellResult> CellResults => cellResults.Values;

        public IEnumerable<ReportMessage> Messages => messages;

        /// <summary>
        /// Turns true with the first cell result added.
        /// </summary>
        public bool Succeeded { get; private set; }

        public DateTime ResultTime { get; }

        public void AddCellResult(TCellResult cellResult)
        {
            if (cellResult == null)
            {
                throw new ArgumentNullException(nameof(cellResult));
            }

            if (!cellResults.TryAdd(cellResult.CellAddress, cellResult))
            {
                throw new ArgumentException(
                    $"Cell result at cell: ({cellResult.CellAddress.Row}, {cellResult.CellAddress.Column}) already exists in the results. All cell values must have unique addresses.",
                    nameof(cellResult));
            }

            Succeeded = true;
        }

        public void AddMessage(ReportMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            messages.Add(message);
        }
    }
}
