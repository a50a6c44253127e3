using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.Common.Office.Word;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Crossfire.Managers;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.Presenters;
using Briterel.Crossfire.Presenters.Events;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Briterel.Crossfire.WordDesigner.Extensions;
using TraceUtility = Jalvono.MAX.Common.Utilities.TraceUtility;
using MessageBox = System.Windows.Forms.MessageBox;
using WordDocument = Microsoft.Office.Tools.Word.Document;
using Debug = System.Diagnostics.Debug;
using CellAddress = ElvaVio.OfficeConnect.Common.CellAddress;

namespace Briterel.Crossfire.WordDesigner
{
    [Obfuscation(Exclude = true)]
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        private const string CONTENT_SECTION_PREFIX = "_contentSection";
        private const int BUFFER_LENGTH = 300;
        private int currentRangeStart;
        private int currentRangeEnd;
        private const string MULTI_COLOR_HIGHLIGHT_COLOR_INDEX = "9999999";
        private const string ParagraphPaneName = "ParagraphLinksPane";
        private bool vstoDocumentClosed;
        private readonly DocumentHighlightInfo highlightInfo;
        private readonly IApplicationSettings applicationSettingsClient;


        public string FullName
        {
            get { return theDocument.FullName; }
        }

        public bool Saved
        {
            get
            {
                return theDocument.Saved;
            }
            set
            {
                theDocument.Saved = value;
            }
        }

        public void SetIgnoreEvents(bool flag, out bool origFlag)
        {
            origFlag = false;
            if (DocumentData.MyDesignTemplate != null)
            {
                DocumentData.MyDesignTemplate.SetIgnoreEvents(flag, out origFlag);
            }
        }

        public bool GetIgnoreEvents()
        {
            bool ignoreEvents = false;
            if (DocumentData.MyDesignTemplate != null)
            {
                ignoreEvents = DocumentData.MyDesignTemplate.GetIgnoreEvents();
            }
            return ignoreEvents;
        }

        public IWin32Window ApplicationWindow
        {
            get
            {
                return theDocument.Application.GetWindow();
            }
        }

        public IWin32Window DocumentWindow
        {
            get
            {
                return theDocument.GetWindow();
            }
        }

        public IWin32Window DocumentUpperWindow
        {
            get
            {
                return theDocument.GetUpperWindow();
            }
        }
        public HighlightTypes CurrentHighlightTypes 
        { 
            get
            {
                return highlightInfo.CurrentHighlightTypes;
            }
            set
            {
                highlightInfo.CurrentHighlightTypes = value;
            }
        }

        public bool IsHighlightingEnabled 
        {
            get
            {
                return highlightInfo.IsHighlightingEnabled;
            }
            set
            {
                highlightInfo.IsHighlightingEnabled = value;
                ApplyHighlighting(value);
            }
        }

        public DocumentContainerIdentity GetDocumentContainerIdentity()
        {
            return theDocument.GetDocumentContainerIdentity();
        }

        private static ITaggingParagraphManager GetTaggingParagraphManager()
        {
            return new TaggingParagraphInteractionManager(ControlsInteractionManager<WordControlsInteractionManager, TabbedPaneHostControl>.TheMgr);
        }

        private DialogsClient GetCurrentDialogsClient()
        {
            return dialogsClientProvider.GetDialogsClient(GetDocumentContainerIdentity());
        }

        public bool IsShowingDetailTaggingParagraph
        {
            get
            {
                return GetCurrentDialogsClient().IsShowingTaggingParagraph;
            }
        }

        public bool IsShowingLinkManager
        {
            get
            {
                return GetCurrentDialogsClient().IsShowingLinkManager;
            }
        }

        private readonly DialogsClientProvider dialogsClientProvider;
        private Microsoft.Office.Tools.CustomTaskPane paragraphPane;
        private DialogsClient paragraphDialogClient;

        public void ApplyCrossfireLinkTreeItem(object item)
        {
             GetCurrentDialogsClient().TaggingParagraph?.ApplyLinkTreeItem(item as CrossfireLinkTreeItem);
        }

        NoteblockInfo noteblockInfo;
        public NoteblockInfo MyNoteblockInfo
        {
            get
            {
                if (noteblockInfo == null)
                {
                    noteblockInfo = DocumentDataManager.TheMgr.GetWordDocumentData(GetDocumentContainerIdentity())?.GetDocumentNoteblockInfo();
                }
                return noteblockInfo;
            }
    }

        public bool IsFolioInMultiUserMode { get; set; }
        private WdRevisionsView DocumentRevisionsView
        {
            get
            {

                if (theDocument.Application.Documents.Count > 0)
                {
                    return theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsView;
                }
                return WdRevisionsView.wdRevisionsViewFinal;
            }
            set
            {
                if (theDocument.Application.Documents.Count > 0)
                {
                    // Word refuses view and revision changes on a protected document, so
                    // protection is lifted for the change and restored in finally even if the
                    // assignment throws.
                    bool wasProtected = IsProtected();
                    try
                    {
                        if (wasProtected)
                        {
                            Unprotect();
                        }
                        theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsView = value;
                    }
                    finally
                    {
                        if (wasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }

        private WdRevisionsMode DocumentRevisionsMode
        {
            get
            {
                if (theDocument.Application.Documents.Count > 0)
                {
                    return theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsMode;
                }
                return WdRevisionsMode.wdInLineRevisions;
            }
            set
            {
                if (theDocument.Application.Documents.Count > 0)
                {
                    // Protection is lifted and restored around the change for the same reason as
                    // the revisions view setter.
                    bool wasProtected = IsProtected();
                    try
                    {
                        if (wasProtected)
                        {
                            Unprotect();
                        }
                        theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsMode = value;
                    }
                    finally
                    {
                        if (wasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cached track-changes state. Null means it has not been read from Word yet; once set, it
        /// is the value the document is held to.
        /// </summary>
        internal bool? _trackRevisions;

        private bool DocumentShowRevisionsAndComments
        {
            get
            {
                return theDocument.ActiveWindow.View.ShowRevisionsAndComments;
            }
            set
            {
                theDocument.ActiveWindow.View.ShowRevisionsAndComments = value;
            }
        }

        public bool AutomationPerformanceOptimizationEnabled
        {
            get
            {
                return optimizeAutomationInfoStack.Count > 0;
            }
        }

        public bool DocumentTrackChanges
        {
            get
            {
                if (theDocument != null)
                {
                    // The first read captures Word's current setting. Later reads put the cached
                    // value back onto the document if Word's setting has drifted.
                    if (!_trackRevisions.HasValue)
                    {
                        _trackRevisions = theDocument.TrackRevisions;
                    }
                    else if (theDocument.TrackRevisions != _trackRevisions)
                    {
                        // TrackRevisions cannot be written while the document is protected, so the
                        // cached value is reapplied between Unprotect and Protect.
                        bool wasProtected = IsProtected();
                        try
                        {
                            if (wasProtected)
                            {
                                Unprotect();
                            }
                            theDocument.TrackRevisions = _trackRevisions.Value;
                        }
                        finally
                        {
                            if (wasProtected)
                            {
                                Protect();
                            }
                        }
                    }
                    return _trackRevisions.Value;
                }
                // With no document, track changes is reported as off and the setter does nothing.
                return false;
            }
            set
            {
                if (theDocument != null)
                {
                    bool wasProtected = IsProtected();
                    try
                    {
                        if (wasProtected)
                        {
                            Unprotect();
                        }
                        // The cache is updated only after Word accepts the value, so a failed
                        // write leaves the cached state unchanged.
                        theDocument.TrackRevisions = value;
                        _trackRevisions = value;
                    }
                    finally
                    {
                        if (wasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }

        public bool ScreenUpdating
        {
            get
            {
                // With no document, screen updating is reported as on, so callers that save and
                // restore it never turn it off.
                return theDocument == null || theDocument.Application.ScreenUpdating;
            }
            set
            {
                if (theDocument != null)
                {
                    theDocument.Application.ScreenUpdating = value;
                }
            }
        }

        private readonly IDictionary<string, bool> controlLockStatuses = new Dictionary<string, bool>();

        private List<String> unLockedControls;

        private bool origDocumentLocked;

        internal long currentgoodTypingPos;

        internal WordDesignDocument(_Document document, DialogsClientProvider dialogsClientProvider, DocumentHighlightInfo highlightInfo, IApplicationSettings applicationSettingsClient)
        {
            SetTheDocument(document);
            // Events are wired only when a VSTO document wrapper exists.
            if (vstoDocument != null)
            {
                WireupDocumentEvents();
            }
            // The dependencies are checked after SetTheDocument and event wiring, so a null
            // argument throws after those steps have already run.
            this.dialogsClientProvider = dialogsClientProvider ?? throw new ArgumentNullException(nameof(dialogsClientProvider));
            this.highlightInfo = highlightInfo ?? throw new ArgumentNullException(nameof(highlightInfo));
            this.applicationSettingsClient = applicationSettingsClient ?? throw new ArgumentNullException(nameof(applicationSettingsClient));
        }

        public event MetaDataChangedHandler MetaDataChanged;

        private void DocumentCloseEvent()
        {
            ExecuteAction(() => {

                // The flag is set before unwiring so a later event can see that the VSTO document
                // has closed.
                vstoDocumentClosed = true;

                UnwireDocumentEvents();

            });
        }

        protected _Document theDocument;
        private WordDocument vstoDocument;

        private void OnMarkupChanged(DetailBlockKey detailBlockKey)
        {
            bool ignoreEvents;
            // Events are turned back on for the duration of the notification, and the previous
            // ignore state is restored in finally.
            DocumentData.MyDesignTemplate.SetIgnoreEvents(false, out ignoreEvents);
            try
            {

                if (MetaDataChanged != null)
                {
                    var selInfo = new SelectionInfo(detailBlockKey);
                    var templateRegion = new TemplateRegion("Document", selInfo);
                    MetaDataChanged(this, new MetaDataChangedArgs(templateRegion));
                }
            }
            finally
            {
                DocumentData.MyDesignTemplate.SetIgnoreEvents(ignoreEvents, out ignoreEvents);
            }
        }

        /// <summary>
        /// Converts the GUID to a valid bookmark name.
        /// </summary>
        public static string ConvertGuidToBookmarkId(Guid id)
        {
            // Have to do this because Guid id is not a valid name for a bookmark
            string bookmarkId = string.Format("_{0}", id);
            // For example, the GUID 1b4e28ba-2fa1-11d2-883f-0016d3cca427 becomes the name
            // _1b4e28ba_2fa1_11d2_883f_0016d3cca427.
            bookmarkId = bookmarkId.Replace("-", "_");
            return bookmarkId;
        }

        public static string ConvertGuidStringToBookmarkId(string id)
        {
            string bookmarkId = string.Format("_{0}", id);
            bookmarkId = bookmarkId.Replace("-", "_");
            return bookmarkId;
        }

        public static Guid ConvertBookmarkIdToGuid(string bookmarkId)
        {
            Guid retGuid = Guid.Empty;
            try
            {
                // Names without the leading underscore, and null or empty names, give Guid.Empty
                // instead of throwing.
                if (string.IsNullOrEmpty(bookmarkId) || !bookmarkId.StartsWith("_"))
                {
                    return Guid.Empty;
                }

                string guidToConvert = bookmarkId;

                //get rid of the underscore at the beginning of the string
                guidToConvert = guidToConvert.Substring(1);
                // This reverses ConvertGuidToBookmarkId. A string that still does not parse leaves
                // the result at Guid.Empty.
                guidToConvert = guidToConvert.Replace("_", "-");

                Guid retVal = Guid.Empty;
                if (Guid.TryParse(guidToConvert, out retVal))
                    retGuid = retVal;
            }
            catch (FormatException ex)
            {
                TraceUtility.WriteLineWarning(string.Format("WordDesignDocument.ConvertBookmarkIdToGuid failed to convert the given bookmarkId, {0}, to a guid.  Ex: {1}", bookmarkId, ex.Message));
            }
            return retGuid;
        }

        /// <summary>
        /// Converts a Guid into a bookmark neme to be inserted into the content control.
        /// </summary>
        public static string ConvertGuidToContentControlId(Guid id)
        {
            // The prefix lets content control ids be told apart from plain bookmark ids;
            // ConvertContentControlIdToGuid strips it again.
            return string.Format("{0}{1}", CONTENT_SECTION_PREFIX, ConvertGuidToBookmarkId(id));
        }

        /// <summary>
        /// Converts a bookmark name stored in the content control into a Guid.
        /// </summary>
        public static Guid ConvertContentControlIdToGuid(string controlId)
        {
            Guid retGuid = Guid.Empty;
            // Ids without the prefix, and null, give Guid.Empty.
            if (controlId != null && controlId.StartsWith(CONTENT_SECTION_PREFIX))
            {
                string bookmarkId = controlId.Substring(CONTENT_SECTION_PREFIX.Length);
                retGuid = ConvertBookmarkIdToGuid(bookmarkId);
            }
            return retGuid;
        }

        /// <summary>
        /// Returns the names of the bookmarks that end with the specified range and start before it.
        /// </summary>
        /// <param name="tableRange">The range.</param>
        public static List<string> GetTableEndingBookmarks(Microsoft.Office.Interop.Word.Range tableRange)
        {
            List<string> tableEndingBookmarks = new List<string>();
            if (tableRange != null)
            {
                int rangeEnd = tableRange.End;
                int rangeStart = tableRange.Start;
                if (tableRange.Bookmarks != null && tableRange.Bookmarks.Count > 0)
                {
                    foreach (Bookmark tmpBookmark in tableRange.Bookmarks)
                    {
                        // A bookmark qualifies only if it starts strictly before the range and
                        // ends exactly at its end, so bookmarks lying wholly inside the table are
                        // excluded.
                        if (tmpBookmark.End == rangeEnd && tmpBookmark.Start < rangeStart)
                        {
                            tableEndingBookmarks.Add(tmpBookmark.Name);
                        }
                    }

                }
            }
            return tableEndingBookmarks;
        }

        public void ActivateRegion(TemplateRegion region)
        {
            // Only a region that CheckIfNoteblockSelected accepts is activated; its first
            // SelectionInfo supplies the block key, and any others are ignored.
            if (region.CheckIfNoteblockSelected())
            {
                DetailBlockKey blockKey = region.MyRegions[0].BlockKey;
                ActivateRegion(blockKey);
            }
        }

        public string GetActiveSheetName()
        {
            //Don't return the document name if the thread has been closed by user.
            if (theDocument == null || theDocument.Application == null || theDocument.Application.Documents == null || theDocument.Application.Documents.Count == 0)
                return null;
            else
                return this.theDocument == null ? null : theDocument.Name;
        }

        /// <summary>
        /// Returns the selected ranges on the active worksheet
        /// </summary>
        /// <returns></returns>
        public TemplateRegion[] GetSelectedRegions()
        {
            TemplateRegion activeRegion = GetActiveTemplateRegion();
            if (activeRegion != null)
                return new TemplateRegion[] { activeRegion };
            return Array.Empty<TemplateRegion>();
        }

        public TemplateRegion GetActiveTemplateRegion()
        {
            if (theDocument == null) return null;
            TemplateRegion retRegion = null;

            bool origScreenUpdating = ScreenUpdating;
            try
            {
                // Screen updating is turned off only if it was on, and the finally block restores
                // it only in that same case.
                if (origScreenUpdating)
                    ScreenUpdating = false;
                TemplateRegion tempGridCollection = new TemplateRegion();

                tempGridCollection.SheetName = "Document";
                tempGridCollection.MyRegions = new List<SelectionInfo>();

                SelectionInfo sInfo = new SelectionInfo()
                                    {
                                        BlockKey = new DetailBlockKey()
                                        {
                                            NoteblockId = "DocumentNoteBlock",
                                            SectionId = GetParentSectionIdFromSelectedRegion()
                                        }
                                    };

                WordMarkupLink parentMarkup = null;

                Microsoft.Office.Interop.Word.Range selectionRange = theDocument.Application.Selection.Range;
                parentMarkup = GetParentMarkupLink(selectionRange);

                // Check to see if cursor is at the end of markup, if yes, then use previous markup as parent markup.
                // Backend has double checks to make sure that only parent markup (DetailBlock) can contain Application Notes, 
                // so we don't have to worry about the cursor being between the end of Markup A and the beginning of text area for Application Notes.
                if (IsCursorAtEndOfMarkup())
                {
                    currentgoodTypingPos = 0;
                    // The duplicate is stepped back one character, so the markup just before the
                    // cursor becomes the parent instead of whatever follows it.
                    Microsoft.Office.Interop.Word.Range tempRange = selectionRange.Duplicate;
                    tempRange.Move(WdUnits.wdCharacter, -1);
                    WordMarkupLink prevRegionParentMarkup = GetParentMarkupLink(tempRange);
                    if (prevRegionParentMarkup != null)
                        parentMarkup = prevRegionParentMarkup;
                }

                // A non-collapsed selection gets a detail block id only when it matches the markup
                // exactly, lies in a table, or spans a whole content control that belongs to the
                // current section.
                bool doSetBlockKey = true;

                if (theDocument.Application.Selection.Type != WdSelectionType.wdSelectionIP)
                {
                    doSetBlockKey = false;
                    if (parentMarkup != null)
                    {
                        if (parentMarkup.Range.CompareTo(selectionRange) == 0 || IsRangeInTable(selectionRange))
                        {
                            doSetBlockKey = true;
                        }
                        else if (IsRangeSpanningEntireContentControl(selectionRange))
                        {
                            if ((parentMarkup.IsContentControlLink && parentMarkup.MarkupId == sInfo.BlockKey.SectionId)
                                || (IsRangeSpanningEntireContentControl(parentMarkup.Range) && GetParentSectionId(parentMarkup.Range) == sInfo.BlockKey.SectionId))
                            {
                                bool isCurrentlyIgnore = false;
                                try
                                {
                                    // Events are suppressed while the markup range is reselected,
                                    // so this Select does not trigger another selection-change
                                    // pass.
                                    SetIgnoreEvents(true, out isCurrentlyIgnore);
                                    parentMarkup.Range.Select();
                                    doSetBlockKey = true;
                                }
                                finally
                                {
                                    // Events are turned back on only if they were not already
                                    // being ignored before this block.
                                    if (!isCurrentlyIgnore) SetIgnoreEvents(false, out isCurrentlyIgnore);
                                }
                            }
                        }
                    }
                }

                if (doSetBlockKey)
                {
                    if (parentMarkup != null)
                    {
                        sInfo.BlockKey.DetailBlockId = parentMarkup.MarkupId;

                        //Tables in Crossfire 11.2.x will have their own bookmarks in the top row of the table.
                        //We need to check to see if this one is in a table, and if it is use the table markup id right away.
                        if (IsRangeInTable(selectionRange) && !IsRangePartialTableCell(selectionRange))
                        {
                            Table parentTable = GetParentTable(selectionRange);
                            WordMarkupLink tableMarkup = GetTableMarkupLink(parentTable);
                            if (tableMarkup != null)
                            {
                                sInfo.BlockKey.DetailBlockId = tableMarkup.MarkupId;
                            }
                            else
                            {
                                //This is a child table, we do not want to necessarily use
                                //this table.  We want to use its parent if it exists.
                                sInfo.BlockKey = AssignTableParentMarkupLink(sInfo.BlockKey, selectionRange, false);
                            }

                            // Reading the cell address needs the document unprotected, and
                            // protection is put back even if the read throws.
                            var wasProtected = IsProtected();
                            if (wasProtected) Unprotect();
                            try
                            {
                                sInfo.BlockKey.DetailCellAddress = GetRangeCellAddress(selectionRange);
                            }
                            finally
                            {
                                if (wasProtected) Protect();
                            }
                        }

                    }
                    else if (IsRangeInTable(selectionRange) && !IsRangePartialTableCell(selectionRange))
                    {
                        //We're in a table without a parent markup
                        sInfo.BlockKey = AssignTableParentMarkupLink(sInfo.BlockKey, selectionRange, true);
                    }
                }                

                sInfo.TheRegion.SheetName = tempGridCollection.SheetName;
                tempGridCollection.MyRegions.Add(sInfo);

                retRegion = tempGridCollection;
            }
            finally
            {
                if (origScreenUpdating)
                    ScreenUpdating = origScreenUpdating;
            }
            return retRegion;
        }

        private DetailBlockKey AssignTableParentMarkupLink(DetailBlockKey blockKey, Microsoft.Office.Interop.Word.Range range, bool setCellAddress)
        {
             
                //This is a child table, we do not want to necessarily use
                //This table.  We want to use its parent if it exists.
                Microsoft.Office.Interop.Word.Range parentTableRange = GetParentTableRange(range);
                // Falls back to the outermost table's markup; when it has none, one is created
                // below and registered as a new detail table.
                WordMarkupLink parentTableMarkup = GetParentMarkupLink(parentTableRange);
                if (setCellAddress)
                    blockKey.DetailCellAddress = GetRangeCellAddress(range);
                if (parentTableMarkup == null)
                {
                    //there are cases where the table may not have a bookmark put into it.
                    //we need to check for this so that we can get the appropriate information
                    //in V11.3+ all DetailBlocks that have tables will create bookmarks on the top row of
                    //these tables.  Since this was missing in 11.2.x where tables were based on components
                    //and the CreateParentTable code (which creates top level bookmarks for these) is only in this version
                    //this is a 11.2.x case for tables with no markup information.
                    if (parentTableRange.Tables != null && parentTableRange.Tables.Count == 1)
                    {
                        //hide the empty first row of the table
                        WordClientTable tmpTable = new WordClientTable(null, theDocument.Application, this);
                        Microsoft.Office.Interop.Word.Table firstTable = parentTableRange.Tables[1];
                        tmpTable.AddHiddenTopRow(ref firstTable);
                    }

                    //without this, in DeferHistory the first create table would not show up in the navigator
                    //since this code is not being fired in other instances of the parent table, doing it now in Word 2007+
                    //will only be for this particular code path which happens to be this lower DeferHistory code
                    DetailBlockKey tableBlockId = CreateMarkupLink(parentTableRange, false);

                    // updates the blockId return links information
                    blockKey.DetailBlockId = tableBlockId.DetailBlockId;

                    //create a child table metadata object.
                    //also do this in the tableUpdatedSelectionChanged
                    DetailTable dTable = new DetailTable();
                    dTable.Id = new Guid(blockKey.DetailBlockId);
                    blockKey.DetailCellAddress = tableCellAddress;
                    // Dictionary.Add throws if this block id is already registered.
                    MyNoteblockInfo.DetailLevelBlocks.Add(blockKey.DetailBlockId, dTable); 
                }
                return blockKey;
        }

        // returns the start position of the current selection range
        public int GetCurrentSelectionRangeStartPosition()
        {
            try
            {
                return theDocument.Application.Selection.Range.Start;
            }
            catch
            {
                // Any COM failure while reading the selection is reported as position 0.
                return 0;
            }
        }

        /// <summary>
        /// Gets the names of the worksheets
        /// </summary>
        /// <returns></returns>
        public string[] GetSheetNames()
        {
            // Word has no worksheets; the whole document is exposed as a single sheet named
            // "Document", matching GetActiveTemplateRegion.
            return new string[] {"Document"};
        }

        /// <summary>
        /// Determines if the Word document is protected.
        /// </summary>
        /// <returns>True, if protected; otherwise, false.</returns>
        public bool IsProtected()
        {
            return theDocument == null ? false : theDocument.ProtectionType != WdProtectionType.wdNoProtection;
        }

        /// <summary>
        /// Unprotects the entire current document.
        /// </summary>
        public void Unprotect()
        {
            if (theDocument != null) if(theDocument.ProtectionType != WdProtectionType.wdNoProtection)
            {
                //Remember the revision settings (Tracking changes Word App UI) while we unprotect the file.
                //We will put them back to their original values afterwards.
                bool origTrackRevisions = theDocument.TrackRevisions;
                WdRevisionsView origRevisionsView = DocumentRevisionsView;
                WdRevisionsMode origRevisionsMode = DocumentRevisionsMode;
                var origShowRevisionsAndComments = DocumentShowRevisionsAndComments;

                // Unprotecting marks the document dirty; the finally block restores Saved only
                // when it was true before.
                bool saveState = theDocument.Saved;
                bool origIgnoreEvents = GetIgnoreEvents();
                try
                {
                    // Events are ignored only if they were not already, and the finally block
                    // turns them back on only in that case.
                    if (!origIgnoreEvents)
                        SetIgnoreEvents(true, out origIgnoreEvents);

                    using (new CursorHelper())
                    {
                        object missing = Missing.Value;
                        theDocument.Unprotect(ref missing);

                        theDocument.ActiveWindow.View.ShadeEditableRanges = 0;

                        // Clear undo to save memory, since once protected you cannot undo anyways.
                        theDocument.UndoClear();
                    }
                }
                finally {
                   
                    // Each setting is written back only when it differs, which avoids needless COM
                    // writes. The revisions view and mode setters also protect and unprotect
                    // around their own writes.
                    if (origTrackRevisions != theDocument.TrackRevisions) 
                        theDocument.TrackRevisions = origTrackRevisions;
                    if (DocumentRevisionsView != origRevisionsView) 
                        DocumentRevisionsView = origRevisionsView;
                    if (DocumentRevisionsMode != origRevisionsMode) 
                        DocumentRevisionsMode = origRevisionsMode;
                    if (DocumentShowRevisionsAndComments != origShowRevisionsAndComments) 
                        DocumentShowRevisionsAndComments = origShowRevisionsAndComments;
                    if (!origIgnoreEvents) 
                        SetIgnoreEvents(false, out origIgnoreEvents);
                    if (saveState) 
                        theDocument.Saved = true;
                }
            }
        }

        private void VstoDocument_ContentControlAfterAdd(ContentControl NewContentControl, bool InUndoRedo)
        {
            ExecuteAction(() =>
            {
                if (!GetIgnoreEvents())
                {
                    //If the user used disabled content control mode in other ways and created a 
                    //content control, we don't want to keep it, as it will show up in the footer space.
                    //only do this to the main content of the document, to not affect any application notes
                    if (NewContentControl.Range.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory)
                    {
                        // Delete(true) also removes the control's contents. The two
                        // Selection.Delete calls then remove what is left at the cursor.
                        NewContentControl.Delete(true);
                        theDocument.Application.Selection.Delete(Type.Missing, Type.Missing);
                        theDocument.Application.Selection.Delete(Type.Missing, Type.Missing);

                    }
                }
            });
        }

        /// <summary>
        /// Exceptions from document event handlers are logged and then rethrown unchanged to Word.
        /// </summary>
        private static void ExecuteAction(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                ElvaVio.Common.Logger.LogException(ex, "Exception caught in document event.");
                throw;
            }
        }

        public void SetFolioInDesignDocument(string xmlFilePath)
        {
            SetCustomXML(xmlFilePath);
        }

        public string GetDocumentContent()
        {
            return GetCustomXML();
        }

        public void SaveDesignDocument()
        {
            theDocument.Save();
        }

        public bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock)
        {
            // This document is itself the only note tagger, so every sheet and noteblock id
            // resolves to it.
            noteblock = this;
            return true;
        }

        private const string CurrencyCharaters = "$£¥€";

        [DllImport("user32.dll", EntryPoint = "PeekMessage", SetLastError = true)]
        private static extern bool PeekMessage(out MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax, uint wRemoveMsg);

        public void MoveAutoTaggedLevel1BookMarks(string bookmakrId)
        {
            Bookmark curBookMark = GetBookmark(bookmakrId);
            if (curBookMark != null && curBookMark.Range.Paragraphs != null && curBookMark.Range.Paragraphs.Count > 1)
            {
                // The bookmark is narrowed to run from its first paragraph to the end of its
                // second-to-last paragraph, or to the end of its last table if that lies further
                // on. Bookmarks with one paragraph are left alone.
                int rangeStart = curBookMark.Range.Paragraphs[1].Range.Start;               //get the start of the 1st Paragraph
                int rangeEnd = curBookMark.Range.Paragraphs[curBookMark.Range.Paragraphs.Count - 1].Range.End;               //get the end of the paragraph before the last
                int maxrangeEnd = rangeEnd;
                if (curBookMark.Range.Tables != null && curBookMark.Range.Tables.Count > 0)
                {
                    maxrangeEnd = curBookMark.Range.Tables[curBookMark.Range.Tables.Count].Range.End;       //get the end of the last table in bookmark 
                }
                if (maxrangeEnd > rangeEnd)
                {
                    rangeEnd = maxrangeEnd;
                }
                curBookMark.Start = rangeStart;
                curBookMark.End = rangeEnd;
            }
        }

        /// <summary>
        /// Finds if the current selection is in a table in Word.
        /// </summary>
        /// <returns>True, if a Table is selected. False, otherwise.</returns>
        public bool CurrentSelectionInsideTable()
        {
            bool retVal = false;
            Microsoft.Office.Interop.Word.Selection tmpSelection = theDocument.Application.Selection;
            Microsoft.Office.Interop.Word.Range tmpRange = tmpSelection.Range;
            if (tmpRange.Tables.Count > 0)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Navigates to the destination represented by the block Id
        /// </summary>
        /// <param name="blockId"></param>
        public void HighlightDestination(System.Guid blockId)
        {
            Microsoft.Office.Interop.Word.Table tmpTable = GetWordTableFromChild(ConvertGuidToBookmarkId(blockId));
            // GetWordTableFromChild can return null, in which case this line throws.
            tmpTable.Range.Select();
        }

        public bool CrossfireLinkInsideTable(System.Guid blockId)
        {
            return GetWordTableFromChild(ConvertGuidToBookmarkId(blockId)) != null;
        }

        public void HighlightDestinationParagraph(System.Guid blockId)
        {
            DetailBlockKey blockKey = new DetailBlockKey();
            blockKey.DetailBlockId = blockId.ToString();
            // Cell (0, 0) targets the start of the paragraph block.
            blockKey.DetailCellAddress = new CellAddress(0, 0);
            ActivateRegion(blockKey);
        }

        public bool PublishExcelLink(string myRangeName, string newFileName, object myRange, System.Collections.Generic.Dictionary<int, string> rowIds, System.Collections.Generic.Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo)
        {
            bool result = false;

            theDocument.Activate();
            Microsoft.Office.Interop.Word.Selection mySelection = theDocument.Application.Selection;
            errorInfo = null;
            ExcelLinkWordPublish excelLinkPublish = new ExcelLinkWordPublish(mySelection, rowIds, colIds, myRangeName, newFileName);

            try
            {
                /* insert a hidden paragraph to be used while inserting markup link 
                 * it's otherwise difficult to add metadata to the table without 
                 * inserting text before the table 
                 */
                Microsoft.Office.Interop.Word.Paragraph paragraph = mySelection.Range.InsertHiddenParagraphBefore();
                if (paragraph != null)
                {
                    theDocument.Application.Selection.SetRange(paragraph.Range.End, paragraph.Range.End);
                }
                excelLinkPublish.Selection = theDocument.Application.Selection;

                // Retrieve the Markuplink parent of current range where cursor is set at the end of a markup,
                // so it can help us to adjust the range of parent markup after the table is inserted.
                WordMarkupLink selectRangeParentMarkup = null;
                // This is recorded before insertion, so that markup can be extended afterwards to
                // cover the new table.
                if (IsCursorAtEndOfMarkup())
                {
                    Microsoft.Office.Interop.Word.Range tempRange = mySelection.Range.Duplicate;
                    tempRange.Move(WdUnits.wdCharacter, -1);
                    selectRangeParentMarkup = GetParentMarkupLink(tempRange);
                }

                if (this.ApplyConvertedDocToCurrentDoc(excelLinkPublish))
                {
                    if (this.ApplyRowColumnLevelBookmarks(excelLinkPublish))
                    {
                        result = true;

                        // We could have created an array here to pass the single tableblock back, but
                        // that means we'd need to create one every time in anticipation that the link
                        // is being applied to Word. Since most apps don't link to Word we are creating
                        // a string item to pass back instead.
                        // We are returning the ref param here since the subsequent code won't work right if 
                        // we don't. Note that is why tableBlockId here is a ref param,
                        // since it's the string reference that needs to be passed back (if it's a non-null string)
                        tableBlockId = excelLinkPublish.TableBlockId;
                    }

                    // Update the end range of markup link if the <ctrl + C> was used. In this case, the inserted table applies 
                    // to the initial selection but extends the existing markup link because it is defined as container.
                    if (selectRangeParentMarkup != null)
                    {
                        // The markup the cursor was at the end of is stretched to the new table's
                        // end, so the table falls inside it.
                        selectRangeParentMarkup.Range.End = excelLinkPublish.NewTable.Range.End;
                    }


                    excelLinkPublish.NewTable.Select();
                    excelLinkPublish.NewTable.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
                }

                if (excelLinkPublish.ErrorMessage != string.Empty)
                {
                    // A non-empty publish error goes down the failure path, so any table already
                    // inserted is deleted.
                    throw new System.Exception(excelLinkPublish.ErrorMessage);

                }
            }
            catch (System.Exception ex)
            {
                if (excelLinkPublish.NewTable != null)
                {
                    excelLinkPublish.NewTable.Delete();
                }

                ElvaVio.Common.Logger.LogException(ex);
                result = false;

                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = ex.Message;
            }
            finally
            {
                // The undo stack is cleared on every path, so the insertion cannot be undone as a
                // partial edit.
                theDocument.UndoClear();
                
            }

            return result;
        }

        public bool DisplayRefreshedExcelLinkData(object lui, SourceExcelLinkDetail sourceExcelLinkDetail, DestinationWordLinkDetail destinationWordLink
            , System.Collections.Generic.Dictionary<int, string> rowIds, System.Collections.Generic.Dictionary<int, string> colIds, DetailTable oldDetailTable, ref DetailTable newDetailTable, out ErrorInfo errorInfo)
        {
            bool result = false;
            errorInfo = null;
            ExcelLinkWordPublish excelLinkPublish = null;
            bool origTrackRevisions = false;
            bool wasProtected = IsProtected();
            bool origShowHidden = theDocument.Bookmarks.ShowHidden;

            //Refresh support for content controls
            string contentControlTag = null;
            string contentControlTitle = null;
            bool contentControlLockContents = false;
            Bookmark contentControlBookmark = null;
            try
            {
                // When there is no old table, nothing is changed and the method returns false.
                if (oldDetailTable != null)
                {
                    if (wasProtected)
                    {
                        Unprotect();
                    }

                    // Track changes is turned off while the table is replaced, so the delete and
                    // reinsert are not recorded as revisions. It is turned back on in finally.
                    origTrackRevisions = DocumentTrackChanges;
                    if (origTrackRevisions)
                    {
                        DocumentTrackChanges = false;
                    }

                    //Display the Hidden Bookmark.
                    if (!(origShowHidden))
                        theDocument.Bookmarks.ShowHidden = true;

                    Guid guidBlockId = new Guid(destinationWordLink.MyBlockId);
                    Microsoft.Office.Interop.Word.Table myWordTable = GetWordTableFromChild(ConvertGuidToBookmarkId(guidBlockId));
                    // first let's check for table bookmark
                    if (myWordTable == null)
                        // no table to replace, let's throw an exception
                        //It's possible that the user reshaped out this link, so there won't be a bookmark.
                        //We need to use that bookmarkId to find the right location to place the linked table, 
                        //otherwise it will get stranded at the end of the document.
                        throw new NullReferenceException(Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.WordDesignDocument.DisplayRefreshedExcelLinkData.BookmarkMissingMessage"));

                    // Let's get the alignment and location before we do the delete
                    WdRowAlignment tableAlignment = myWordTable.Rows.Alignment;
                    Microsoft.Office.Interop.Word.Range tableLocation = myWordTable.Range;

                    //We need to check to see if this table firstly exists within a content control.
                    //Word 2010 introduces the concept of "rich content controls" that can nest controls too.  
                    //This is only possible in only VSTO environments.  This means that even though only one content control applies to this Range, 
                    //there can be multiple "rich spanning" content controls that can span multiple regions.
                    //These particular content controls will correspond to xml story regions, which we do not want to remove.
                    //Therefore, we need to check here for this specific case in VSTO.  If it is present, we will need to save 
                    //the content control tag, title, and lock status and reapply them when the Contentcontrol is done.
                    //This is required because just removing the table alone will remove the content control, this is a requirement
                    // of Refresh Excel Links.

                    if (tableLocation.ParentContentControl != null && VSTOController.TheMgr.IsOffice2010OrHigher)
                    {
                        RemoveContentControl(ref wasProtected, ref contentControlTag, ref contentControlTitle, ref contentControlLockContents, ref contentControlBookmark, ref myWordTable);
                    }

                    // Bookmarks that end with the table are collected before the delete, so their
                    // end points can be moved to the new table's end.
                    List<string> tableEndingBookmarks = GetTableEndingBookmarks(tableLocation);
                    myWordTable.Select();
                    // The pagination flags are read before the delete and copied onto the new
                    // table.
                    int origKeepWithNext = myWordTable.Range.ParagraphFormat.KeepWithNext;
                    int origKeepTogether = myWordTable.Range.ParagraphFormat.KeepTogether;
                    Microsoft.Office.Interop.Word.Range tmpTableText = myWordTable.Range;
                    myWordTable.Delete();
                    // delete the hidden paragraph being returned by accident
                    tmpTableText.Text = "";
                    tmpTableText.Select();

                    // let's create a selection object that we are going to insert a range
                    // into and we want to make sure we're not setting selection to anything
                    // at the document end, otherwise word pukes and return COMException with
                    // "Raise_New_Window not permitted in this situation" 
                    Microsoft.Office.Interop.Word.Selection mySelection = theDocument.Application.Selection;
                    excelLinkPublish = new ExcelLinkWordPublish(mySelection, rowIds, colIds,
                                sourceExcelLinkDetail.MyRangeName, ((LinkUpdateInfo)lui).MyLocalWordFileName);

                   //This section will reset the metadata in the 11.2.x Table

                    if (ApplyConvertedDocToCurrentDoc(excelLinkPublish))
                    {
                        string tableBlockId = null;
                        result = TryReapplyWordBookmarkToTable(newDetailTable, excelLinkPublish.NewTable, false, out tableBlockId);

                        if (result)
                        {
                            MyNoteblockInfo.DetailLevelBlocks[newDetailTable.BlockId] = newDetailTable;
                        }
                    
                        //Set the inserted table alignment and location to original alignment and location.
                        excelLinkPublish.NewTable.Rows.Alignment = tableAlignment;
                        excelLinkPublish.NewTable.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);

                        if (tableEndingBookmarks != null && tableEndingBookmarks.Count > 0)
                        {
                            ResetEndpointsOfBookmarks(excelLinkPublish.NewTable.Range.End, tableEndingBookmarks);
                        }
                   
                        excelLinkPublish.NewTable.Range.Select();
                        excelLinkPublish.NewTable.Range.ParagraphFormat.KeepWithNext = origKeepWithNext;
                        excelLinkPublish.NewTable.Range.ParagraphFormat.KeepTogether = origKeepTogether;

                    }

                    if (excelLinkPublish.ErrorMessage != string.Empty)
                    {
                        // the selection was messed up at this point,
                        // we need to throw an exception for messaging without this exception the Refresh for loop would continue,
                        // and for update excel links we would post the doc to the server.
                        throw new System.Exception(excelLinkPublish.ErrorMessage);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ElvaVio.Common.Logger.LogException(ex);
                result = false;

                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = ex.Message;
            }
            finally
            {
                if (excelLinkPublish != null)
                {
                    // The selection is collapsed only if the replacement was attempted.
                    theDocument.Application.Selection.Collapse(Missing.Value);
                }

                theDocument.UndoClear();
                if (contentControlBookmark != null)
                {
                    // The content control is reapplied after the undo clear but before protection
                    // is restored; wasProtected holds whatever RemoveContentControl left in it.
                    ReApplyContentControl(contentControlBookmark, contentControlTag, contentControlTitle, contentControlLockContents, wasProtected);
                }
                
                if (origTrackRevisions)
                {
                    DocumentTrackChanges = origTrackRevisions;
                }

                //Restore the hidden bookmark status.
                if (!origShowHidden)
                    theDocument.Bookmarks.ShowHidden = false;

                // re-apply protection if doc was protect prior to refresh link.
                // Protect the document after table insert to avoid displaying the borders.
                if (wasProtected && !IsProtected())
                    Protect();
            }
            return result;
        }


        internal void SetFocus()
        {
            if (theDocument != null)
                theDocument.ActiveWindow.SetFocus();
        }
    }
}
