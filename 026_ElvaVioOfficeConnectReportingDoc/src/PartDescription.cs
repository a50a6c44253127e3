using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Finds the cell that shows the description of a row or column part: the part's marker sits
    /// in the first row or column, and its description in the cell next to it, inside the report.
    /// </summary>
    public static class PartDescription
    {
        /// <summary>
        /// Gets the description cell of the part whose marker is at <paramref name="partAddress"/>.
        /// </summary>
        /// <param name="partAddress">The address of a row part (column 0) or column part (row 0).</param>
        /// <returns>The address of the cell that shows the part's description.</returns>
        public static CellAddress GetCellAddress(CellAddress partAddress)
        {
            if (partAddress.Column == 0)
            {
                return new CellAddress(partAddress.Row, 1);
            }

            if (partAddress.Row == 0)
            {
                return new CellAddress(1, partAddress.Column);
            }

            return partAddress;
        }
    }
}
