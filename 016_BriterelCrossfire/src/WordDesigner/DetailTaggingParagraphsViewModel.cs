/*
 * Backs a grid of paragraph-number rows for one document container. LoadNumberValues wraps each
 * ParagraphNumberItemBase in a ParagraphGridItemModel and keeps the source item in a parallel list
 * at the same index. Selecting a row maps its grid index back to the source item, which is then
 * highlighted in the document. GetDragDropMetaData turns an in-progress drag into nugget folio
 * caches or a link info. A dropped link is applied to the selected row's item through the
 * paragraph manager, and RefreshSelectedRow pushes a new cache onto that item; in both cases the
 * row model is then refreshed from the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.ViewModels;
using GridItem = ElvaVio.OfficeConnect.ViewModels.TreeItem;

namespace Briterel.Crossfire.WordDesigner
{
    public class DetailTaggingParagraphsViewModel : INotifyPropertyChanged
    {
        #region member data

        /// <summary>
        /// The container this grid belongs to; used to ignore drops and link infos meant for other
        /// containers, and passed on to the paragraph manager.
        /// </summary>
        private readonly DocumentContainerIdentity documentContainerId;
        /// <summary>
        /// Backing field for SelectedItem; the setter only ever stores a value found in GridData.
        /// </summary>
        private ParagraphGridItemModel selectedItem;
        /// <summary>
        /// Performs the actual link application; its boolean result decides whether the row model
        /// is refreshed.
        /// </summary>
        private readonly ITaggingParagraphManager paragraphManager;

        #endregion

        #region Properties

        /// <summary>
        /// Row models shown in the grid. Index i matches mappedItemPointer[i] because both lists
        /// only grow together, in DisplayNumericItemOnRow.
        /// </summary>
        public ObservableCollection<ParagraphGridItemModel> GridData { get; }

        public ParagraphGridItemModel SelectedItem
        {
            get => selectedItem;
            set
            {
                // Values not in the grid are ignored without a notification. That includes null,
                // since no null rows are ever added, so the selection cannot be cleared through
                // this setter.
                if (GridData.Contains(value))
                {
                    selectedItem = value;
                    // Highlighting runs before the change notification, so listeners see the
                    // document already showing the new selection.
                    HighlightSelectedItem();
                    OnPropertyChanged();
                }
            }
        }

        #endregion


        #region Methods
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the caller's name, so the SelectedItem setter raises a
            // change for "SelectedItem".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        /// <summary>
        /// Source items in the same order as GridData; every lookup by row index depends on that
        /// alignment.
        /// </summary>
        private readonly List<ParagraphNumberItemBase> mappedItemPointer = new List<ParagraphNumberItemBase>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="paragraphManager"></param>
        public DetailTaggingParagraphsViewModel(DocumentContainerIdentity containerId,
            ITaggingParagraphManager paragraphManager)
        {
            GridData = new ObservableCollection<ParagraphGridItemModel>();
            documentContainerId = containerId;
            this.paragraphManager = paragraphManager;
        }

        /// <summary>
        /// Handler for discrete paint commands
        /// Checks the container and calls another apply paint method
        /// </summary>
        public void ApplyLinkTreeItem(CrossfireLinkTreeItem dragDropData, DocumentContainerIdentity containerId)
        {
            // Calls aimed at a different container are dropped silently.
            if (containerId != documentContainerId) return;

            ApplyLinkTreeItem(dragDropData);
        }

        /// <summary>
        /// Validates the datagrid and meta data before calling to apply paint
        /// </summary>
        /// <param name="dragDropData">Meta data drop containing nugget folio key required for coloring</param>
        public void ApplyLinkTreeItem(CrossfireLinkTreeItem dragDropData)
        {
            if (dragDropData != null)
            {
                if (SelectedItem != null)
                {
                    var rowIndex = GridData.IndexOf(SelectedItem);
                    if (rowIndex > -1)
                    {
                        // If the row index lies past the mapped list, null is what gets handed to
                        // the paragraph manager.
                        var itemToColor = GetMappedParagraphNumberItem(rowIndex);
                        // The row model is refreshed only when the manager reports success.
                        if (paragraphManager.ApplyParagraphLink(itemToColor, dragDropData, documentContainerId))
                        {
                            SelectedItem.UpdateValue(itemToColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initial load of data into the grid
        /// </summary>
        /// <param name="paragraphNumberData"></param>
        public void LoadNumberValues(ClientParagraphNumbersBase paragraphNumberData)
        {
            if (paragraphNumberData == null)
            {
                throw new ArgumentNullException("paragraphNumberData");
            }

            // Rows are appended after any already loaded; nothing is cleared first.
            foreach (ParagraphNumberItemBase item in paragraphNumberData.ListNumericItems)
            {
                DisplayNumericItemOnRow(item);
            }
        }

        /// <summary>
        /// Determines if drag/drop data is of a type consistent with EL or OC links
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public object GetDragDropMetaData(IDataObject dataObj)
        {
            NuggetFolioCache[] dragCaches = null;
            // A drag is handled only when its string payload is a single space and the shared
            // interaction manager reports a drag in progress; the real payload is then read from
            // that manager, not from dataObj.
            if (dataObj != null && dataObj.GetDataPresent(DataFormats.StringFormat))
            {
                var text = dataObj.GetData(DataFormats.StringFormat).ToString();
                if (text == " " && ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.IsDragging)
                {
                    // Payload shapes are checked in order: a cache array is returned as is, and a
                    // single cache is wrapped in a one-element array. A GridItem array yields a
                    // cache from its first item with a factory value, and anything else is tried
                    // as a LinkItemInfo.
                    if (ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data is NuggetFolioCache[])
                    {
                        dragCaches = ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data as NuggetFolioCache[];
                    }
                    else if (ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data is NuggetFolioCache)
                    {
                        dragCaches = new[] { ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data as NuggetFolioCache };
                    }
                    else if (ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data is GridItem[])
                    {
                        var dataObjects = ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data as GridItem[];
                        NuggetFolioCache cache = null;
                        foreach (var item in dataObjects)
                        {
                            if (item.Value != null && item.Value is INuggetFolioCacheFactory)
                            {
                                var cacheFactory = item.Value as INuggetFolioCacheFactory;
                                // The cache is built with the empty category key and a location
                                // made from empty identifiers. The loop stops at the first
                                // factory, so later items are ignored.
                                cache = cacheFactory.GetNuggetFolioCache(KeyTypeKey.Empty.CategoryKey, null, LocationHelper.GetLocation(LocationManager.Instance, null, Guid.Empty, CellAddress.Empty));
                                break;
                            }
                        }

                        // If no item carried a factory, dragCaches stays null.
                        if (cache != null)
                        {
                            dragCaches = new[] { cache };
                        }
                    }
                    else
                    {
                        var linkInfo = ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr.MyDragDrop.Data as LinkItemInfo;
                        // A LinkItemInfo, not an array, is returned, and only when its Id matches
                        // this container, so callers must check the type of the result.
                        if (linkInfo != null && linkInfo.Id == documentContainerId)
                        {
                            return linkInfo;
                        }
                    }
                }
            }
            // Null when no payload shape matched or the drag was not recognised.
            return dragCaches;
        }

        /// <summary>
        /// Refreshes the selected rows color if there is a newer version of the nugget folio cache
        /// </summary>
        public void RefreshSelectedRow(DocumentNuggetFolioCache cache)
        {
            if (SelectedItem != null)
            {
                var rowIndex = GridData.IndexOf(SelectedItem);
                if (rowIndex > -1)
                {
                    // Indexes the mapped list directly, relying on it staying aligned with
                    // GridData.
                    var itemToColor = mappedItemPointer[rowIndex];
                    if (itemToColor != null)
                    {
                        // The cache is replaced on the source item first so that UpdateValue
                        // copies the newer cache into the row model.
                        itemToColor.MyNuggetFolioCache = cache;
                        SelectedItem.UpdateValue(itemToColor);
                    }
                }                
            }
        }

        /// <summary>
        /// Adding paragraph numbers to the data grid
        /// </summary>
        /// <param name="numericItem"></param>
        private void DisplayNumericItemOnRow(ParagraphNumberItemBase numericItem)
        {
            // Appending to both lists in the same call keeps their indexes aligned.
            mappedItemPointer.Add(numericItem);
            GridData.Add(new ParagraphGridItemModel(numericItem));
        }

        /// <summary>
        /// Gets the paragraph item that was added to the row from the table
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns>The paragraph item representing the row</returns>
        private ParagraphNumberItemBase GetMappedParagraphNumberItem(int rowIndex)
        {
            ParagraphNumberItemBase returnItem = null;
            // Negative indexes are not checked here; the only caller passes IndexOf results
            // greater than -1.
            if (rowIndex < mappedItemPointer.Count)
            {
                returnItem = mappedItemPointer[rowIndex];
            }
            return returnItem;
        }

        /// <summary>
        /// Highlights the item in the document
        /// </summary>
        private void HighlightSelectedItem()
        {
            var rowIndex = GridData.IndexOf(SelectedItem);
            if (rowIndex >= 0)
            {
                var dataPoint = mappedItemPointer[rowIndex];
                // SelectValue on the source item is what marks the paragraph in the document.
                dataPoint.SelectValue();
            }
        }
    }
}
