/*
 * Pairs a sheet before and after a copy or move. Neither value is checked, so either may be null.
 */
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CopyMoveSheetResultEntry
    {
        public SheetInfo OriginalSheet { get; }
        public SheetInfo NewSheet { get; }

        public CopyMoveSheetResultEntry(SheetInfo originalSheet, SheetInfo newSheet)
        {
            OriginalSheet = originalSheet;
            NewSheet = newSheet;
        }
    }
}
