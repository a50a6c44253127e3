// Stand-in for the MsoCTPDockPosition enumeration of the Office shared library (office.dll,
// namespace Microsoft.Office.Core). The Office host programs cannot run here; this enumeration
// holds only the members the code uses.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Where a custom task pane is docked.
    /// </summary>
    public enum MsoCTPDockPosition
    {
        /// <summary>
        /// Docked at the left of the window.
        /// </summary>
        msoCTPDockPositionLeft = 0,

        /// <summary>
        /// Floating over the window.
        /// </summary>
        msoCTPDockPositionFloating = 4,
    }
}
