using System;
using System.Diagnostics;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides information regarding a location to format
    /// </summary>
    [DebuggerDisplay("Cell:{CellLocation},Row:{RowLocation},Col:{ColumnLocation}")]
    public class FormatLocation
    {
        /// <summary>
        /// Gets the location of the cell.
        /// </summary>
        public Location CellLocation { get; }

        /// <summary>
        /// Gets the location of the rows.
        /// </summary>
        public Location RowLocation { get; }

        /// <summary>
        /// Gets the location of the columns.
        /// </summary>
        public Location ColumnLocation { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatLocation" /> class.
        /// </summary>
        /// <param name="cellLocation">The cell location.</param>
        public FormatLocation(Location cellLocation)
        {
            // Only the cell form sets CellLocation; the row and column properties stay null in
            // this form, so callers must check which constructor built the instance.
            this.CellLocation = cellLocation ?? throw new ArgumentNullException(nameof(cellLocation));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatLocation" /> class.
        /// </summary>
        /// <param name="rowLocation">The row location.</param>
        /// <param name="columnLocation">The column location.</param>
        public FormatLocation(Location rowLocation, Location columnLocation)
        {
            // The row/column form leaves CellLocation null. Both locations are required together,
            // so a null row throws before the column is checked.
            this.RowLocation = rowLocation ?? throw new ArgumentNullException(nameof(rowLocation));
            this.ColumnLocation = columnLocation ?? throw new ArgumentNullException(nameof(columnLocation));
        }
    }
}
