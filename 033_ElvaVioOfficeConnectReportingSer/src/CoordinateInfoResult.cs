using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The coordinate information (read-only state and reason) found for one cell.
    /// </summary>
    public class CoordinateInfoResult : ICellResult
    {
        public CoordinateInfoResult(CellAddress cellAddress, CoordinateInfo coordinateInfo)
        {
            CellAddress = cellAddress;
            CoordinateInfo = coordinateInfo;
        }

        public CellAddress CellAddress { get; }

        public CoordinateInfo CoordinateInfo { get; }
    }
}
