/*
 * Link manager model that works on links by source and block ids. Update, break and change-source
 * return display info for the links they affected. Status text and colour are then derived from
 * that same display info. The checked-out checks cover the whole document or one section.
 */
using System;
using System.Collections.Generic;

using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking {
    public interface ILinkManagerModel {
        /// <summary>
        /// On return, results holds the display info for the updated links, whatever the boolean
        /// result.
        /// </summary>
        bool TryUpdateSelectedLinks(IEnumerable<String> sourceIds, IEnumerable<String> blockIds,
            out IEnumerable<LinkedFolioDisplayInfo> results);

        IEnumerable<LinkedFolioDisplayInfo> BreakExcelLink( IEnumerable<String> blockIds );

        IEnumerable<LinkedFolioDisplayInfo> ChangeSource( IEnumerable<String> blockIds );

        void OpenSource(Guid blockId, String location);

        void HighlightDestination( Guid blockId, String location );

        /// <summary>
        /// Changing a link's format needs the block, the link folio and the source Guids together.
        /// </summary>
        void ChangeFormatting( Guid blockId, Guid linkFolioId, Guid sourceId, String newFormat );

        String GetStatusMessage( IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos );

        System.Drawing.Color GetStatusMessageColor( IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos );

        bool DetermineDocumentCheckedOut();
        bool DetermineSectionCheckedOut(Guid blockId);
    }
}
