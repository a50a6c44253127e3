/*
 * Reports a finished copy or move: the target book's name and one entry per processed sheet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CopyMoveSheetResult
    {
        public IReadOnlyCollection<CopyMoveSheetResultEntry> SheetResults { get; }
        public string TargetBookName { get; }

        public CopyMoveSheetResult(string targetBookName, IList<CopyMoveSheetResultEntry> sheetResults)
        {
            TargetBookName = targetBookName ?? throw new ArgumentNullException(nameof(targetBookName));

            if (sheetResults == null)
            {
                throw new ArgumentNullException(nameof(sheetResults));
            }
            // Wraps the given list rather than copying it, so later changes to the caller's list
            // show through SheetResults.
            SheetResults = new ReadOnlyCollection<CopyMoveSheetResultEntry>(sheetResults);
        }
    }
}
