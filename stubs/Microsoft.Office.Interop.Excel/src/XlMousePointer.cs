// Stand-in for the XlMousePointer enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The mouse pointer Excel shows.
    /// </summary>
    public enum XlMousePointer
    {
        /// <summary>
        /// The default pointer.
        /// </summary>
        xlDefault = -4143,

        /// <summary>
        /// The hourglass.
        /// </summary>
        xlWait = 2,
    }
}
