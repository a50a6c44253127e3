using System;
using System.Collections.Generic;
using System.Linq;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Crossfire.Managers;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// What the design template asks of the document while links to workbooks are made and
    /// refreshed.
    /// </summary>
    public partial class WordDesignDocument
    {
        /// <summary>
        /// Tells whether the selection holds markup.
        /// </summary>
        public bool DoesSelectionContainMarkup()
        {
            Range range = theDocument.Application.Selection.Range;
            return GetBriterelBookmarks(theDocument.Bookmarks).Any(b => range.Start <= b.Start && b.End <= range.End);
        }

        /// <summary>
        /// Tells whether the selection reaches over the start or the end of a markup.
        /// </summary>
        public bool DoesSelectionSpanMarkup()
        {
            Range range = theDocument.Application.Selection.Range;
            return GetBriterelBookmarks(theDocument.Bookmarks).Any(b =>
                (range.Start < b.Start && b.Start < range.End && range.End < b.End)
                || (b.Start < range.Start && range.Start < b.End && b.End < range.End));
        }

        /// <summary>
        /// Puts the value of a workbook cell in place of the selection and tags it with a new markup,
        /// whose nugget holds the name of the cell's range.
        /// </summary>
        /// <param name="value">The text of the cell.</param>
        /// <param name="sourceRangeName">The name of the range of the cell.</param>
        /// <param name="isFromTaggingParagraph">Whether the link comes from the paragraph links pane.</param>
        /// <param name="cellId">The id of the new markup.</param>
        /// <returns><c>true</c> when the markup was made.</returns>
        public bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId)
        {
            Range range = theDocument.Application.Selection.Range;
            range.Text = value ?? string.Empty;
            DetailBlockKey key = CreateMarkupLink(range, true);
            cellId = key.DetailBlockId;
            MyNoteblockInfo.DetailLevelBlocks[cellId].MyNuggetFolioCache = new DocumentNuggetFolioCache { ExcelLinkId = sourceRangeName };
            return true;
        }

        /// <summary>
        /// Writes the value into the text that the markup of the nugget tags, keeping the markup.
        /// </summary>
        /// <returns><c>false</c> when the document has no such markup.</returns>
        public bool UpdateBookMarkValue(string nfcId, string value)
        {
            string bookmarkId = ConvertGuidStringToBookmarkId(nfcId);
            Bookmark bookmark = GetBookmark(bookmarkId);
            if (bookmark == null)
            {
                return false;
            }

            Range range = bookmark.Range;
            range.Text = value;
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                theDocument.Bookmarks.ShowHidden = true;
                theDocument.Bookmarks.Add(bookmarkId, range);
            }
            finally
            {
                theDocument.Bookmarks.ShowHidden = showHidden;
                theDocument.UndoClear();
            }

            return true;
        }

        /// <summary>
        /// Writes the values of the named range of the workbook into the cells of the block's table.
        /// </summary>
        /// <returns><c>false</c>, with the message, when the document has no table for the block.</returns>
        public bool TryUpdateTableWithAsposeExcelData(DetailTable detailTable, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage)
        {
            errorMessage = null;
            Table table = GetWordTableFromChild(ConvertGuidStringToBookmarkId(detailTable.BlockId));
            if (table == null)
            {
                errorMessage = Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.WordDesignDocument.DisplayRefreshedExcelLinkData.BookmarkMissingMessage");
                return false;
            }

            Aspose.Cells.Range source = ((Aspose.Cells.Workbook)asposeWb).Worksheets.GetRangeByName(rangeName);
            int rowCount = Math.Min(source.RowCount, table.Rows.Count);
            for (int row = 0; row < rowCount; row++)
            {
                Cells cells = table.Rows[row + 1].Cells;
                int columnCount = Math.Min(source.ColumnCount, cells.Count);
                for (int column = 0; column < columnCount; column++)
                {
                    Range cellRange = cells[column + 1].Range;

                    // The text of a Word cell ends in its end-of-cell mark, which stays.
                    cellRange.MoveEnd(WdUnits.wdCharacter, -1);
                    cellRange.Text = source.GetCellOrNull(row, column)?.StringValue ?? string.Empty;
                }
            }

            theDocument.UndoClear();
            return true;
        }

        /// <summary>
        /// Makes the orphaned item of a nugget that lost its place in the block's table.
        /// </summary>
        public OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId, List<ContentSection> contentSections)
        {
            var item = new OrphanedItem
            {
                MyNuggetFolioCache = nfc,
                OrphanedDate = DateTime.UtcNow,
                OrphaningUser = LocalCacheMgr.TheMgr.CurrentUserName
            };

            Bookmark bookmark = GetBookmark(ConvertGuidStringToBookmarkId(blockId));
            if (bookmark != null)
            {
                item.OriginalStartPosition = bookmark.Start;
                string sectionId = GetParentSectionId(new Guid(blockId));
                if (!string.IsNullOrEmpty(sectionId) && contentSections != null)
                {
                    item.SectionName = FindContentSection(contentSections, new Guid(sectionId))?.Name;
                }
            }

            return item;
        }

        /// <summary>
        /// Takes away the content controls that hold the tables of the blocks, for the time of a
        /// refresh of their links.
        /// </summary>
        public void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs)
        {
            removedCCs = new List<ReApplyContentControlInfo>();
            foreach (string blockId in blockIds)
            {
                Table table = GetWordTableFromChild(ConvertGuidStringToBookmarkId(blockId));
                if (table?.Range.ParentContentControl == null)
                {
                    continue;
                }

                bool wasProtected = false;
                string tag = null;
                string title = null;
                bool lockContents = false;
                Bookmark bookmark = null;
                RemoveContentControl(ref wasProtected, ref tag, ref title, ref lockContents, ref bookmark, ref table);
                removedCCs.Add(new ReApplyContentControlInfo
                {
                    BlockId = blockId,
                    Tag = tag,
                    Title = title,
                    LockContents = lockContents,
                    BookmarkName = bookmark.Name,
                    WasProtected = wasProtected
                });
            }
        }

        /// <summary>
        /// Puts back the content controls that <see cref="RemoveContentControlsForPerformance"/> took away.
        /// </summary>
        public void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs)
        {
            foreach (ReApplyContentControlInfo info in removedCCs)
            {
                Bookmark bookmark = GetBookmark(info.BookmarkName);
                if (bookmark != null)
                {
                    ReApplyContentControl(bookmark, info.Tag, info.Title, info.LockContents, info.WasProtected);
                }
            }

            if (removedCCs.Any(c => c.WasProtected) && !IsProtected())
            {
                Protect();
            }
        }
    }
}
