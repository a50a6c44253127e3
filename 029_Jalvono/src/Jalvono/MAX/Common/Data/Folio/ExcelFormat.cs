using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data.Folio
{
    /// <summary>
    /// The format a cell had before design mode changed it, so that it can be put back.
    /// </summary>
    [Serializable]
    public class ExcelFormat : DesignDisplayBase
    {
        public ExcelFormat(CellAddress cellAddress)
            : base(cellAddress)
        {
        }
    }
}
