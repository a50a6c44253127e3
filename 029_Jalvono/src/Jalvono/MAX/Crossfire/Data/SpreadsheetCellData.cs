using System;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// The design data of one cell, row or column of a design sheet: the nugget placed there.
    /// </summary>
    [Serializable]
    public class SpreadsheetCellData
    {
        public SpreadsheetCellData()
        {
        }

        public SpreadsheetCellData(NuggetFolioCache nuggetFolioCache)
        {
            this.MyNuggetFolioCache = nuggetFolioCache;
        }

        [XmlElement("NFC")]
        public NuggetFolioCache MyNuggetFolioCache { get; set; }

        /// <summary>
        /// Where the nugget is placed.
        /// </summary>
        [XmlIgnore]
        public Location Location => this.MyNuggetFolioCache?.Location;

        /// <summary>
        /// The kind of content of the nugget.
        /// </summary>
        [XmlIgnore]
        public NuggetFolioCache.DataType DataType => this.MyNuggetFolioCache?.MyDataType ?? NuggetFolioCache.DataType.None;

        [XmlIgnore]
        public bool IsDesignDirty
        {
            get { return this.MyNuggetFolioCache?.IsDesignDirty ?? false; }
            set
            {
                if (this.MyNuggetFolioCache != null)
                {
                    this.MyNuggetFolioCache.IsDesignDirty = value;
                }
            }
        }

        /// <summary>
        /// The row and column of the cell (0 for the other side of a row or column).
        /// </summary>
        public CellAddress GetCellAddressStruct()
        {
            return this.Location != null ? LocationHelper.GetCellAddress(this.Location) : CellAddress.Empty;
        }
    }
}
