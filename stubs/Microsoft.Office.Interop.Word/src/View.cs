// Stand-in for the View interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ViewClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The view settings of a window.
    /// </summary>
    public interface View
    {
        /// <summary>
        /// Gets or sets the version of the document that is shown.
        /// </summary>
        WdRevisionsView RevisionsView { get; set; }

        /// <summary>
        /// Gets or sets how revisions are shown.
        /// </summary>
        WdRevisionsMode RevisionsMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether revisions and comments are shown.
        /// </summary>
        bool ShowRevisionsAndComments { get; set; }

        /// <summary>
        /// Gets or sets which editable ranges of a protected document are shaded.
        /// </summary>
        int ShadeEditableRanges { get; set; }
    }
}
