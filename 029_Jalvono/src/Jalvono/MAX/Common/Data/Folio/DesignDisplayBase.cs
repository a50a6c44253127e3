using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data.Folio
{
    /// <summary>
    /// What design mode shows on one cell: the kind of content the designer put there.
    /// </summary>
    [Serializable]
    public class DesignDisplayBase
    {
        /// <summary>
        /// The kind of content shown.
        /// </summary>
        public enum DataType
        {
            None,
            MetaData,
            Value,
            Label,
            LabelSuppression,
            FootNoteLink
        }

        public DesignDisplayBase(CellAddress cellAddress)
        {
            this.MyCellAddress = cellAddress;
        }

        public CellAddress MyCellAddress { get; }

        public DataType MyDataType { get; set; }
    }
}
