/*
 * View model for the manage-links screen. It exposes the selected linked folio ids, the search
 * text, the status text and select-all state, with a separate flag for selection made by the user.
 * The linked items are shown through an ICollectionView. Item actions receive a LinkedDataItem.
 * The bulk actions (refresh, change source, break) take no arguments and so act on the view
 * model's own current state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking {
    public interface IManageLinksViewModel {
        IEnumerable<String> SelectedLinkedFolioIds { get; }
        String StatusMessage { get; set; }
        String SearchText { get; set; }
        Boolean AreAllSelected { get; set; }
        Boolean AreAllSelectedByUser { get; set; }
        ICollectionView LinkedDataItemsSourceView { get; set; }

        void RefreshLinkedData();
        void ChangeSourceForLinkedData();
        void BreakLinkedData();

        void OpenSourceFile(LinkedDataItem linkedDataItem);
        void HighlightDestination(LinkedDataItem linkedDataItem);
        void ChangeFormatForLink(LinkedDataItem linkedDataItem, String newFormat);

        /// <summary>
        /// Passing calledFromSelectedItemCommand as true is intended to enable the operation buttons
        /// regardless of the current selection.
        /// </summary>
        void DetermineOperationsForLinks( Boolean calledFromSelectedItemCommand );
        /// <summary>
        /// Checks whether the selected links share a source. SelectAllLinksFromSameSource extends
        /// the selection to every link from that source.
        /// </summary>
        Boolean AreAllLinksSelectedFromSameSource();
        void SelectAllLinksFromSameSource();
    }
}
