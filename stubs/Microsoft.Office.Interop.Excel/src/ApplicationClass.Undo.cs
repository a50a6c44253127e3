// Stand-in for the Excel application (Microsoft.Office.Interop.Excel), continued: the mouse pointer
// and the undo list. Excel is a host program and cannot run here.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Application"/>, continued.
    /// </summary>
    public partial class ApplicationClass
    {
        /// <inheritdoc />
        /// <remarks>There is no screen: the pointer is only kept.</remarks>
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;

        /// <inheritdoc />
        public void OnUndo(string Text, string Procedure)
        {
            // Code that sets no procedure of its own leaves nothing to undo.
            if (string.IsNullOrEmpty(Procedure))
            {
                this.undoRecord = null;
            }
        }
    }
}
