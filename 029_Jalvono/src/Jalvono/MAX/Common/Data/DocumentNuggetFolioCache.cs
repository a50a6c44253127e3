using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A nugget in a word-processing document: the tagging of a detail block (a paragraph or a table),
    /// or of a row, column or cell of a table, kept by position within the block.
    /// </summary>
    [Serializable]
    public class DocumentNuggetFolioCache : NuggetFolioCache
    {
        private int row;
        private int column;

        public DocumentNuggetFolioCache()
        {
        }

        public DocumentNuggetFolioCache(int row, int column, Guid sheetKey)
        {
            this.UpdateLocation(row, column, sheetKey);
        }

        protected DocumentNuggetFolioCache(DocumentNuggetFolioCache copy)
            : base(copy)
        {
            this.row = copy.row;
            this.column = copy.column;
            this.SheetKey = copy.SheetKey;
        }

        public override int Row => this.row;

        public override int Column => this.column;

        /// <summary>
        /// The key of the sheet (the document) that holds the nugget.
        /// </summary>
        public Guid SheetKey { get; set; }

        /// <summary>
        /// The row and column, for serialization.
        /// </summary>
        public int RowIndex
        {
            get { return this.row; }
            set { this.row = value; }
        }

        public int ColumnIndex
        {
            get { return this.column; }
            set { this.column = value; }
        }

        /// <summary>
        /// Moves the nugget to another row and column of its block.
        /// </summary>
        public void UpdateLocation(int row, int column, Guid sheetKey)
        {
            this.row = row;
            this.column = column;
            this.SheetKey = sheetKey;
        }

        /// <summary>
        /// True when the nugget holds something the designer put there (data or a value) rather than
        /// only a link.
        /// </summary>
        public bool IsQueryNFC()
        {
            return this.MyDataType == DataType.Data || this.MyDataType == DataType.Value;
        }

        public override object Clone()
        {
            return new DocumentNuggetFolioCache(this);
        }
    }
}
