/*
 * ValidateChange checks one row's change and yields merge items. ApplyChange then applies a single
 * item.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface IMergeChangeTypeHandler
    {
        void ApplyChange(MergeItem mergeItem);
        IEnumerable<MergeItem> ValidateChange(string rowId, RowInfo rowInfo, Change change);
    }
}
