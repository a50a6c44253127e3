using Jalvono.MAX.Common.Data;
using Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Prepares a Word table of the design document for tagging.
    /// </summary>
    internal class WordClientTable
    {
        private readonly WordDesignDocument designDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="WordClientTable"/> class.
        /// </summary>
        /// <param name="detailTable">The detail table of the Word table, or <c>null</c> when it has none yet; adding the top row does not need it.</param>
        /// <param name="application">The Word application; adding the top row does not need it.</param>
        /// <param name="designDocument">The design document that holds the table.</param>
        public WordClientTable(DetailTable detailTable, Application application, WordDesignDocument designDocument)
        {
            this.designDocument = designDocument;
        }

        /// <summary>
        /// Adds an empty, hidden row at the top of the table: the table's own markup is placed on
        /// it, so that the markup of the rows, columns and cells below does not share its range.
        /// </summary>
        /// <param name="table">The table.</param>
        public void AddHiddenTopRow(ref Table table)
        {
            // Word adds no row to a protected document.
            bool wasProtected = this.designDocument.IsProtected();
            if (wasProtected)
            {
                this.designDocument.Unprotect();
            }

            try
            {
                Row hiddenRow = table.Rows.Add(table.Rows[1]);
                hiddenRow.Range.Font.Hidden = 1;
            }
            finally
            {
                if (wasProtected)
                {
                    this.designDocument.Protect();
                }
            }
        }
    }
}
