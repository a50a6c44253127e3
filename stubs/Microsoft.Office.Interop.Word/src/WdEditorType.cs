// Stand-in for the WdEditorType enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The groups of users that may edit a range of a protected document.
    /// </summary>
    public enum WdEditorType
    {
        /// <summary>
        /// Everyone.
        /// </summary>
        wdEditorEveryone = -1,
    }
}
