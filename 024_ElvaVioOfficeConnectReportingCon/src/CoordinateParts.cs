/*
 * Holds, for one cell address, the cell, row and column report parts that apply to it, plus row
 * and column group elements and hierarchy flags that CombinedPropertiesResolver passes into each
 * part's properties.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class CoordinateParts
    {
        public CellAddress CellAddress { get; }

        public ReportPart Cell { get; }
        public ReportPart Row { get; }
        public ReportElementIdentity RowGroupElement { get; }
        public ReportPart Column { get; }
        public ReportElementIdentity ColumnGroupElement { get; }
        public bool RowIsInHierarchy { get; }
        public bool ColumnIsInHierarchy { get; }

        public CoordinateParts(CellAddress cellAddress, ReportPart cell, ReportPart row, ReportPart column)
        {
            CellAddress = cellAddress;
            Cell = cell;
            Row = row;
            Column = column;
        }

        /// <summary>
        /// The basic constructor leaves group elements null and hierarchy flags false; this one
        /// copies them from the row and column extended info.
        /// </summary>
        public CoordinateParts(CellAddress cellAddress, ReportPart cell, ReportPart row, ExtendedCoordinateCreationInfo rowExtendedInfo, ReportPart column, ExtendedCoordinateCreationInfo columnExtendedInfo) :
            this(cellAddress, cell, row, column)
        {
            RowGroupElement = rowExtendedInfo.GroupElement;
            ColumnGroupElement = columnExtendedInfo.GroupElement;
            RowIsInHierarchy = rowExtendedInfo.IsInHierarchy;
            ColumnIsInHierarchy = columnExtendedInfo.IsInHierarchy;
        }
    }
}
