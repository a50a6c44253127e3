// Stand-in for the Selection interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; SelectionClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The selection of a document window.
    /// </summary>
    public interface Selection
    {
        /// <summary>
        /// Gets a range over the selection.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets the kind of selection.
        /// </summary>
        WdSelectionType Type { get; }

        /// <summary>
        /// Selects the text between two positions.
        /// </summary>
        /// <param name="Start">The start position.</param>
        /// <param name="End">The end position.</param>
        void SetRange(int Start, int End);

        /// <summary>
        /// Collapses the selection to its start or end.
        /// </summary>
        /// <param name="Direction">The <see cref="WdCollapseDirection"/>; the start when left out.</param>
        void Collapse(object Direction);

        /// <summary>
        /// Deletes the selected text, or, for an insertion point, the next characters.
        /// </summary>
        /// <param name="Unit">The <see cref="WdUnits"/>; characters when left out.</param>
        /// <param name="Count">The number of units for an insertion point; 1 when left out.</param>
        /// <returns>The number of units deleted.</returns>
        int Delete(object Unit, object Count);
    }
}
