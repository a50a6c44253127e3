// Stand-in for the WdCollapseDirection enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The end a range collapses to.
    /// </summary>
    public enum WdCollapseDirection
    {
        /// <summary>
        /// The end of the range.
        /// </summary>
        wdCollapseEnd = 0,
        /// <summary>
        /// The start of the range.
        /// </summary>
        wdCollapseStart = 1,
    }
}
