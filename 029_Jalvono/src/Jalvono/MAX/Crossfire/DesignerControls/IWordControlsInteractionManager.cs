/*
 * Connects Word controls with linking operations: starting a drag-drop, choosing a new Excel link
 * source, highlighting a destination, updating selected links and applying a dragged link to the
 * selected range. GetNewExcelLinkSource takes the header by ref, so the caller's header can be
 * replaced. TryUpdateSelectedLinks matches the link model's update but also needs the document id
 * and note tagger.
 */
using System;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;

using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;

namespace Jalvono.MAX.Crossfire.DesignerControls {
    public interface IWordControlsInteractionManager {
        void BeginDragDrop(object data, String commandDescriptionType);

        Boolean GetNewExcelLinkSource( ref LibraryObjectHeader header, IApplicationSettings applicationSettingsClient );

        /// <summary>
        /// There are separate highlight calls for a block destination and for a paragraph
        /// destination.
        /// </summary>
        void HighlightDestination( Guid blockId );
        void HighlightDestinationParagraph( Guid blockId );

        Boolean TryUpdateSelectedLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, IEnumerable<String> sourceIds, 
            IEnumerable<String> blockIds, out IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos );
        /// <summary>
        /// Applies a dragged tree item to the selected range of the given document. The
        /// isFromTaggingParagraph flag here matches the one on
        /// ILinkCreatorPresenter.ApplyRangeName.
        /// </summary>
        Boolean ApplyCrossfireLinkToSelectedRange(DocumentContainerIdentity id, CrossfireLinkTreeItem draggedItem,
            CrossfireLinkingDragDropPath path, Boolean isFromTaggingParagraph);
    }
}
