using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Utilities;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The markup of the design document: the hidden bookmarks and section content controls that
    /// tag its text, tables and cells, and the noteblock that holds what they are tagged with.
    /// </summary>
    public partial class WordDesignDocument
    {
        /// <summary>
        /// The root element of the folio XML the document keeps in a custom XML part.
        /// </summary>
        private const string FolioXmlRootElementName = "DocumentDataWrapper";

        /// <summary>
        /// Gets the window of the document: the task panes of the document are attached to it.
        /// </summary>
        private Window TopWindow => theDocument.ActiveWindow;

        #region INoteTagger

        /// <summary>
        /// Returns the noteblock of the document.
        /// </summary>
        public NoteblockInfo GetNoteblockInfo()
        {
            return MyNoteblockInfo;
        }

        /// <summary>
        /// Tags the block (the current selection when the key names no block yet) with the nugget.
        /// A cell address in the key tags that cell of the block's table.
        /// </summary>
        /// <returns><c>false</c> when the place is tagged already and <paramref name="replaceExistingMarkup"/> is not set.</returns>
        public bool SetDetailLevelMarkup(DocumentNuggetFolioCache nfc, DetailBlockKey blockKey, bool replaceExistingMarkup)
        {
            if (string.IsNullOrEmpty(blockKey.DetailBlockId))
            {
                DetailBlockKey newKey = CreateMarkupLink(theDocument.Application.Selection.Range, true);
                blockKey.DetailBlockId = newKey.DetailBlockId;
                blockKey.SectionId = newKey.SectionId;
            }

            if (!MyNoteblockInfo.DetailLevelBlocks.TryGetValue(blockKey.DetailBlockId, out DetailBlock block))
            {
                block = new DetailBlock { Id = new Guid(blockKey.DetailBlockId) };
                MyNoteblockInfo.DetailLevelBlocks[block.BlockId] = block;
            }

            if (IsCellAddress(blockKey.DetailCellAddress) && block is DetailTable table)
            {
                if (table.TryGetNuggetFolioCache(blockKey.DetailCellAddress, out _) && !replaceExistingMarkup)
                {
                    return false;
                }

                table.SetNuggetFolioCache(blockKey.DetailCellAddress.Row, blockKey.DetailCellAddress.Column, nfc);
            }
            else
            {
                if (block.MyNuggetFolioCache != null && !replaceExistingMarkup)
                {
                    return false;
                }

                block.MyNuggetFolioCache = nfc;
            }

            OnMarkupChanged(blockKey);
            return true;
        }

        /// <summary>
        /// Gets the nugget that tags the block.
        /// </summary>
        public DocumentNuggetFolioCache GetParagraphLevelMarkup(string blockId)
        {
            if (blockId != null && MyNoteblockInfo.DetailLevelBlocks.TryGetValue(blockId, out DetailBlock block))
            {
                return block.MyNuggetFolioCache;
            }

            return null;
        }

        /// <summary>
        /// Gets the nugget that tags a cell of a table: the cell's bookmark is named after the id of its nugget.
        /// </summary>
        public DocumentNuggetFolioCache GetCellLevelMarkup(string tableId, string cellId)
        {
            if (tableId != null && MyNoteblockInfo.DetailLevelBlocks.TryGetValue(tableId, out DetailBlock block) && block is DetailTable table)
            {
                return table.AllNFCs.FirstOrDefault(nfc => string.Equals(nfc.Id.ToString(), cellId, StringComparison.OrdinalIgnoreCase));
            }

            return null;
        }

        /// <summary>
        /// Removes the markup of the block (or of the cell the key names).
        /// </summary>
        public void RemoveMarkup(DetailBlockKey blockKey)
        {
            RemoveMarkup(blockKey, false);
        }

        /// <summary>
        /// Removes the markup of the block (or of the cell the key names). The text and the Word
        /// comments in it stay in the document either way: the markup is the bookmark alone.
        /// </summary>
        public void RemoveMarkup(DetailBlockKey blockKey, bool ignoreComments)
        {
            if (blockKey == null || string.IsNullOrEmpty(blockKey.DetailBlockId))
            {
                return;
            }

            MyNoteblockInfo.DetailLevelBlocks.TryGetValue(blockKey.DetailBlockId, out DetailBlock block);
            if (IsCellAddress(blockKey.DetailCellAddress) && block is DetailTable table)
            {
                if (table.TryGetNuggetFolioCache(blockKey.DetailCellAddress, out DocumentNuggetFolioCache cellNfc))
                {
                    GetBookmark(ConvertGuidToBookmarkId(cellNfc.Id))?.Delete();
                }
            }
            else
            {
                Guid blockGuid;
                if (Guid.TryParse(blockKey.DetailBlockId, out blockGuid))
                {
                    GetBookmark(ConvertGuidToBookmarkId(blockGuid))?.Delete();
                }

                MyNoteblockInfo.DetailLevelBlocks.Remove(blockKey.DetailBlockId);
            }

            theDocument.UndoClear();
            OnMarkupChanged(blockKey);
        }

        /// <summary>
        /// Selects the block: a cell address of 0:0 puts the cursor at its start, a cell address
        /// selects that cell of its table, and the table address (-1:-1) the whole block.
        /// </summary>
        public void ActivateRegion(DetailBlockKey blockKey)
        {
            Range range = GetRegionRange(blockKey);
            if (range != null)
            {
                range.Select();
                theDocument.ActiveWindow.ScrollIntoView(range);
            }
        }

        /// <summary>
        /// Returns true if text is selected.
        /// </summary>
        public bool IsTextSelected()
        {
            Selection selection = theDocument.Application.Selection;
            return selection.Type != WdSelectionType.wdSelectionIP && !string.IsNullOrEmpty(selection.Range.Text);
        }

        /// <summary>
        /// Tells whether the selection lies in a locked content section, and which.
        /// </summary>
        public bool IsSelectionPartOfLockedSection(out string sectionName, out string sectionId)
        {
            sectionName = string.Empty;
            sectionId = string.Empty;

            ContentControl control = GetParentSectionControl(theDocument.Application.Selection.Range);
            if (control != null && control.LockContents)
            {
                sectionName = control.Title;
                sectionId = ConvertContentControlIdToGuid(control.Tag).ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the cursor is in a table.
        /// </summary>
        public bool IsCursorInTable()
        {
            return IsRangeInTable(theDocument.Application.Selection.Range);
        }

        /// <summary>
        /// Returns the ids of the markup of a section, ordered by their position in it.
        /// </summary>
        public List<string> GetOrderedMarkupIdsFromSection(string sectionID)
        {
            return GetOrderedMarkup()
                .Where(m => string.Equals(GetParentSectionId(GetBookmark(ConvertGuidStringToBookmarkId(m.MarkupId))?.Range), sectionID, StringComparison.OrdinalIgnoreCase))
                .Select(m => m.MarkupId)
                .ToList();
        }

        /// <summary>
        /// Returns the ids of the markup of the document, ordered by their position in it.
        /// </summary>
        public List<string> GetOrderedMarkupIds()
        {
            return GetOrderedMarkup().Select(m => m.MarkupId).ToList();
        }

        #endregion

        #region Markup

        /// <summary>
        /// Tags the range with a new hidden bookmark.
        /// </summary>
        /// <param name="range">The range to tag.</param>
        /// <param name="addDetailBlock">Whether to add an (untagged) detail block for the markup to the noteblock.</param>
        /// <returns>The key of the new markup.</returns>
        private DetailBlockKey CreateMarkupLink(Range range, bool addDetailBlock)
        {
            Guid id = Guid.NewGuid();
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                theDocument.Bookmarks.ShowHidden = true;
                theDocument.Bookmarks.Add(ConvertGuidToBookmarkId(id), range);
            }
            finally
            {
                theDocument.Bookmarks.ShowHidden = showHidden;
                theDocument.UndoClear();
            }

            if (addDetailBlock)
            {
                MyNoteblockInfo.DetailLevelBlocks[id.ToString()] = new DetailBlock { Id = id };
            }

            return new DetailBlockKey
            {
                NoteblockId = NoteblockInfo.Id,
                DetailBlockId = id.ToString(),
                SectionId = GetParentSectionId(range)
            };
        }

        /// <summary>
        /// Gets the bookmark with the name, hidden bookmarks included.
        /// </summary>
        /// <returns>The bookmark, or <c>null</c> when the document has none of that name.</returns>
        private Bookmark GetBookmark(string bookmarkId)
        {
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                theDocument.Bookmarks.ShowHidden = true;
                return theDocument.Bookmarks.Cast<Bookmark>().FirstOrDefault(b => b.Name == bookmarkId);
            }
            finally
            {
                theDocument.Bookmarks.ShowHidden = showHidden;
            }
        }

        /// <summary>
        /// Gets the Briterel bookmarks of the document or of a range.
        /// </summary>
        private List<Bookmark> GetBriterelBookmarks(Bookmarks bookmarks)
        {
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                theDocument.Bookmarks.ShowHidden = true;
                return bookmarks.Cast<Bookmark>().Where(IsBriterelBookmark).ToList();
            }
            finally
            {
                theDocument.Bookmarks.ShowHidden = showHidden;
            }
        }

        /// <summary>
        /// Gets the markup of the document, ordered by position; an outer markup comes before the
        /// markup nested in it.
        /// </summary>
        private List<MarkupInfo> GetOrderedMarkup()
        {
            List<MarkupInfo> markup = GetBriterelBookmarks(theDocument.Bookmarks)
                .Select(b => new MarkupInfo { MarkupId = ConvertBookmarkIdToGuid(b.Name).ToString(), MarkupStart = b.Start, MarkupEnd = b.End })
                .ToList();
            markup.Sort();
            return markup;
        }

        /// <summary>
        /// Gets the innermost markup that holds the range: a bookmark, or else a tagged content section.
        /// </summary>
        /// <returns>The markup, or <c>null</c> when the range is not tagged.</returns>
        private WordMarkupLink GetParentMarkupLink(Range range)
        {
            if (range == null)
            {
                return null;
            }

            // A cursor right after the end of a bookmark is not in it.
            int start = range.Start, end = range.End;
            Bookmark parent = GetBriterelBookmarks(theDocument.Bookmarks)
                .Where(b => b.Start <= start && (start == end ? start < b.End : end <= b.End))
                .OrderBy(b => b.End - b.Start)
                .ThenByDescending(b => b.Start)
                .FirstOrDefault();

            ContentControl sectionControl = GetParentSectionControl(range);
            if (parent != null)
            {
                return new WordMarkupLink(parent, sectionControl);
            }

            if (sectionControl != null && MyNoteblockInfo.DetailLevelBlocks.ContainsKey(ConvertContentControlIdToGuid(sectionControl.Tag).ToString()))
            {
                return new WordMarkupLink(sectionControl);
            }

            return null;
        }

        /// <summary>
        /// Tells whether a Briterel bookmark covers exactly the range.
        /// </summary>
        private bool IsRangeTagged(Range range)
        {
            return GetBriterelBookmarks(range.Bookmarks).Any(b => b.Range.CompareTo(range) == 0);
        }

        /// <summary>
        /// Tells whether the cursor stands right after the end of a markup.
        /// </summary>
        private bool IsCursorAtEndOfMarkup()
        {
            Selection selection = theDocument.Application.Selection;
            if (selection.Type != WdSelectionType.wdSelectionIP)
            {
                return false;
            }

            int position = selection.Range.Start;
            return GetBriterelBookmarks(theDocument.Bookmarks).Any(b => b.End == position && b.Start < b.End);
        }

        /// <summary>
        /// Gets the range of a block: a cell address of 0:0 gives its start, a cell address the
        /// cell of its table, and the table address (-1:-1) the whole block.
        /// </summary>
        /// <returns>The range, or <c>null</c> when the document has no markup for the block.</returns>
        private Range GetRegionRange(DetailBlockKey key)
        {
            if (key == null || !Guid.TryParse(key.DetailBlockId, out Guid blockId))
            {
                return null;
            }

            Range range;
            Bookmark bookmark = GetBookmark(ConvertGuidToBookmarkId(blockId));
            if (bookmark != null)
            {
                range = bookmark.Range;
            }
            else
            {
                ContentControl control = GetContentSectionControl(ConvertGuidToContentControlId(blockId));
                if (control == null)
                {
                    return null;
                }

                range = control.Range;
            }

            if (key.DetailCellAddress.IsEmpty)
            {
                range.Collapse(WdCollapseDirection.wdCollapseStart);
            }
            else if (IsCellAddress(key.DetailCellAddress) && range.Tables.Count > 0)
            {
                Table table = range.Tables[1];
                if (key.DetailCellAddress.Row <= table.Rows.Count)
                {
                    foreach (Cell cell in table.Rows[key.DetailCellAddress.Row].Cells)
                    {
                        if (cell.TaggingColumnIndex() == key.DetailCellAddress.Column)
                        {
                            return cell.Range;
                        }
                    }
                }
            }

            return range;
        }

        /// <summary>
        /// Removes the markup of the blocks in a content section.
        /// </summary>
        private void RemoveMarkupInSelectedSection(ContentControl control)
        {
            foreach (Bookmark bookmark in GetBriterelBookmarks(control.Range.Bookmarks))
            {
                if (bookmark.Range.InRange(control.Range))
                {
                    RemoveMarkup(new DetailBlockKey
                    {
                        NoteblockId = NoteblockInfo.Id,
                        DetailBlockId = ConvertBookmarkIdToGuid(bookmark.Name).ToString(),
                        SectionId = ConvertContentControlIdToGuid(control.Tag).ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Moves the ends of the bookmarks to the position.
        /// </summary>
        private void ResetEndpointsOfBookmarks(int end, List<string> bookmarkIds)
        {
            foreach (string bookmarkId in bookmarkIds)
            {
                Bookmark bookmark = GetBookmark(bookmarkId);
                if (bookmark != null)
                {
                    bookmark.End = end;
                }
            }
        }

        /// <summary>
        /// Tells whether the address names a cell of a table (rather than a whole block or its start).
        /// </summary>
        private static bool IsCellAddress(CellAddress address)
        {
            return address.Row > 0 && address.Column > 0;
        }

        #endregion

        #region Tables

        /// <summary>
        /// Tells whether the range lies in a table.
        /// </summary>
        private static bool IsRangeInTable(Range range)
        {
            return range != null && range.Tables != null && range.Tables.Count > 0;
        }

        /// <summary>
        /// Tells whether the range covers part of the text of one table cell (not nothing, and not all of it).
        /// </summary>
        private static bool IsRangePartialTableCell(Range range)
        {
            if (range.Start == range.End || !TryGetCell(range, out Cell cell, out _))
            {
                return false;
            }

            Range cellRange = cell.Range;
            return range.End <= cellRange.End && !range.Equals_LooseLogic(cellRange);
        }

        /// <summary>
        /// Gets the table that holds the range.
        /// </summary>
        private static Table GetParentTable(Range range)
        {
            return range.Tables[1];
        }

        /// <summary>
        /// Gets the range of the table that holds the range.
        /// </summary>
        private static Range GetParentTableRange(Range range)
        {
            return GetParentTable(range).Range;
        }

        /// <summary>
        /// Gets the markup whose bookmark covers exactly the table.
        /// </summary>
        private WordMarkupLink GetTableMarkupLink(Table table)
        {
            Range tableRange = table.Range;
            Bookmark bookmark = GetBriterelBookmarks(tableRange.Bookmarks).FirstOrDefault(b => b.Start == tableRange.Start && b.End == tableRange.End);
            return bookmark == null ? null : new WordMarkupLink(bookmark, GetParentSectionControl(tableRange));
        }

        /// <summary>
        /// Gets the address of the table cell at the start of the range, with the column counted as the tagging counts it.
        /// </summary>
        private static CellAddress GetRangeCellAddress(Range range)
        {
            if (TryGetCell(range, out Cell cell, out int rowIndex))
            {
                return new CellAddress(rowIndex, cell.TaggingColumnIndex());
            }

            return tableCellAddress;
        }

        /// <summary>
        /// Gets the table that holds the bookmark.
        /// </summary>
        /// <returns>The table, or <c>null</c> when there is no such bookmark or it is not in a table.</returns>
        private Table GetWordTableFromChild(string bookmarkId)
        {
            Bookmark bookmark = GetBookmark(bookmarkId);
            if (bookmark == null)
            {
                return null;
            }

            Range range = bookmark.Range;
            return IsRangeInTable(range) ? range.Tables[1] : null;
        }

        /// <summary>
        /// Finds the table cell that holds the start of the range.
        /// </summary>
        private static bool TryGetCell(Range range, out Cell cell, out int rowIndex)
        {
            cell = null;
            rowIndex = 0;
            if (!IsRangeInTable(range))
            {
                return false;
            }

            Table table = range.Tables[1];
            for (int row = 1; row <= table.Rows.Count; row++)
            {
                foreach (Cell candidate in table.Rows[row].Cells)
                {
                    Range cellRange = candidate.Range;
                    if (cellRange.Start <= range.Start && range.Start < cellRange.End)
                    {
                        cell = candidate;
                        rowIndex = row;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts the Word document converted from the linked Excel range at the selection, and
        /// keeps its table as the new table.
        /// </summary>
        private bool ApplyConvertedDocToCurrentDoc(ExcelLinkWordPublish excelLinkPublish)
        {
            try
            {
                Range insertAt = excelLinkPublish.Selection.Range;
                insertAt.Collapse(WdCollapseDirection.wdCollapseStart);
                int start = insertAt.Start;
                insertAt.InsertFile(excelLinkPublish.NewFileName);
                insertAt.Start = start;

                if (!IsRangeInTable(insertAt))
                {
                    excelLinkPublish.ErrorMessage = string.Format("The range {0} gave no table to insert.", excelLinkPublish.MyRangeName);
                    return false;
                }

                excelLinkPublish.NewTable = insertAt.Tables[1];
                return true;
            }
            catch (Exception ex)
            {
                ElvaVio.Common.Logger.LogException(ex);
                excelLinkPublish.ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Tags the new table as a detail table of the noteblock (on a hidden top row, as tagging a
        /// table does), with a nugget for each of its rows and columns that holds the id of the
        /// source's row or column; the refresh of the link reads them back.
        /// </summary>
        private bool ApplyRowColumnLevelBookmarks(ExcelLinkWordPublish excelLinkPublish)
        {
            try
            {
                DetailTableOperationResponse response = GetDetailTableFromRange(excelLinkPublish.NewTable.Range, true);
                DetailTable detailTable = response.DetailTable;
                detailTable.MyNuggetFolioCache = new DocumentNuggetFolioCache { Id = detailTable.Id, ExcelLinkId = excelLinkPublish.MyRangeName };
                foreach (KeyValuePair<int, string> rowId in excelLinkPublish.RowIds ?? new Dictionary<int, string>())
                {
                    detailTable.SetNuggetFolioCache(rowId.Key, 0, new DocumentNuggetFolioCache { RowIndex = rowId.Key, ExcelLinkId = rowId.Value });
                }

                foreach (KeyValuePair<int, string> colId in excelLinkPublish.ColIds ?? new Dictionary<int, string>())
                {
                    detailTable.SetNuggetFolioCache(0, colId.Key, new DocumentNuggetFolioCache { ColumnIndex = colId.Key, ExcelLinkId = colId.Value });
                }

                excelLinkPublish.NewTable = response.Table;
                excelLinkPublish.TableBlockId = detailTable.BlockId;
                return TryReapplyWordBookmarkToTable(detailTable, response.Table, false, out _);
            }
            catch (Exception ex)
            {
                ElvaVio.Common.Logger.LogException(ex);
                excelLinkPublish.ErrorMessage = ex.Message;
                return false;
            }
        }

        #endregion

        #region Content controls and protection

        /// <summary>
        /// Protects the document: only its editable ranges (the unlocked sections) can be changed.
        /// </summary>
        internal void Protect()
        {
            if (theDocument == null || IsProtected())
            {
                return;
            }

            bool saveState = theDocument.Saved;
            bool origIgnoreEvents = GetIgnoreEvents();
            try
            {
                if (!origIgnoreEvents)
                {
                    SetIgnoreEvents(true, out origIgnoreEvents);
                }

                object noReset = true;
                object missing = Missing.Value;
                theDocument.Protect(WdProtectionType.wdAllowOnlyReading, ref noReset, ref missing, ref missing, ref missing);
                theDocument.ActiveWindow.View.ShadeEditableRanges = 0;
                theDocument.UndoClear();
            }
            finally
            {
                if (!origIgnoreEvents)
                {
                    SetIgnoreEvents(false, out origIgnoreEvents);
                }

                if (saveState)
                {
                    theDocument.Saved = true;
                }
            }
        }

        /// <summary>
        /// Records the lock state of the control.
        /// </summary>
        /// <returns><c>true</c> when the state differs from the one recorded last for the control.</returns>
        private bool SetControlLockStatus(ContentControl control, bool isLocked)
        {
            string key = control.Tag ?? control.ID;
            bool changed = !controlLockStatuses.TryGetValue(key, out bool wasLocked) || wasLocked != isLocked;
            controlLockStatuses[key] = isLocked;
            return changed;
        }

        /// <summary>
        /// Gets the part of the range that lies in the section control.
        /// </summary>
        internal static Range ValidateSectionControlRange(Range range, ContentControl sectionControl)
        {
            Range validRange = range.Duplicate;
            Range controlRange = sectionControl.Range;
            if (validRange.Start < controlRange.Start)
            {
                validRange.Start = controlRange.Start;
            }

            if (validRange.End > controlRange.End)
            {
                validRange.End = controlRange.End;
            }

            return validRange;
        }

        /// <summary>
        /// Gets the innermost content section control that holds the range.
        /// </summary>
        /// <returns>The control, or <c>null</c> when the range is in no content section.</returns>
        private static ContentControl GetParentSectionControl(Range range)
        {
            ContentControl control = range?.ParentContentControl;
            while (control != null && (control.Tag == null || !control.Tag.StartsWith(CONTENT_SECTION_PREFIX, StringComparison.Ordinal)))
            {
                control = control.ParentContentControl;
            }

            return control;
        }

        /// <summary>
        /// Tells whether the range covers a whole content control (its marks at either end included or not).
        /// </summary>
        private bool IsRangeSpanningEntireContentControl(Range range)
        {
            foreach (ContentControl control in theDocument.ContentControls)
            {
                Range controlRange = control.Range;
                if (range.Start <= controlRange.Start && controlRange.End <= range.End
                    && controlRange.Start - range.Start <= 1 && range.End - controlRange.End <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes away the content control that holds the table (keeping its contents), and keeps
        /// what is needed to put it back: its tag, title, lock and a bookmark over its range.
        /// </summary>
        private void RemoveContentControl(ref bool wasProtected, ref string contentControlTag, ref string contentControlTitle, ref bool contentControlLockContents, ref Bookmark contentControlBookmark, ref Table myWordTable)
        {
            ContentControl control = myWordTable.Range.ParentContentControl;
            if (control == null)
            {
                return;
            }

            if (IsProtected())
            {
                Unprotect();
                wasProtected = true;
            }

            contentControlTag = control.Tag;
            contentControlTitle = control.Title;
            contentControlLockContents = control.LockContents;

            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                theDocument.Bookmarks.ShowHidden = true;
                contentControlBookmark = theDocument.Bookmarks.Add(ConvertGuidToBookmarkId(Guid.NewGuid()), control.Range);
            }
            finally
            {
                theDocument.Bookmarks.ShowHidden = showHidden;
            }

            control.LockContentControl = false;
            control.LockContents = false;
            control.Delete(false);
        }

        /// <summary>
        /// Puts back a content control that <see cref="RemoveContentControl"/> took away, over the range of its bookmark.
        /// </summary>
        private void ReApplyContentControl(Bookmark contentControlBookmark, string contentControlTag, string contentControlTitle, bool contentControlLockContents, bool wasProtected)
        {
            object range = contentControlBookmark.Range;
            ContentControl control;
            bool origIgnoreEvents;

            // The designer's own control must not be taken for one the user added (see VstoDocument_ContentControlAfterAdd).
            SetIgnoreEvents(true, out origIgnoreEvents);
            try
            {
                control = theDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref range);
            }
            finally
            {
                SetIgnoreEvents(origIgnoreEvents, out _);
            }

            control.Tag = contentControlTag;
            control.Title = contentControlTitle;
            control.LockContents = contentControlLockContents;
            contentControlBookmark.Delete();

            // Under protection an unlocked section is editable only through its editor.
            if (wasProtected && !contentControlLockContents)
            {
                CreateEditorForSection(control, null);
            }

            theDocument.UndoClear();
        }

        #endregion

        #region Custom XML

        /// <summary>
        /// Keeps the folio XML of the file in the document, in place of the one it held.
        /// </summary>
        private void SetCustomXML(string xmlFilePath)
        {
            foreach (CustomXMLPart part in GetFolioParts())
            {
                part.Delete();
            }

            CustomXMLPart folioPart = theDocument.CustomXMLParts.Add();
            folioPart.Load(xmlFilePath);
        }

        /// <summary>
        /// Gets the folio XML the document keeps.
        /// </summary>
        /// <returns>The XML, or <c>null</c> when the document keeps none.</returns>
        private string GetCustomXML()
        {
            return GetFolioParts().FirstOrDefault()?.XML;
        }

        private List<CustomXMLPart> GetFolioParts()
        {
            var folioParts = new List<CustomXMLPart>();
            foreach (CustomXMLPart part in theDocument.CustomXMLParts)
            {
                if (string.IsNullOrEmpty(part.XML))
                {
                    continue;
                }

                try
                {
                    if (XDocument.Parse(part.XML).Root?.Name.LocalName == FolioXmlRootElementName)
                    {
                        folioParts.Add(part);
                    }
                }
                catch (System.Xml.XmlException ex)
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.GetFolioParts: a custom XML part does not hold XML: " + ex.Message);
                }
            }

            return folioParts;
        }

        #endregion

        #region Document events

        private void WireupDocumentEvents()
        {
            vstoDocument.ContentControlAfterAdd += VstoDocument_ContentControlAfterAdd;
            vstoDocument.Shutdown += VstoDocument_Shutdown;
        }

        private void UnwireDocumentEvents()
        {
            vstoDocument.ContentControlAfterAdd -= VstoDocument_ContentControlAfterAdd;
            vstoDocument.Shutdown -= VstoDocument_Shutdown;
        }

        private void VstoDocument_Shutdown(object sender, EventArgs e)
        {
            DocumentCloseEvent();
        }

        #endregion
    }
}
