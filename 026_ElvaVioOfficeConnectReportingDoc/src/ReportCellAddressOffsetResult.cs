/*
 * Stores one combined cell-address offset per sheet, keyed by the sheet's Guid, in a private
 * dictionary. AddSheetOffset records the entry and GetSheetOffset reads it back.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Class used to calculate the Cells offset after the expansion of the Reporting
    /// </summary>
    public class ReportCellAddressOffsetResult
    { 
        private readonly Dictionary<Guid, CellAddressCombinedOffsets> sheetOffsets = new Dictionary<Guid, CellAddressCombinedOffsets>();

        public void AddSheetOffset(Guid sheetId, CellAddressCombinedOffsets offset)
        {
            // Indexer assignment overwrites any earlier offset for the same sheet instead of
            // throwing on a duplicate key.
            sheetOffsets[sheetId] = offset;
        }

        public CellAddressCombinedOffsets GetSheetOffset(Guid sheetId)
        {
            // For an unknown sheet id, TryGetValue leaves the out variable at the type's default,
            // so that default is returned rather than an exception being thrown.
            sheetOffsets.TryGetValue(sheetId, out CellAddressCombinedOffsets combinedOffsets);
            return combinedOffsets;
        }
    }
}
