/*
 * Holds where a format applies: either a single cell location or a row/column pair.
 */
using System;
using System.Diagnostics;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    [DebuggerDisplay("Cell:{" + nameof(CellLocation) + "},Row:{" + nameof(RowLocation) + "},Col:{" + nameof(ColumnLocation) + "}")]
    public class FormatLocation
    {
        public Location CellLocation { get; }
        public Location RowLocation { get; }
        public Location ColumnLocation { get; }

        /// <summary>
        /// Each constructor fills only its own properties. A cell-based instance has null row and
        /// column locations, and a pair-based one has a null cell location.
        /// </summary>
        public FormatLocation(Location cellLocation)
        {
            CellLocation = cellLocation ?? throw new ArgumentNullException(nameof(cellLocation));
        }

        public FormatLocation(Location rowLocation, Location columnLocation)
        {
            RowLocation = rowLocation ?? throw new ArgumentNullException(nameof(rowLocation));
            ColumnLocation = columnLocation ?? throw new ArgumentNullException(nameof(columnLocation));
        }
    }
}
