/*
 * Keys that locate a block by note block id, detail block id, detail cell address and section id.
 */
using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide {
    public interface IBlockKey {
        string NoteblockId { get; set; }
        string DetailBlockId { get; set; }
        CellAddress DetailCellAddress { get; set; }
        string SectionId { get; set; }
    }
}
