// Stand-in for the XlAutoFilterOperator enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How the criteria of an autofilter column combine.
    /// </summary>
    public enum XlAutoFilterOperator
    {
        /// <summary>
        /// Criteria1 and Criteria2.
        /// </summary>
        xlAnd = 1,

        /// <summary>
        /// Criteria1 or Criteria2.
        /// </summary>
        xlOr = 2,

        /// <summary>
        /// The highest items.
        /// </summary>
        xlTop10Items = 3,

        /// <summary>
        /// The lowest items.
        /// </summary>
        xlBottom10Items = 4,

        /// <summary>
        /// The highest percent.
        /// </summary>
        xlTop10Percent = 5,

        /// <summary>
        /// The lowest percent.
        /// </summary>
        xlBottom10Percent = 6,

        /// <summary>
        /// The cell color.
        /// </summary>
        xlFilterCellColor = 8,

        /// <summary>
        /// The font color.
        /// </summary>
        xlFilterFontColor = 9,

        /// <summary>
        /// The automatic font color.
        /// </summary>
        xlFilterAutomaticFontColor = 13,
    }
}
