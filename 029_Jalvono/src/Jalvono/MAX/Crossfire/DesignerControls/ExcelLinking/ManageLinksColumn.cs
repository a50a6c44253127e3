/*
 * Column keys for the manage-links grid, numbered implicitly from 0 (GridCheckbox) to 11.
 */
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking {
    public enum ManageLinksColumn {
        GridCheckbox,
        SourceLocation,
        SourceFile,
        NamedRange,
        Location,
        Formatting,
        DateLastUpdated,
        Status,
        LinkFolioId,
        BlockId,
        SourceId,
        SectionName
    }
}
