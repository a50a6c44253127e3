// Stand-in for the MsoCTPDockPositionRestrict enumeration of the Office shared library (office.dll,
// namespace Microsoft.Office.Core). The Office host programs cannot run here; this enumeration
// holds only the members the code uses.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// How the user may change where a custom task pane is docked.
    /// </summary>
    public enum MsoCTPDockPositionRestrict
    {
        /// <summary>
        /// The user may not move the pane.
        /// </summary>
        msoCTPDockPositionRestrictNoChange = 1,
    }
}
