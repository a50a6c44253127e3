namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Utilities use to merge changes.
    /// </summary>
    internal static class MergeUtilities
    {
        /// <summary>
        /// Gets a formatted GridCell value based on the row display as type.
        /// </summary>
        /// <param name="gridCell">A grid cell.</param>
        /// <param name="accountTreeNode">An account tree node.</param>
        /// <returns>A formatted value.</returns>
        public static string GetFormattedGridCellValue(SheetBeans.GridCell gridCell, AccountTreeNode accountTreeNode)
        {
            if (gridCell == null || gridCell.value == null)
            {
                return string.Empty;
            }

            if (accountTreeNode == null)
            {
                throw new ArgumentNullException(nameof(accountTreeNode));
            }

            // Percentage rows show text such as "12.5%"; the symbol is stripped and the number
            // scaled to the stored fraction, e.g. 12.5 becomes 0.125. Text that does not parse is
            // returned unchanged.
            if (accountTreeNode.DisplayAsType == DisplayAsType.Percentage && double.TryParse(
                gridCell.value.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, string.Empty),
                NumberStyles.Float,
                CultureInfo.CurrentCulture,
                out double percent))
            {
                return (percent / 100).ToString(CultureInfo.CurrentCulture);
            }

            return gridCell.value;
        }
    }
}
