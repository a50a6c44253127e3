/*
 * Declares the operations for turning cell addresses and RangeInfo descriptions into Excel interop
 * Range objects, merging several ranges into one, and reading or writing cell values as a
 * CellValueItemCollection. The lookups that take address lists and the range-combining call accept
 * a CancellationToken, and the address lookups also have an overload without one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public interface IRangeHelper
    {
        Range CombineRanges(IEnumerable<Range> ranges, CancellationToken cancellationToken);

        IEnumerable<Range> GetCellRanges(IEnumerable<CellAddress> addresses);

        IEnumerable<Range> GetCellRanges(IEnumerable<CellAddress> addresses, CancellationToken cancellationToken);

        CellValueItemCollection GetCellValues(RangeInfo rangeInfo);

        Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses);

        Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses, CancellationToken cancellationToken);

        Range GetRange(RangeInfo rangeInfo);

        Range GetRange(CellAddress cellAddress);

        void SetCellValues(CellValueItemCollection cellValues);
    }
}
