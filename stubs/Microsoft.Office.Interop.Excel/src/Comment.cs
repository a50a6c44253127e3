// Stand-in for the Comment interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; CommentClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The note of a cell.
    /// </summary>
    public interface Comment
    {
        /// <summary>
        /// Gets the text of the note.
        /// </summary>
        /// <param name="Text">Not used by the stand-in: the text is only read.</param>
        /// <param name="Start">Not used by the stand-in.</param>
        /// <param name="Overwrite">Not used by the stand-in.</param>
        /// <returns>The text.</returns>
        string Text([System.Runtime.InteropServices.Optional] object Text, [System.Runtime.InteropServices.Optional] object Start, [System.Runtime.InteropServices.Optional] object Overwrite);

        /// <summary>
        /// Deletes the note.
        /// </summary>
        void Delete();
    

        /// <summary>
        /// Gets the shape of the note.
        /// </summary>
        Shape Shape { get; }
    }
}
