/*
 * Identifies a region by sheet, cell address and block key, and can be cloned. The boolean flags
 * are read-only and classify the region. A second pair of properties with the WCF suffix holds the
 * address and a concrete DetailBlockKey.
 */
using System;
using System.Drawing;

using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide {
    public interface IRegionKey : ICloneable {
        string SheetName { get; set; }
        CellAddress MyCellAddress { get; set; }
        IBlockKey MyBlockKey { get; set; }
        
        bool IsNoteblockRegion { get; }
        bool IsRow { get; }
        bool IsColumn { get; }
        bool IsCell { get; }
        bool IsSheetOnly { get; }
        bool IsValueRegion { get; }
        Point BlockLocation { set; get; }
        CellAddress MyCellAddressWCF { get; set; }
        DetailBlockKey MyBlockKeyWCF { get; set; }
    }
}
