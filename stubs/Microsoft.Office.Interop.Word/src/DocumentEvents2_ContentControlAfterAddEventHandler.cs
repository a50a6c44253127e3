// Stand-in for the DocumentEvents2_ContentControlAfterAddEventHandler delegate of the Word primary
// interop assembly (Microsoft.Office.Interop.Word). Word is a host program and cannot run here.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Handles the addition of a content control to a document.
    /// </summary>
    /// <param name="NewContentControl">The new control.</param>
    /// <param name="InUndoRedo">Whether the control came back through undo or redo.</param>
    public delegate void DocumentEvents2_ContentControlAfterAddEventHandler(ContentControl NewContentControl, bool InUndoRedo);
}
