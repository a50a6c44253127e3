// Stand-in for the WdAlertLevel enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code names are declared, with Word's values.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Which alerts and messages Word shows while code runs.
    /// </summary>
    public enum WdAlertLevel
    {
        /// <summary>
        /// No alert or message is shown.
        /// </summary>
        wdAlertsNone = 0,

        /// <summary>
        /// All alerts and messages are shown.
        /// </summary>
        wdAlertsAll = -1,
    }
}
