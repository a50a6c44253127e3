// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: what the items of a range are.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// What the items (indexer, Count) of a range are.
    /// </summary>
    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns,
    }
}
