// Stand-in for the WdAutoFitBehavior enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// How a table fits its content.
    /// </summary>
    public enum WdAutoFitBehavior
    {
        /// <summary>
        /// The table fits the width of the window.
        /// </summary>
        wdAutoFitWindow = 2,
    }
}
