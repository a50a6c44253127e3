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
        /// Docked at the top of the window.
        /// </summary>
        msoCTPDockPositionTop = 1,

        /// <summary>
        /// Docked at the right of the window.
        /// </summary>
        msoCTPDockPositionRight = 2,

        /// <summary>
        /// Docked at the bottom of the window.
        /// </summary>
        msoCTPDockPositionBottom = 3,

        /// <summary>
        /// Floating over the window.
        /// </summary>
        msoCTPDockPositionFloating = 4,
    }
}
