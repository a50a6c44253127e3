/*
 * Part of the Word design document that highlights linked blocks and later puts their old
 * highlight colours back, and rebuilds bookmarks over a Word table's rows, columns and cells from
 * a detail table. It also holds small helper types: a highlight snapshot, two range orderings, a
 * settings holder, a markup link wrapper and retrying delete helpers. ApplyHighlighting(true)
 * records each range's colours through GetRangeStyle in highlightInfo before painting it.
 * ApplyHighlighting(false) replays that cache through RestoreRangeStyle, so both calls must share
 * the same cache. TryReapplyWordBookmarkToTable can first call DeleteTableChildBookmarks, and both
 * change Word state only inside try/finally blocks that restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using Font = Microsoft.Office.Interop.Word.Font;
using Point = System.Drawing.Point;
using MessageBox = System.Windows.Forms.MessageBox;
using System.IO;
using ElvaVio.OfficeConnect.Common;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using Range = Microsoft.Office.Interop.Word.Range;
using Task = System.Threading.Tasks.Task;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordDesignDocument : Briterel.Crossfire.VSTOCommon.Interfaces.IDesignDocument,
        Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces.INoteTagger
    {
        private static readonly ElvaVio.OfficeConnect.Common.CellAddress tableCellAddress = new ElvaVio.OfficeConnect.Common.CellAddress(-1, -1);
        /// <summary>
        /// The colour ApplyHighlighting paints onto every linked range; RestoreRangeStyle later
        /// replaces it with the cached originals.
        /// </summary>
        static readonly WdColorIndex highlightOn = WdColorIndex.wdBrightGreen;

        #region highlighting

        protected static readonly string TABLE_STRIPE_COLOR_HEX_STRING = "CCEEFF";
       
        /// <summary>
        /// A live projection of the cache, read again on each enumeration, so ranges added during
        /// an ApplyHighlighting loop are seen by its duplicate check.
        /// </summary>
        public IEnumerable<Range> HighlightingCacheRanges { get { return highlightInfo.RangeStyleCacheOriginal.Select(s => s.AlternateRange); } }

        /// <summary>
        /// Highlights the results of the document that are linked to workbooks (a linked table as
        /// a whole), keeping the highlight colours they had; or takes the highlighting off again and
        /// gives them back their colours.
        /// </summary>
        private void ApplyHighlighting(bool highlight)
        {
            // Turning off walks every cached entry and restores its colours, then empties the
            // cache and resets the type flags, so a second call with false does nothing.
            if (!highlight)
            {
                foreach (HighlightingCacheInfo cached in highlightInfo.RangeStyleCacheOriginal)
                {
                    RestoreRangeStyle(cached.AlternateRange, cached.RangeStyle);
                }

                highlightInfo.RangeStyleCacheOriginal.Clear();
                highlightInfo.CurrentHighlightTypes = Jalvono.MAX.Crossfire.Data.Document.HighlightTypes.None;
                return;
            }

            var folioProperties = Jalvono.MAX.Crossfire.Managers.DocumentDataManager.TheMgr.GetFolioProperties(GetDocumentContainerIdentity());
            // A null folio yields an empty sequence instead of throwing, and the loop below then
            // highlights nothing.
            var blockIds = folioProperties?.MyLinks.MyLinks.SelectMany(l => l.DestinationLinks).OfType<Jalvono.MAX.Common.Data.Linking.DestinationWordLinkDetail>().Select(d => d.MyBlockId) ?? Enumerable.Empty<string>();
            // Distinct stops a block that is the target of several links from being handled more
            // than once in this pass.
            foreach (string blockId in blockIds.Distinct())
            {
                string bookmarkId = ConvertGuidStringToBookmarkId(blockId);
                // A block counts as a table only when the detail-level lookup finds it and it is a
                // DetailTable; a missing id falls back to the bookmark path.
                bool isTable = MyNoteblockInfo.DetailLevelBlocks.TryGetValue(blockId, out Jalvono.MAX.Common.Data.DetailBlock block) && block is Jalvono.MAX.Common.Data.DetailTable;
                // A table block is highlighted through the whole Word table found from its child
                // bookmark, and any other block through its own bookmark range.
                Range range = isTable ? GetWordTableFromChild(bookmarkId)?.Range : GetBookmark(bookmarkId)?.Range;
                // Blocks whose range cannot be found are skipped, as are ranges already cached
                // with the same start and end, so calling with true twice neither repaints nor
                // stores a second snapshot.
                if (range == null || HighlightingCacheRanges.Any(r => r.Start == range.Start && r.End == range.End))
                {
                    continue;
                }

                // The snapshot must be taken before the next line paints the range, or the
                // original colours would be lost and restoring would give back the highlight
                // colour.
                highlightInfo.RangeStyleCacheOriginal.Add(new HighlightingCacheInfo { DetailBlockKey = new Jalvono.MAX.Common.Data.DetailBlockKey { DetailBlockId = blockId }, RangeStyle = GetRangeStyle(range), AlternateRange = range });
                range.HighlightColorIndex = highlightOn;
                // Flags accumulate with OR, so a pass that meets both kinds of block ends with
                // both Table and Paragraph set.
                highlightInfo.CurrentHighlightTypes |= isTable ? Jalvono.MAX.Crossfire.Data.Document.HighlightTypes.Table : Jalvono.MAX.Crossfire.Data.Document.HighlightTypes.Paragraph;
            }
        }

        /// <summary>
        /// Gets the highlight colour of the range; when it has more than one, the colour of each
        /// character.
        /// </summary>
        private static RangeStyle GetRangeStyle(Range range)
        {
            WdColorIndex color = range.HighlightColorIndex;
            // Only when the enum's name equals MULTI_COLOR_HIGHLIGHT_COLOR_INDEX does it sample
            // each character; otherwise the single colour covers the whole range.
            if (color.ToString() != MULTI_COLOR_HIGHLIGHT_COLOR_INDEX)
            {
                return new RangeStyle(color);
            }

            var rangeStyle = new RangeStyle();
            // A duplicate is moved so the cached range keeps its own bounds; for a range from 10
            // to 13 it covers 10–11, 11–12 and 12–13, storing three colours in order.
            Range character = range.Duplicate;
            for (int position = range.Start; position < range.End; position++)
            {
                character.Start = position;
                character.End = position + 1;
                rangeStyle.DynamicHighlightOrigColors.Add(character.HighlightColorIndex);
            }

            return rangeStyle;
        }

        private static void RestoreRangeStyle(Range range, RangeStyle rangeStyle)
        {
            // A one-entry list came from a uniform range, so that colour is set on the whole
            // current range whatever its length now is.
            if (rangeStyle.DynamicHighlightOrigColors.Count == 1)
            {
                range.HighlightColorIndex = rangeStyle.DynamicHighlightOrigColors[0];
                return;
            }

            Range character = range.Duplicate;
            int start = range.Start;
            // Both bounds are checked because the range may have changed since the snapshot: a
            // snapshot of 3 colours on a range now 5 characters long restores only the first 3,
            // and on a range now 2 long uses only the first 2.
            for (int i = 0; i < rangeStyle.DynamicHighlightOrigColors.Count && start + i < range.End; i++)
            {
                character.Start = start + i;
                character.End = start + i + 1;
                character.HighlightColorIndex = rangeStyle.DynamicHighlightOrigColors[i];
            }
        }

        public bool TryReapplyWordBookmarkToTable(Jalvono.MAX.Common.Data.DetailTable detailTable,
            Word.Table table, bool deleteOrig, out string errorMessage)
        {
            errorMessage = null;
            // Hidden bookmarks are made visible for the whole method so that IsRangeTagged and the
            // Bookmarks collection take them into account; the finally block puts the old setting
            // back.
            var oldShowHidden = theDocument.Bookmarks.ShowHidden;

            try
            {
                if (!oldShowHidden)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }

                // The table-level bookmark is added only when the table range is not already
                // tagged, so an existing tag survives.
                if (!IsRangeTagged(table.Range))
                {
                    string tableBookmarkId = ConvertGuidToBookmarkId(detailTable.MyNuggetFolioCache.Id);
                    theDocument.Bookmarks.Add(tableBookmarkId, table.Range);
                }

                // When deleteOrig is set, old row, column and cell bookmarks inside the table are
                // cleared before new ones with the same ids are added.
                if (deleteOrig)
                {
                    DeleteTableChildBookmarks(detailTable, table);
                }

                var docNuggetFolioCacheList = detailTable.GetRows();
                foreach (var docFolio in docNuggetFolioCacheList)
                {
                    // Row folios whose row number is past the table's current row count are
                    // skipped without error.
                    if (docFolio.Row <= table.Rows.Count)
                    {
                        Row targetRow = table.Rows[docFolio.Row];
                        if (targetRow != null)
                        {
                            string rowBookmarkId = ConvertGuidToBookmarkId(docFolio.Id);
                            theDocument.Bookmarks.Add(rowBookmarkId, targetRow.Range);
                        }
                    }
                }

                docNuggetFolioCacheList = detailTable.GetColumns();
                foreach (var docFolio in docNuggetFolioCacheList)
                {
                    string colBookmarkId = ConvertGuidToBookmarkId(docFolio.Id);

                    // Column bookmarks sit on the cell of the first row at that column index; a
                    // column past the first row's cell count stops the whole method with an
                    // exception, after the finally block has run.
                    if (docFolio.Column <= table.Rows[1].Cells.Count)
                    {
                        theDocument.Bookmarks.Add(colBookmarkId, table.Rows[1].Cells[docFolio.Column].Range);
                    }
                    else
                    {
                        throw new ApplicationException("Rows/columns were added/deleted in the source file that may cause table corruption. Please change to 'source' formatting and update again.");
                    }
                }

                // Maps each tagged cell address to the address of the Word cell that is really
                // there, because a row with merged cells has fewer Cell objects than the table has
                // columns.
                Dictionary<ElvaVio.OfficeConnect.Common.CellAddress, ElvaVio.OfficeConnect.Common.CellAddress> visibleMap =
                    new Dictionary<ElvaVio.OfficeConnect.Common.CellAddress, ElvaVio.OfficeConnect.Common.CellAddress>();
                List<int> isDoneRowList = new List<int>();
                docNuggetFolioCacheList = detailTable.GetCells();
                foreach (var docFolio in docNuggetFolioCacheList)
                {
                    ElvaVio.OfficeConnect.Common.CellAddress dataCellAddr = new ElvaVio.OfficeConnect.Common.CellAddress(docFolio.Row, docFolio.Column);
                    if (!visibleMap.ContainsKey(dataCellAddr))
                    {
                        if (isDoneRowList.Contains(docFolio.Row))
                        {
                            visibleMap[dataCellAddr] = dataCellAddr;
                        }

                        // A row whose cell count equals the table's column count has no merges, so
                        // its tagged address maps to itself and the cell loop is skipped.
                        if (table.Rows[docFolio.Row].Cells.Count == table.Columns.Count)
                        {
                            isDoneRowList.Add(docFolio.Row);
                            visibleMap[dataCellAddr] = dataCellAddr;
                            continue;
                        }

                        // For a row with merges, every visible cell is keyed by its tagging column
                        // index and points at its real ColumnIndex, so data cells with no matching
                        // key get no bookmark.
                        foreach (Cell visibleCell in table.Rows[docFolio.Row].Cells)
                        {
                            int tagColIndex = visibleCell.TaggingColumnIndex();
                            visibleMap[new ElvaVio.OfficeConnect.Common.CellAddress(docFolio.Row, tagColIndex)] =
                                new ElvaVio.OfficeConnect.Common.CellAddress(docFolio.Row, visibleCell.ColumnIndex);
                        }
                    }
                }

                // For covering the case where table is one sided i.e. either only rows are tagged or only columns are tagged i.e. one-dimensional 
                // we will cover this end to end i.e. from visible map to hidden table cells and bookmark them
                // in a two-dimensional table it will be trivial comparison because the table will always be full
                // and only bookmarks that exist will be applied other bookmarks will be null (skipped in nested if below).
                docNuggetFolioCacheList = detailTable.GetCells();
                foreach (var docFolio in docNuggetFolioCacheList)
                {
                    ElvaVio.OfficeConnect.Common.CellAddress dataCellAddr = new ElvaVio.OfficeConnect.Common.CellAddress(docFolio.Row, docFolio.Column);
                    ElvaVio.OfficeConnect.Common.CellAddress visibleCellAddr;
                    // Only addresses found in the map are bookmarked, at the mapped visible cell
                    // rather than at the raw data column.
                    if (visibleMap.TryGetValue(dataCellAddr, out visibleCellAddr))
                    {
                        string cellBookmarkId = ConvertGuidToBookmarkId(docFolio.Id);
                        theDocument.Bookmarks.Add(cellBookmarkId, table.Rows[visibleCellAddr.Row].Cells[visibleCellAddr.Column].Range);
                    }
                }


                if (errorMessage == null)
                {
                    return true; // wee did it
                }
            }
            finally
            {
                // ShowHidden is written back only if this method turned it on.
                if (!oldShowHidden)
                {
                    theDocument.Bookmarks.ShowHidden = oldShowHidden;
                }
                // Clearing the undo list keeps the user from undoing back through the bookmark
                // additions one by one.
                theDocument.UndoClear();
            }
            return false; // nope
        }

        public void DeleteTableChildBookmarks(Jalvono.MAX.Common.Data.DetailTable detailTable, Word.Table table)
        {
            // ShowHidden, screen updating and event ignoring are all saved here and restored in
            // the finally block, even when deletion throws.
            var oldShowHidden = theDocument.Bookmarks.ShowHidden;
            var oldScreenUpdating = ScreenUpdating;
            var oldIgnoreEvents = false;

            try
            {
                if (!oldShowHidden)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }
                ScreenUpdating = false;
                // The out parameter receives the previous ignore-events value, which the finally
                // block passes back to restore it.
                this.SetIgnoreEvents(true, out oldIgnoreEvents);

                Bookmark tableBookmark = GetBookmark(ConvertGuidToBookmarkId(detailTable.Id));
                if (tableBookmark != null)
                {
                    List<string> bkToDelete = new List<string>();
                    // Names are gathered first and deleted in a second loop, so the Bookmarks
                    // collection is not changed while it is being enumerated.
                    foreach (Bookmark bk in tableBookmark.Range.Bookmarks)
                    {
                        // The table's own bookmark is kept; only bookmarks whose range lies inside
                        // it are removed.
                        if (!bk.Name.Equals(tableBookmark.Name) && bk.Range.InRange(tableBookmark.Range))
                        {
                            bkToDelete.Add(bk.Name);
                        }
                    }

                    foreach (string name in bkToDelete)
                    {
                        // Each name is looked up again before deleting, so a name that no longer
                        // resolves is skipped.
                        Bookmark thisBK = GetBookmark(name);
                        if (thisBK != null)
                        {
                            thisBK.Delete();
                        }
                    }
                }
            }
            finally
            {
                theDocument.UndoClear();
                if (!oldShowHidden)
                {
                    theDocument.Bookmarks.ShowHidden = oldShowHidden;
                }
                ScreenUpdating = oldScreenUpdating;
                this.SetIgnoreEvents(oldIgnoreEvents, out oldIgnoreEvents);
            }
        }
        #endregion

        internal bool IsCursorAtOneCharacterBeforeEndMarkup(Range current)
        {
            bool cursorIsAtOneCharacterBeforeEndMarkup;

            // Make sure that the WORD user selection type is an insertion point
            // I don't know exactly what will happen if it is a block selection
            if (theDocument.Application.Selection.Type != WdSelectionType.wdSelectionIP)
                return false;

            // check if we are at the only remaining character in the bookmark i.e. the carriage control code \r
            var checkForMarkupLink = current.Duplicate;
            // Looking one character back detects the end-of-cell mark; when the text there is
            // "\r\a" the method answers false.
            checkForMarkupLink.MoveStart(WdUnits.wdCharacter, -1);
            if (!string.IsNullOrEmpty(checkForMarkupLink.Text) && checkForMarkupLink.Text.Equals("\r\a"))
            {
                return false;
            }

            // Now get the bookmark the user is editing
            var markUpRange = current.Duplicate;
            // The range is widened one character forward so that GetParentMarkupLink can find the
            // tagged link that surrounds the insertion point.
            markUpRange.MoveEnd(WdUnits.wdCharacter, 1);
            WordMarkupLink markupLink = this.GetParentMarkupLink(markUpRange);

            // If the user isn't editing a bookmark that corresponds to a tagged section 
            // of the document then we don't have to compensate
            if (markupLink == null)
            {
                return false;
            }

            // User is editing inside a tagged section
            // The user is at the end of the bookmark if we can't decrement the range
            cursorIsAtOneCharacterBeforeEndMarkup = (markupLink.End - markupLink.Start) == 1;

            return cursorIsAtOneCharacterBeforeEndMarkup;
        }

        internal void CheckIfUserOverwritingBookmark(KeyEventArgs arg)
        {
        }

        public static bool IsBriterelBookmark(Bookmark bookmark)
        {
            // Only bookmarks whose names convert to a non-empty Guid count as Briterel bookmarks.
            return ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty;
        }


        /// <summary>
        /// Plain value holder for a bookmarked section: its ids and name, the bookmark guid and
        /// where the bookmark starts.
        /// </summary>
        protected struct BookMarkSectionInformation
        {
            public string SectionId;
            public string SectionName;
            public string BookmarkGuid;
            public int BookMarkStartPos;
        }

        protected struct MarkupInfo : IComparable<MarkupInfo>
        {
            public string MarkupId { get; set; }

            public int MarkupStart { get; set; }

            public int MarkupEnd { get; set; }

            /// <summary>
            /// Sorts by start ascending, then by end descending, so an enclosing markup comes
            /// before the ones it contains: (5,20) sorts before (5,10). This is the reverse of
            /// RangeComparer's tie-break.
            /// </summary>
            public int CompareTo(MarkupInfo other)
            {
                int cmp = MarkupStart.CompareTo(other.MarkupStart);

                if (cmp != 0)
                {
                    return cmp;
                }
                
                if (MarkupEnd > other.MarkupEnd)
                {
                    return -1;
                }
                else if (MarkupEnd < other.MarkupEnd)
                {
                    return 1;
                }

                return 0;
            }
        }

        private struct MSG
        {
            public int hwmd;
            public int message;
            public int wParam;
            public int lParam;
            public int time;
            public int pt;
        }
       
        /// <summary>
        /// Static, so every WordDesignDocument instance shares one stack; the lock object next to
        /// it is the one to hold while using it.
        /// </summary>
        private static readonly Stack<OptimizeAutomationInfo> optimizeAutomationInfoStack = new Stack<OptimizeAutomationInfo>();
        private static readonly object optimizeAutomationInfoSyncLock = new object();

        private bool TaskPinPatch(Microsoft.Office.Tools.CustomTaskPane x)
        {
            // Matches the task pane on TopWindow whose control is named ParagraphPaneName; a pane
            // with no control gives false through the null-conditional.
            return x.Window == TopWindow && x.Control?.Name == ParagraphPaneName;
        }
    }

    internal class RangeStyle
    {
        #region Dynamic Highlighting

        /// <summary>
        /// Holds either one colour for a uniform range or one colour per character, in document
        /// order, for a mixed range; RestoreRangeStyle tells the two apart by the count.
        /// </summary>
        public List<WdColorIndex> DynamicHighlightOrigColors { get; set; }

        #endregion // Dynamic Highlighting

        /// <summary>
        /// Every instance starts with an empty list, so callers can add to it without a null check.
        /// </summary>
        public RangeStyle()
        {
            if (DynamicHighlightOrigColors == null)
            {
                DynamicHighlightOrigColors = new List<WdColorIndex>();
            }
        }

        /// <summary>
        /// Leaves exactly one entry, which RestoreRangeStyle applies to the whole range.
        /// </summary>
        public RangeStyle(WdColorIndex color)
            : this()
        {
            DynamicHighlightOrigColors.Add(color);
        }
    }

    internal class RangeComparer : IComparer<Range>
    {
        /// <summary> Basic comparison algorithm: 
        /// Rules in plain words: if x.start == y.start, whichever ends earlier sorts first.
        /// </summary>
        public int Compare(Range x, Range y)
        {
            // A null y makes x sort after it; x itself is read without a null check.
            if (y == null)
            {
                return 1;
            }
            int xStart = x.Start;
            int xEnd = x.End;
            int yStart = y.Start;
            int yEnd = y.End;

            // Worked cases: (3,8) against (3,12) gives -1, (4,9) against (2,20) gives 1, and (3,8)
            // against (3,8) gives 0.
            if (xStart == yStart && xEnd == yEnd)
            {
                return 0;
            }
            else if (xStart < yStart)
            {
                return -1; // x before y from the start
            }
            else if (xStart > yStart)
            {
                return 1; // y before x 
            }
            else if (xEnd > yEnd)
            {
                return 1; // x ends later than y
            }

            return -1; // xEnd < yEnd 
        }
    }

    /// <summary>
    /// Carries the inputs and results of one table publish: the selection, row and column id maps,
    /// range name and file name go in, while NewTable, TableBlockId and ErrorMessage are filled in
    /// later.
    /// </summary>
    class ExcelLinkWordPublish
    {
        public ExcelLinkWordPublish(Selection selection, Dictionary<int,string> rowIds, Dictionary<int,string> colIds, string myRangeName, string newFileName)
        {
            Selection = selection;
            // TableBlockId and ErrorMessage start empty rather than null, so callers can test
            // their length directly.
            TableBlockId = string.Empty;
            ErrorMessage = string.Empty;
            MyRangeName = myRangeName;
            RowIds = rowIds;
            ColIds = colIds;
            NewFileName = newFileName;
        }

        public Microsoft.Office.Interop.Word.Table NewTable { get; set; } 
        public string MyRangeName { get; set; }
        public Dictionary<int, string> RowIds { get; set; }
        public Dictionary<int, string> ColIds { get; set; }
        public Microsoft.Office.Interop.Word.Selection Selection { get; set; }
        public string ErrorMessage { get; set; }
        public string TableBlockId { get; set; }
        public string NewFileName { get; set; }
    }

    class FontInfo
    {
        public int Superscript { get; set; }
    }


    /// <summary>
    /// Snapshot of Word settings that can be saved and later restored around automation work; the
    /// bool properties start false.
    /// </summary>
    class OptimizeAutomationInfo
    {
        public OptimizeAutomationInfo()
        {
            // Revision display defaults to the final view with inline revisions until a snapshot
            // sets other values.
            this.RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
            this.RevisionsMode = WdRevisionsMode.wdInLineRevisions;
        }

        public bool ScreenUpdating { get; set; }

        public bool CheckLanguage { get; set; }

        public bool AutoCorrectCapsLock { get; set; }

        public bool AutoCorrectDays { get; set; }

        public bool AutoCorrectHangul { get; set; }

        public bool AutoCorrectInitialCaps { get; set; }

        public bool AutoCorrectKeyboard { get; set; }

        public bool AutoCorrectSentanceCaps { get; set; }

        public bool AutoCorrectTableCells { get; set; }

        public bool TrackRevisions { get; set; }

        public WdRevisionsView RevisionsView { get; set; }

        public WdRevisionsMode RevisionsMode { get; set; }

        public bool ShowRevisionsAndComments { get; set; }

        public bool BookmarksShowHidden { get; set; }

        public bool ApplicationVisible { get; set; }

        public bool CheckSpellingAsYouType { get; set; }

        public bool CheckGrammarAsYouType { get; set; }

        public bool GeneralPurposeOptimizationsActivated { get; set; }

        public bool TurnOffTrackChangesActivated { get; set; }

        public bool Pagination { get; set; }
    }

    /// <summary>
    /// Class to contain the markup link information.
    /// </summary>
    public class WordMarkupLink
    {
        /// <summary>
        /// The Word document bookmark corresponding to the tagged 'section'.
        /// </summary>
        public Bookmark Bookmark { get; private set; }

        public bool IsBookmarkLink
        {
            get { return Bookmark != null;  }
        }

        /// <summary>
        /// The Word document content control corresponding to the tagged 'section'.
        /// </summary>
        public ContentControl SectionControl { get; private set; }

        public bool IsContentControlLink
        {
            // A link that has both a bookmark and a content control counts as a bookmark link
            // only, so Range below prefers the bookmark.
            get { return SectionControl != null && Bookmark == null; }
        }

        /// <summary>
        /// The ID of the bookmark or markupcontentcontrol.
        /// </summary>
        public string MarkupId { get; private set; }

        /// <summary>
        /// This is the bookmarked range.
        /// </summary>
        public Range Range
        {
            get
            {
                if (IsBookmarkLink)
                {
                    return Bookmark.Range;
                }
                else if (IsContentControlLink)
                {
                    return SectionControl.Range;
                }

                return null;
            }
        }

        public int Start
        {
            get
            {
                // With no range, Start and End report Int32.MinValue and Int32.MaxValue, so such a
                // link acts as covering every position.
                if (Range == null) { return Int32.MinValue; }

                return Range.Start;
            }
        }

        public int End
        {
            get
            {
                if (Range == null) { return Int32.MaxValue; }
                
                return Range.End;
            }
        }
        
        public WordMarkupLink(Bookmark bookmark, ContentControl sectionControl)
        {
            this.Bookmark = bookmark;
            this.SectionControl = sectionControl;

            // MarkupId comes from the bookmark's name, so this constructor needs a non-null
            // bookmark even when a content control is also given.
            this.MarkupId = WordDesignDocument.ConvertBookmarkIdToGuid(Bookmark.Name).ToString();
        }

        public WordMarkupLink(ContentControl sectionControl)
        {
            this.SectionControl = sectionControl;
            // MarkupId comes from the content control's tag; Bookmark stays null, so
            // IsContentControlLink is true.
            this.MarkupId = WordDesignDocument.ConvertContentControlIdToGuid(SectionControl.Tag).ToString();
        }

        /// <summary>
        /// Determines if the bookmark represents the range at the L1 level.
        /// 
        /// </summary>
        /// <returns>True if the bookmark represents the range of the tagged section.
        /// False if the bookmark represents some smaller range than the tagged section.</returns>
        public bool BookmarkRepresentsL1Tag()
        {
            // Needs both a bookmark and a content control; with either one missing the answer is
            // false.
            if (Bookmark == null || SectionControl == null)
                return false;

            // Get the bookmark range
            // Get the tagging markup range (region markup)
            // If those are the same return out
            var markupRange = SectionControl.Range;

            var validBookmarkRange = WordDesignDocument.ValidateSectionControlRange(Bookmark.Range, SectionControl);

            // && binds tighter than ||: true when the markup range compares equal to the bookmark
            // range, or when the validated range differs from the bookmark yet compares equal to
            // the markup range.
            if ( validBookmarkRange.CompareTo(Bookmark.Range) != 0 &&
                 validBookmarkRange.CompareTo(markupRange) == 0 ||
                 markupRange.CompareTo(Bookmark.Range) == 0)
            {
                return true;
            }

            return false;
        }
    }

    public class FileFolderHelper
    {
        public static void DeleteDirectory(string path)
        {
            // Up to five tries; after each failure it sleeps one second, including the last one,
            // so the worst case takes about five seconds. It returns without reporting anything if
            // every try fails.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                // The break runs only after a delete that did not throw, which ends the retries.
                break;
            }
        }

        public static void DeleteFile(string path)
        {
            // Same retry pattern as DeleteDirectory: five tries, one second apart, with every
            // exception swallowed.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }
    }

    public class ClientParagraphNumbersBase
    {
        protected List<Jalvono.MAX.Client.DocumentInterface.Data.ParagraphNumberItemBase> listNumericItems = new List<Jalvono.MAX.Client.DocumentInterface.Data.ParagraphNumberItemBase>();

        public List<Jalvono.MAX.Client.DocumentInterface.Data.ParagraphNumberItemBase> ListNumericItems
        {
            get
            {
                // Returns the list instance itself, so changes made by callers are seen by this
                // object and its subclasses.
                return this.listNumericItems;
            }
        }
    }
}
