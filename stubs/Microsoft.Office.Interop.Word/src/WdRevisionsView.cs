// Stand-in for the WdRevisionsView enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The version of a document with revisions that is shown.
    /// </summary>
    public enum WdRevisionsView
    {
        /// <summary>
        /// The document with the revisions applied.
        /// </summary>
        wdRevisionsViewFinal = 0,
    }
}
