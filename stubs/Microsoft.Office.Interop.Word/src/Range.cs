// Stand-in for the Range interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; RangeClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A contiguous span of the text of a document, between two character positions.
    /// </summary>
    public interface Range
    {
        /// <summary>
        /// Gets or sets the start position.
        /// </summary>
        int Start { get; set; }

        /// <summary>
        /// Gets or sets the end position.
        /// </summary>
        int End { get; set; }

        /// <summary>
        /// Gets or sets the text of the range; setting it replaces the text, and the range then spans the new text.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets a new range over the same text.
        /// </summary>
        Range Duplicate { get; }

        /// <summary>
        /// Gets the document of the range.
        /// </summary>
        Document Document { get; }

        /// <summary>
        /// Gets the story of the range.
        /// </summary>
        WdStoryType StoryType { get; }

        /// <summary>
        /// Gets the bookmarks that overlap the range, in document order.
        /// </summary>
        Bookmarks Bookmarks { get; }

        /// <summary>
        /// Gets the content controls that overlap the range, in document order.
        /// </summary>
        ContentControls ContentControls { get; }

        /// <summary>
        /// Gets the innermost content control that holds the whole range, or <c>null</c>.
        /// </summary>
        ContentControl ParentContentControl { get; }

        /// <summary>
        /// Gets or sets the highlight colour of the text; 9999999 (wdUndefined) when the text has
        /// more than one.
        /// </summary>
        WdColorIndex HighlightColorIndex { get; set; }

        /// <summary>
        /// Gets the paragraphs that overlap the range.
        /// </summary>
        Paragraphs Paragraphs { get; }

        /// <summary>
        /// Gets the tables that overlap the range.
        /// </summary>
        Tables Tables { get; }

        /// <summary>
        /// Gets the editors (editable ranges of a protected document) within the range.
        /// </summary>
        Editors Editors { get; }

        /// <summary>
        /// Gets the paragraph formatting of the range.
        /// </summary>
        ParagraphFormat ParagraphFormat { get; }

        /// <summary>
        /// Gets the character formatting of the range.
        /// </summary>
        Font Font { get; }

        /// <summary>
        /// Inserts a paragraph mark before the range, and extends the range over it.
        /// </summary>
        void InsertParagraphBefore();

        /// <summary>
        /// Puts the paragraphs, tables and bookmarks of a Word (.docx) file in place of the range, and extends
        /// the range over them.
        /// </summary>
        /// <param name="FileName">The path of the file.</param>
        void InsertFile(string FileName);

        /// <summary>
        /// Collapses the range (to its end for a positive count, its start otherwise) and moves it.
        /// </summary>
        /// <param name="Unit">The <see cref="WdUnits"/>; characters when left out.</param>
        /// <param name="Count">The number of units; 1 when left out.</param>
        /// <returns>The number of units moved.</returns>
        int Move(object Unit, object Count);

        /// <summary>
        /// Moves the start position.
        /// </summary>
        /// <param name="Unit">The <see cref="WdUnits"/>; characters when left out.</param>
        /// <param name="Count">The number of units, negative to move back; 1 when left out.</param>
        /// <returns>The number of units moved.</returns>
        int MoveStart(object Unit, object Count);

        /// <summary>
        /// Moves the end position.
        /// </summary>
        /// <param name="Unit">The <see cref="WdUnits"/>; characters when left out.</param>
        /// <param name="Count">The number of units, negative to move back; 1 when left out.</param>
        /// <returns>The number of units moved.</returns>
        int MoveEnd(object Unit, object Count);

        /// <summary>
        /// Collapses the range to its start or end.
        /// </summary>
        /// <param name="Direction">The <see cref="WdCollapseDirection"/>; the start when left out.</param>
        void Collapse(object Direction);

        /// <summary>
        /// Selects the range.
        /// </summary>
        void Select();

        /// <summary>
        /// Tells whether the range lies within another.
        /// </summary>
        /// <param name="Range">The other range.</param>
        /// <returns><c>true</c> when the range lies within the other.</returns>
        bool InRange(Range Range);
    }
}
