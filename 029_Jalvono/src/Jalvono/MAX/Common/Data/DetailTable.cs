using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A tagged table of a noteblock: besides the nugget of the table itself, the nuggets of its
    /// rows (column 0), columns (row 0) and cells, kept by position.
    /// </summary>
    [Serializable]
    public class DetailTable : DetailBlock
    {
        private Dictionary<CellAddress, DocumentNuggetFolioCache> nuggets = new Dictionary<CellAddress, DocumentNuggetFolioCache>();

        public DetailTable()
        {
        }

        protected DetailTable(DetailTable copy)
            : base(copy)
        {
            foreach (var nugget in copy.nuggets)
            {
                this.nuggets[nugget.Key] = (DocumentNuggetFolioCache)nugget.Value.Clone();
            }
        }

        /// <summary>
        /// Every nugget of the rows, columns and cells of the table.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<DocumentNuggetFolioCache> AllNFCs => this.nuggets.Values;

        /// <summary>
        /// The nuggets of the table, for serialization.
        /// </summary>
        public DocumentNuggetFolioCache[] SerializedNFCs
        {
            get
            {
                return this.nuggets.Values.ToArray();
            }

            set
            {
                this.nuggets.Clear();
                foreach (var nugget in value ?? new DocumentNuggetFolioCache[0])
                {
                    this.nuggets[new CellAddress(nugget.Row, nugget.Column)] = nugget;
                }
            }
        }

        /// <summary>
        /// Places the nugget at the given row and column, replacing the one there.
        /// </summary>
        public void SetNuggetFolioCache(int row, int column, DocumentNuggetFolioCache nuggetFolioCache)
        {
            this.nuggets[new CellAddress(row, column)] = nuggetFolioCache;
        }

        public bool TryGetNuggetFolioCache(CellAddress cellAddress, out DocumentNuggetFolioCache nuggetFolioCache)
        {
            return this.nuggets.TryGetValue(cellAddress, out nuggetFolioCache);
        }

        /// <summary>
        /// The nuggets of whole rows, in row order.
        /// </summary>
        public List<DocumentNuggetFolioCache> GetRows()
        {
            return this.nuggets.Values.Where(n => n.Row > 0 && n.Column <= 0).OrderBy(n => n.Row).ToList();
        }

        /// <summary>
        /// The nuggets of whole columns, in column order.
        /// </summary>
        public List<DocumentNuggetFolioCache> GetColumns()
        {
            return this.nuggets.Values.Where(n => n.Column > 0 && n.Row <= 0).OrderBy(n => n.Column).ToList();
        }

        /// <summary>
        /// The nuggets of single cells, by row and then column.
        /// </summary>
        public List<DocumentNuggetFolioCache> GetCells()
        {
            return this.nuggets.Values.Where(n => n.Row > 0 && n.Column > 0).OrderBy(n => n.Row).ThenBy(n => n.Column).ToList();
        }

        /// <summary>
        /// Maps the spreadsheet link id of each linked row (or column) to its index in the table.
        /// </summary>
        public Dictionary<string, int> GetRangeNameInfo(bool isRow)
        {
            var result = new Dictionary<string, int>();
            foreach (var nugget in isRow ? this.GetRows() : this.GetColumns())
            {
                if (!string.IsNullOrEmpty(nugget.ExcelLinkId))
                {
                    result[nugget.ExcelLinkId] = isRow ? nugget.Row : nugget.Column;
                }
            }

            return result;
        }

        public override List<DocumentNuggetFolioCache> GetAllNFCs()
        {
            var result = base.GetAllNFCs();
            result.AddRange(this.nuggets.Values);
            return result;
        }

        public override object Clone()
        {
            return new DetailTable(this);
        }
    }
}
