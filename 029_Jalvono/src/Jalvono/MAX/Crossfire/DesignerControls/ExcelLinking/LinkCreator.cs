/*
 * Turns Excel workbooks into link sources for the design template and creates links from their
 * named ranges. TryAddLink asks the link management provider for a workbook's linkable ranges
 * grouped by worksheet. It keeps one CrossfireLinkSourceInfo per workbook header and hands a tree
 * of the ranges to the panel view. ApplyRangeName later creates a link for one range: it checks
 * the current design template selection where required, and turns off screen updating and alerts
 * and ignores events while the provider works, restoring them afterward.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using ElvaVio.OfficeConnect.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

using MaxCrossfireData = Jalvono.MAX.Crossfire.Data;
using MaxCommonResources = Jalvono.MAX.Common.Resources;
using MaxCommonData = Jalvono.MAX.Common.Data;
using MaxCommonDataModel = Jalvono.MAX.Common.DataModel;
using LinkManagementProvider = Jalvono.MAX.Crossfire.Managers.DataProviders.LinkManagementProvider;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    /// <summary>
    /// Holds the provider's results for one workbook: its header, its worksheet names in order, its
    /// range infos keyed by worksheet name, and its password.
    /// </summary>
    public class CrossfireLinkSourceInfo
    {
        public MaxCommonData.LibraryObjectHeader MyHeader;
        public List<string> MyWorkSheets;
        public Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>> MyRangeInfos =
            new Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>>();
        public string MyPassword = string.Empty;
    }
    /// <summary>
    /// A node of the link tree. Only Range nodes get MyRangeInfo, and only the root and Range nodes
    /// get MyHeader.
    /// </summary>
    public class CrossfireLinkTreeItem
    {
        /// <summary>
        /// Root is a workbook; Parent is a worksheet or a Table Links or Single Links group; Range
        /// is a linkable range. None is the default for a node whose type was never set.
        /// </summary>
        public enum NodeType
        {
            Root,
            Parent,
            Range,
            None
        };
        public string DisplayName;
        //make sure this isn't 'none'
        public NodeType MyType = NodeType.None;
        public List<CrossfireLinkTreeItem> MyChildren = new List<CrossfireLinkTreeItem>();
        public LinkManagementProvider.ExcelRangeInfo MyRangeInfo;
        public MaxCommonData.LibraryObjectHeader MyHeader;
        //Only valid at the root level.
        public string MyPassword = string.Empty;
    }
    public class LinkCreatorPresenter : ILinkCreatorPresenter
    {
        readonly LinkManagementProvider provider;
        /// <summary>
        /// This must be set before TryAddLink succeeds, because the new tree is added to it without
        /// a null check.
        /// </summary>
        public IUCCrossfireLinksView PanelView { get; set; }
        /// <summary>
        /// One entry per workbook header as judged by SpecialEquals; adding the same workbook again
        /// replaces its entry.
        /// </summary>
        readonly List<CrossfireLinkSourceInfo> sourceInfos = new List<CrossfireLinkSourceInfo>();
        public LinkCreatorPresenter(LinkManagementProvider provider)
        {
            this.provider = provider;
        }
        /// <summary>
        /// Returns false with the provider's error message when the workbook's ranges cannot be
        /// read. On success it stores the source, replacing any entry with an equal header, and
        /// adds a newly built tree to the panel view.
        /// </summary>
        public bool TryAddLink(MaxCommonData.LibraryObjectHeader header, out string errorMessage)
        {
            //Excel path must have slashes converted to handle spaces in Max UNC path correctly when loading Excel file
            if (header.MyObjectType == MaxCommonData.ObjectType.LocalFolio)
            {
                // The caller's header object is changed in place, so the stored source and the
                // tree also carry the UNC path.
                header.ObjectRelativeLocation = MaxCrossfireData.ShareCollection.PathToUnc(header.ObjectRelativeLocation);
            }
            Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>> rangeInfos;
            List<string> workSheets;
            string password;
            if (!provider.TryGetLinkableRangeNamesBySheet(header, out rangeInfos, out workSheets, out password, out errorMessage))
            {
                return false;
            }
            var newInfo = new CrossfireLinkSourceInfo()
            {
                MyHeader = header,
                MyRangeInfos = rangeInfos,
                MyWorkSheets = workSheets,
                MyPassword = password
            };
            //if we already have a source with this header information, get rid of it.
            var matchedSourceInfo = sourceInfos.FirstOrDefault(a => a.MyHeader.SpecialEquals(header));
            // Removing the match keeps one stored entry per workbook. The panel view still
            // receives a second tree, because nothing here removes the earlier one.
            if (matchedSourceInfo != null)
            {
                sourceInfos.Remove(matchedSourceInfo);
            }
            sourceInfos.Add(newInfo);
            CrossfireLinkTreeItem linkItem = BuildCrossfireLinkTree(newInfo);
            PanelView.AddToTree(linkItem);
            return true;
        }
        CrossfireLinkTreeItem BuildCrossfireLinkTree(CrossfireLinkSourceInfo info)
        {
            return BuildCrossfireLinkTree(info.MyHeader, info.MyWorkSheets, info.MyRangeInfos, info.MyPassword);
        }
        /// <summary>
        /// Builds four levels: a root, one node per worksheet, Table Links and Single Links groups
        /// under each worksheet, then the ranges. Worksheets keep the order of workSheets, and a
        /// worksheet missing from rangeInfos gets no node. Both groups are added even if one stays
        /// empty. For example, sheets [Summary, Data] with ranges only for Data give a root with
        /// the single child Data.
        /// </summary>
        CrossfireLinkTreeItem BuildCrossfireLinkTree(
            MaxCommonData.LibraryObjectHeader header,
            List<string> workSheets, 
            Dictionary<string, List<LinkManagementProvider.ExcelRangeInfo>> rangeInfos,
            string password)
        {
            CrossfireLinkTreeItem rootItem = new CrossfireLinkTreeItem()
            {
                DisplayName = header.ObjectName,
                MyHeader = header,
                MyType = CrossfireLinkTreeItem.NodeType.Root,
                MyPassword = password

            };
            foreach(var workSheet in workSheets)
            {
                List<LinkManagementProvider.ExcelRangeInfo> rangeInfo;
                if (rangeInfos.TryGetValue(workSheet, out rangeInfo))
                {
                    CrossfireLinkTreeItem parentLinkItem = new CrossfireLinkTreeItem()
                    {
                        DisplayName = workSheet,
                        MyType = CrossfireLinkTreeItem.NodeType.Parent
                    };
                    rootItem.MyChildren.Add(parentLinkItem);
                    
                    CrossfireLinkTreeItem tableLinks = new CrossfireLinkTreeItem()
                    {
                        DisplayName = "Table Links",
                        MyType = CrossfireLinkTreeItem.NodeType.Parent
                    };
                    parentLinkItem.MyChildren.Add(tableLinks);

                    CrossfireLinkTreeItem singleLinks = new CrossfireLinkTreeItem()
                    {
                        DisplayName = "Single Links",
                        MyType = CrossfireLinkTreeItem.NodeType.Parent
                    };
                    parentLinkItem.MyChildren.Add(singleLinks);
                    
                    //Sort to keep this easy to read for the user
                    rangeInfo.Sort();
                    
                    foreach (var range in rangeInfo)
                    {
                        // Cell-level ranges go under Single Links. When their cell text is not
                        // empty it is shown in brackets, so range Total with text 42 reads "Total
                        // [ 42 ]". Every other range goes under Table Links, shown by name.
                        if (range.IsCellLevel)
                        {
                            CrossfireLinkTreeItem linkItem = new CrossfireLinkTreeItem();
                            if (!string.IsNullOrEmpty(range.CellValueText))
                            {
                                linkItem.DisplayName = $"{range.RangeName} [ {range.CellValueText} ]";
                            }
                            else
                            {
                                linkItem.DisplayName = range.RangeName;
                            }
                            linkItem.MyType = CrossfireLinkTreeItem.NodeType.Range;
                            linkItem.MyRangeInfo = range;
                            linkItem.MyHeader = header;
                            singleLinks.MyChildren.Add(linkItem);
                        }
                        else
                        {
                            CrossfireLinkTreeItem linkItem = new CrossfireLinkTreeItem()
                            {
                                DisplayName = range.RangeName,
                                MyType = CrossfireLinkTreeItem.NodeType.Range,
                                MyRangeInfo = range,
                                MyHeader = header
                            };
                            tableLinks.MyChildren.Add(linkItem);
                        }
                    }
                }
            }
            return rootItem;
        }
        /// <summary>
        /// Returns false when the selection check fails or the provider reports an error, which is
        /// shown in a message box. The check runs for every call that is not a drag-drop, and for
        /// drops on a tagging table. An exception is logged and shown, yet the method still returns
        /// true.
        /// </summary>
        public bool ApplyRangeName(
            MaxCommonData.LibraryObjectHeader header,
            LinkManagementProvider.ExcelRangeInfo rangeInfo, 
            bool dragDrop,
            MaxCommonDataModel.CrossfireLinkingDragDropPath path, 
            string password,
            bool isFromTaggingParagraph
            )
        {
            if (!dragDrop || path == MaxCommonDataModel.CrossfireLinkingDragDropPath.TaggingTable)
            {
                if (!CanApplyToCurrentSelection(rangeInfo))
                    return false;
            }
            // These receive the previous settings through the out parameters so that finally can
            // restore them. If a setter throws before writing its out value, the initial value
            // here is what gets restored.
            bool eventsEnabled = true;
            bool currentlyUpdating = false;
            bool displayAlertsEnabled = false;
            try
            {
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetScreenUpdating(value: false, oldValue: out currentlyUpdating);
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetDisplayAlerts(value: false, oldValue: out displayAlertsEnabled);
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetIgnoreEvents(value: true, oldValue: out eventsEnabled);
                
                string errorMessage;
                if (!provider.TryCreateLink(header, rangeInfo.RangeName, isFromTaggingParagraph, out errorMessage))
                {
                    ApplicationMessageBox.Show(errorMessage);
                    return false;
                }
            }
            catch (Exception error)
            {
                Logger.LogException(ex: error, message: error.Message);
                ApplicationMessageBox.Show(error.Message);
            }
            finally
            {
                // Because this runs in finally, screen updating, alerts and event handling are
                // restored even when link creation fails or throws.
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetScreenUpdating(value: currentlyUpdating, oldValue: out currentlyUpdating);
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetDisplayAlerts(value: displayAlertsEnabled, oldValue: out displayAlertsEnabled);
                MaxCrossfireData.DocumentData.MyDesignTemplate.SetIgnoreEvents(value: eventsEnabled, oldValue: out eventsEnabled);
            }
            return true;
        }
        /// <summary>
        /// Returns false after showing a message when any of these holds: the selected detail block
        /// already has an Excel link; the selection is a detail table and the range is not
        /// cell-level; a cell-level range targets an already linked detail table; the cell value is
        /// empty outside a table; or the selection contains or spans markup.
        /// </summary>
        bool CanApplyToCurrentSelection(LinkManagementProvider.ExcelRangeInfo rangeInfo)
        {
            // Disable link creation from the Design Template when selection is on a block
            var selectedBlock = WordControlsInteractionManager.GetCurrentlySelectedDetailBlock(provider.CurrentNoteBlock);
            if (selectedBlock != null
                && selectedBlock.MyNuggetFolioCache != null
                && String.IsNullOrEmpty(selectedBlock.MyNuggetFolioCache.ExcelLinkId) == false)
            {
                ApplicationMessageBox.Show(message: MaxCommonResources.StringResourceUtility.GetString(pStringName: "Crossfire.Linking.PublishRestrictionError"));
                return false;
            }

            // When a detail table is selected, table-level ranges are refused outright, and
            // cell-level ranges are refused only if the table already has an Excel link id.
            MaxCommonData.DetailTable DetailNuggetObject = MaxCrossfireData.DocumentData.MyDesignTemplate.GetDetailTableFromSelection();

            // Disable linking if cell is already linked
            // if it is a cell see if the cell is already linked
            if (DetailNuggetObject != null  &&  !rangeInfo.IsCellLevel)
            {

                ApplicationMessageBox.Show(message: MaxCommonResources.StringResourceUtility.GetString(pStringName: "Crossfire.Linking.PublishRestrictionError"));
                return false;
            }
            if (DetailNuggetObject != null
                && rangeInfo.IsCellLevel
                && !string.IsNullOrEmpty(DetailNuggetObject.MyNuggetFolioCache.ExcelLinkId))
            {
                ApplicationMessageBox.Show(message: MaxCommonResources.StringResourceUtility.GetString(pStringName: "Crossfire.Linking.PublishRestrictionError"));
                return false;
            }


            // Inside a table, a cell-level range with an empty value gets past this check.
            if (!MaxCrossfireData.DocumentData.MyDesignTemplate.CurrentSelectionInsideTable() && rangeInfo.IsCellLevel && rangeInfo.IsEmptyCellValue)
            {
                ApplicationMessageBox.Show(Strings.EmptyCellLinkError);
                return false;
            }

            // Disable dropping if we find a start and end that spans markup

            bool containsMarkup = MaxCrossfireData.DocumentData.MyDesignTemplate.DoesSelectionContainMarkup();

            bool spansMarkup = MaxCrossfireData.DocumentData.MyDesignTemplate.DoesSelectionSpanMarkup();

            if (containsMarkup || spansMarkup)
            {
                ApplicationMessageBox.Show(message: MaxCommonResources.StringResourceUtility.GetString(pStringName: "Crossfire.Linking.PublishRestrictionError"));
                return false;
            }
            return true;
        }
    }
}
