// Stand-in for the WdColorIndex enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The highlight colours.
    /// </summary>
    public enum WdColorIndex
    {
        /// <summary>
        /// No highlight.
        /// </summary>
        wdNoHighlight = 0,

        /// <summary>
        /// Bright green.
        /// </summary>
        wdBrightGreen = 4,
    }
}
