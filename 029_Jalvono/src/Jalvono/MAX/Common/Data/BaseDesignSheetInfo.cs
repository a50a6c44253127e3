using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// The design settings of one sheet of a folio: its key, names, hidden rows and columns, criteria
    /// and the nuggets (tagged cells, rows and columns) placed on it.
    /// </summary>
    [Serializable]
    public abstract class BaseDesignSheetInfo
    {
        protected Guid sheetKey = Guid.NewGuid();
        protected string savedName;
        protected int[] rowsToHide;
        protected int[] colsToHide;
        protected int nodeLabelColumn;
        private string name;

        protected BaseDesignSheetInfo()
        {
        }

        protected BaseDesignSheetInfo(string name)
        {
            this.Name = name;
            this.savedName = name;
        }

        protected BaseDesignSheetInfo(Guid sheetKey)
        {
            this.sheetKey = sheetKey;
        }

        protected BaseDesignSheetInfo(BaseDesignSheetInfo copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.sheetKey = copy.sheetKey;
            this.Name = copy.SavedName;
            this.savedName = copy.savedName;
            this.NodeId = copy.NodeId;
            this.QueryDataTimeStamp = copy.QueryDataTimeStamp;
            this.rowsToHide = copy.rowsToHide;
            this.colsToHide = copy.colsToHide;
            this.nodeLabelColumn = copy.nodeLabelColumn;
            this.Criteria = copy.Criteria?.DeepClone() as ReportCriteria;
        }

        /// <summary>
        /// The name of the sheet in the open document; the saved name until the sheet is named.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get { return this.name ?? this.savedName; }
            set { this.name = value; }
        }

        /// <summary>
        /// The name of the sheet when the document was saved.
        /// </summary>
        public string SavedName
        {
            get { return this.savedName; }
            set { this.savedName = value; }
        }

        public Guid SheetKey
        {
            get { return this.sheetKey; }
            set { this.sheetKey = value; }
        }

        /// <summary>
        /// The key of the sheet (its <see cref="SheetKey"/>).
        /// </summary>
        [XmlIgnore]
        public Guid Key => this.sheetKey;

        public string NodeId { get; set; }

        public DateTime QueryDataTimeStamp { get; set; }

        public int[] RowsToHide
        {
            get { return this.rowsToHide; }
            set { this.rowsToHide = value; }
        }

        public int[] ColsToHide
        {
            get { return this.colsToHide; }
            set { this.colsToHide = value; }
        }

        public int NodeLabelColumn
        {
            get { return this.nodeLabelColumn; }
            set { this.nodeLabelColumn = value; }
        }

        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Every nugget placed on the sheet.
        /// </summary>
        [XmlIgnore]
        public abstract IEnumerable<NuggetFolioCache> Nuggets { get; }

        /// <summary>
        /// Removes a nugget from the sheet; returns false when the sheet did not hold it.
        /// </summary>
        public abstract bool DeleteNugget(NuggetFolioCache nugget);
    }
}
