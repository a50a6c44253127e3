// Stand-in for the view settings of a Word window (Microsoft.Office.Interop.Word). Word is a host
// program and cannot run here; this class keeps the settings, which change nothing else.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="View"/>.
    /// </summary>
    public class ViewClass : View
    {
        /// <inheritdoc />
        public WdRevisionsView RevisionsView { get; set; } = WdRevisionsView.wdRevisionsViewFinal;

        /// <inheritdoc />
        public WdRevisionsMode RevisionsMode { get; set; } = WdRevisionsMode.wdInLineRevisions;

        /// <inheritdoc />
        public bool ShowRevisionsAndComments { get; set; } = true;

        /// <inheritdoc />
        public int ShadeEditableRanges { get; set; } = -1;
    }
}
