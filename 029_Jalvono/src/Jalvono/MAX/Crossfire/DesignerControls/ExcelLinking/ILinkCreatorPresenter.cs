/*
 * Presenter that creates links from a library object header. Both methods return success as a
 * bool, and TryAddLink also reports a failure reason through errorMessage.
 */
using Jalvono.MAX.Common.Data;
using static Jalvono.MAX.Crossfire.Managers.DataProviders.LinkManagementProvider;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking {
    public interface ILinkCreatorPresenter {
        /// <summary>
        /// Besides the header and range, it takes the drag-drop flag and path, a password, and
        /// whether the call comes from tagging a paragraph.
        /// </summary>
        bool ApplyRangeName(LibraryObjectHeader header, ExcelRangeInfo rangeInfo, bool dragDrop, 
            CrossfireLinkingDragDropPath path, string password, bool isFromTaggingParagraph );
        bool TryAddLink( LibraryObjectHeader header, out string errorMessage );
    }
}
