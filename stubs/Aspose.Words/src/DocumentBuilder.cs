// Stand-in for the document builder of the paid word-processing library Aspose.Words, which is
// never used here: writes text and tables into the in-memory document at a cursor, a paragraph of
// the document. StartTable, InsertCell, Write, EndRow and EndTable build the table that
// IExcelLinkingWordConversion.GetDocumentPart is handed the builder for (its implementation, the
// Word exporter, is not written yet).
using System;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    /// <summary>
    /// Builds the content of a document at a cursor.
    /// </summary>
    public class DocumentBuilder
    {
        private readonly Document document;
        private Paragraph paragraph;
        private Table table;
        private Row row;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentBuilder"/> class, with the cursor in
        /// the first paragraph of the document.
        /// </summary>
        /// <param name="doc">The document.</param>
        public DocumentBuilder(Document doc)
        {
            this.document = doc ?? throw new ArgumentNullException(nameof(doc));
            this.CurrentSection = doc.FirstSection;
            this.paragraph = (Paragraph)this.CurrentSection.Body.FirstChild;
        }

        /// <summary>
        /// Gets the section of the cursor.
        /// </summary>
        public Section CurrentSection { get; }

        /// <summary>
        /// Starts a table before the paragraph of the cursor; the cells are added with <see cref="InsertCell"/>.
        /// </summary>
        /// <returns>The new table.</returns>
        public Table StartTable()
        {
            this.table = new Table();
            this.paragraph.ParentNode.InsertBefore(this.table, this.paragraph);
            this.row = null;
            return this.table;
        }

        /// <summary>
        /// Adds a cell to the current row of the table, starting a row when there is none, and moves
        /// the cursor into the cell.
        /// </summary>
        /// <returns>The new cell's node.</returns>
        public Node InsertCell()
        {
            if (this.table == null)
            {
                throw new InvalidOperationException("StartTable was not called.");
            }

            if (this.row == null)
            {
                this.row = new Row();
                this.table.AppendChild(this.row);
            }

            var cell = new Cell();
            this.row.AppendChild(cell);
            this.MoveTo(cell);
            return cell;
        }

        /// <summary>
        /// Writes text at the cursor.
        /// </summary>
        /// <param name="text">The text.</param>
        public void Write(string text)
        {
            this.paragraph.Text.Append(text);
        }

        /// <summary>
        /// Ends the current row of the table.
        /// </summary>
        /// <returns>The row.</returns>
        public Row EndRow()
        {
            Row ended = this.row ?? throw new InvalidOperationException("InsertCell was not called.");
            this.row = null;
            return ended;
        }

        /// <summary>
        /// Ends the table and moves the cursor to the paragraph after it.
        /// </summary>
        /// <returns>The table.</returns>
        public Table EndTable()
        {
            Table ended = this.table ?? throw new InvalidOperationException("StartTable was not called.");
            CompositeNode parent = ended.ParentNode;
            int index = parent.Children.IndexOf(ended);
            if (index + 1 < parent.Children.Count && parent.Children[index + 1] is Paragraph next)
            {
                this.paragraph = next;
            }
            else
            {
                this.paragraph = new Paragraph();
                parent.InsertBefore(this.paragraph, index + 1 < parent.Children.Count ? parent.Children[index + 1] : null);
            }

            this.table = null;
            this.row = null;
            return ended;
        }

        private void MoveTo(Cell cell)
        {
            if (!(cell.FirstChild is Paragraph first))
            {
                first = new Paragraph();
                cell.AppendChild(first);
            }

            this.paragraph = first;
        }
    }
}
