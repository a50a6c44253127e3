// Stand-in for the WdRevisionsMode enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// How revisions are shown.
    /// </summary>
    public enum WdRevisionsMode
    {
        /// <summary>
        /// Revisions are shown in the text.
        /// </summary>
        wdInLineRevisions = 1,
    }
}
