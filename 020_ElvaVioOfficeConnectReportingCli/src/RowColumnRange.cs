using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// An ordered run of locations, identified by <typeparamref name="T"/>, that lies along one
    /// column (a row range, sorted by rows) or along one row (a column range).
    /// </summary>
    public class RowColumnRange<T>
    {
        public RowColumnRange(T id, IEnumerable<Location> locations)
        {
            Id = id;
            Locations = Throw.IfNull(locations, nameof(locations)).ToList();
        }

        public T Id { get; }

        public IList<Location> Locations { get; }

        /// <summary>
        /// True when all locations share one column, so the range runs down the rows.
        /// </summary>
        public bool IsRowRange => Locations.Select(l => l.GetCellAddress().Column).Distinct().Count() <= 1;
    }
}
