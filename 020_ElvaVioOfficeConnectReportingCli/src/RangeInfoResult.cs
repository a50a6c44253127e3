using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A selected range of a workbook.
    /// </summary>
    public class RangeInfoResult
    {
        public RangeInfoResult(RangeInfo rangeInfo)
        {
            RangeInfo = rangeInfo;
        }

        public RangeInfo RangeInfo { get; }
    }
}
