using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Managers;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using TraceUtility = Jalvono.MAX.Common.Utilities.TraceUtility;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        public void ShowDetailTaggingParagraph()
        {
            bool cachedUpdatingState = ScreenUpdating;
            bool cachedIgnoreEvents = false;
            bool cachedDocumentSavedState = theDocument.Saved;
            try
            {
                ScreenUpdating = false;
                // The previous ignore-events state comes back through the out parameter so the
                // finally block can restore it as it was, not just switch it off.
                SetIgnoreEvents(true, out cachedIgnoreEvents);
                this.paragraphDialogClient = this.GetCurrentDialogsClient();
                Selection selection = theDocument.Application.Selection;

                if (selection.Type == WdSelectionType.wdSelectionIP)
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Detail.Paragraph"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                if (selection.Type == WdSelectionType.wdSelectionColumn)
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Detail.ParagraphSelect"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                WordParagraphNumbers paraNumbers = new WordParagraphNumbers();

                paraNumbers.ParseWordBlock(selection.Range, this);

                // Screen updating is turned back on before the pane is built, so the pane can
                // paint while the method is still running.
                ScreenUpdating = true;

                this.paragraphDialogClient.TaggingParagraph = new DetailTaggingParagraphsViewModel(this.GetDocumentContainerIdentity(), GetTaggingParagraphManager());
                this.paragraphDialogClient.TaggingParagraph.LoadNumberValues(paraNumbers);

                DetailTaggingParagraphControl taggingControl = new DetailTaggingParagraphControl(this.paragraphDialogClient.TaggingParagraph);

                // One paragraph pane per Word window: reuse the pane already attached to this
                // window, found by the name of its hosted control.
                paragraphPane = Globals.ThisAddIn.CustomTaskPanes.FirstOrDefault(x => x.Window == TopWindow && x.Control?.Name == ParagraphPaneName);

                if (paragraphPane == null)
                {
                    UserControl uc = new UserControl
                    {
                        Name = ParagraphPaneName
                    };

                    paragraphPane = Globals.ThisAddIn.CustomTaskPanes.Add(uc, WordStrings.ParagraphLinksWindowTitleFormat, TopWindow);
                    paragraphPane.VisibleChanged += this.HandleTaskPaneVisibleChangeEvent;
                    // Handlers are attached only when a new pane is created, so a reused pane does
                    // not get them again.
                    DocumentDataManager.TheMgr.DocumentChangedEvent += TheMgr_DocumentChangedEvent;

                    ElementHost formHost = new ElementHost
                        {
                            Child = taggingControl
                        };
                    uc.Controls.Add(formHost);
                    formHost.Dock = DockStyle.Fill;
                    StyleCustomTaskPane(paragraphPane);
                }

                // A reused pane keeps its ElementHost, and only the WPF child is swapped for the
                // new control built over the fresh view model.
                if (paragraphPane.Control.Controls.Count > 0)
                {
                    if (paragraphPane.Control.Controls[0] is ElementHost elementHost)
                    {
                        elementHost.Child = taggingControl;
                    }
                }

                paragraphPane.Visible = true;
            }
            finally
            {
                ScreenUpdating = cachedUpdatingState;
                // This also runs after the early returns for an insertion point or a column
                // selection, so the event state is always restored.
                SetIgnoreEvents(cachedIgnoreEvents, out cachedIgnoreEvents);
                // Tagging work can add undo entries and mark the document dirty; clearing undo and
                // restoring Saved hides those internal changes from the user.
                theDocument.UndoClear();
                if (theDocument.Saved != cachedDocumentSavedState)
                {
                    theDocument.Saved = cachedDocumentSavedState;
                }
            }

        }

        private void HandleTaskPaneVisibleChangeEvent(object sender, EventArgs eventArgs)
        {
            // VisibleChanged fires on both show and hide; only a hide is treated as the user
            // closing the pane.
            if (paragraphPane != null && !paragraphPane.Visible)
            {
                // The user has closed the paragraph pane
                this.SaveCustomPanePosition();
                // The pane is removed and disposed on close, so the next
                // ShowDetailTaggingParagraph call builds a new one in the saved position.
                Globals.ThisAddIn.CustomTaskPanes.Remove(paragraphPane);
                paragraphPane.Dispose();
                paragraphDialogClient.TaggingParagraph = null;
            }
        }

        private void StyleCustomTaskPane(Microsoft.Office.Tools.CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException("customTaskPane");
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException("customTaskPane");
            }

            customTaskPane.Control.AccessibleName = customTaskPane.Title;
            // The stored integer is cast straight to the Office dock enum; it is the value
            // SaveCustomPanePosition wrote on close.
            customTaskPane.DockPosition = (Microsoft.Office.Core.MsoCTPDockPosition) this.applicationSettingsClient.WordParagraphPaneDockPosition;

            // A saved size of 0 means nothing has been stored yet, so the default is scaled for
            // DPI. For example, 600 at a scale factor of 1.5 gives 900.
            int GetSize(int savedSize, int initialSize)
            {
                if (savedSize == 0)
                {
                    using (System.Drawing.Graphics g = customTaskPane.Control.CreateGraphics())
                    {
                        return (int) (initialSize*GraphicsUtility.GetScaleFactor(g));
                    }
                }
                else
                {
                    return savedSize;
                }
            }

            switch (customTaskPane.DockPosition)
            {
                case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft:
                case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight:
                    // Make it a bit wider than the Word default, and wide enough to hold the content pretty well.
                    customTaskPane.Width = GetSize(this.applicationSettingsClient.WordParagraphPaneWidth, 600);
                    break;

                case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionTop:
                case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionBottom:
                    // Make it a bit higher than the Word default, and tall enough to hold the content pretty well. Width is irrelavent.
                    customTaskPane.Height = GetSize(this.applicationSettingsClient.WordParagraphPaneHeight, 350);
                    break;

                case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating:
                    // Make it a bit bigger than the Word default, and wide/tall enough to hold the content pretty well.
                    customTaskPane.Width = GetSize(this.applicationSettingsClient.WordParagraphPaneWidth, 600);
                    customTaskPane.Height = GetSize(this.applicationSettingsClient.WordParagraphPaneHeight, 350);
                    break;
            }

        }

        private void SaveCustomPanePosition()
        {
            this.applicationSettingsClient.WordParagraphPaneDockPosition = (int) this.paragraphPane.DockPosition;
            this.applicationSettingsClient.WordParagraphPaneHeight = this.paragraphPane.Height;
            this.applicationSettingsClient.WordParagraphPaneWidth = this.paragraphPane.Width;
            this.applicationSettingsClient.Save();
        }

        /// <summary>
        /// Protects the document and locks every tagged content control that was unlocked, and
        /// records their tags so the restore can unlock them again.
        /// </summary>
        internal void LockDownSurface()
        {
            // Save off the original lock state of the document.
            origDocumentLocked = IsProtected();

            // Lock it down in straight-up fashion - lock the document from users, and lock the contents of all the sections.
            Protect();
            foreach (ContentControl control in vstoDocument.Content.ContentControls)
            {
                // Untagged controls are skipped because the restore step can match controls only
                // by their Tag.
                if (!control.LockContents && !String.IsNullOrEmpty(control.Tag))
                {
                    if (unLockedControls == null)
                    {
                        unLockedControls = new List<string>();
                    }
                    unLockedControls.Add(control.Tag);
                    this.UpdateControlProtection(control, true);
                }
            }

        }

        internal void RestoreSurfaceLocksAfterLockDownSurfaceHasBeenUsed()
        {
            bool currentSavedState = theDocument.Saved;
            try
            {
                // Restore the document locked state (possibly none).
                if (origDocumentLocked != IsProtected())
                {
                    if (origDocumentLocked)
                    {
                        Protect();
                    }
                    else
                    {
                        this.Unprotect();
                    }
                }

                // Loop through all the controls in the document.
                // Foreach control, see if we unlocked it. If we did, re-lock it. 
                if (unLockedControls != null && unLockedControls.Count > 0)
                {
                    foreach (ContentControl control in vstoDocument.Content.ContentControls)
                    {
                        // Tags are matched by value, so every control sharing a recorded tag is
                        // unlocked, not just the one that was locked.
                        if (unLockedControls.Contains(control.Tag) && control.LockContents)
                        {
                            this.UpdateControlProtection(control, false);
                        }
                    }
                }
                // The list is reset so that a later lock-down begins with no tags recorded.
                unLockedControls = null;
            }
            finally
            {
                if (currentSavedState != theDocument.Saved)
                {
                    theDocument.Saved = currentSavedState;
                }
            }
        }

        /// <summary>
        /// The out values report the states before any change, so the caller can pass them back in
        /// to restore both the document and the section.
        /// </summary>
        internal void SetRangeProtectionState(Word.Range range, bool protectDocument, bool lockSection, out bool documentProtected, out bool sectionLocked)
        {
            // First see if we need to change the document protection state.
            documentProtected = this.IsProtected();
            if (!documentProtected.Equals(protectDocument))
            {
                if (protectDocument)
                {
                    // We need to lock the document
                    Protect();
                }
                else
                {
                    // Unlock the document
                    this.Unprotect();
                }

            }

            sectionLocked = false;
            ContentControl parentControl = GetParentSectionControl(range);

            if (parentControl != null)
            {
                sectionLocked = parentControl.LockContents;
            }


            // See if we need to change the section lock state
            if (parentControl != null && !sectionLocked.Equals(lockSection))
            {
                parentControl.LockContents = lockSection;
            }
        }


        /// <summary>
        /// Grab the block opened and select the content sections in the nugget
        /// </summary>
        protected void TheMgr_DocumentChangedEvent(TemplateRegion[] region)
        {
            var dialogsClient = this.GetCurrentDialogsClient();
            if (dialogsClient.TaggingParagraph != null)
            {

                if (region != null)
                {
                    /*
                     * Select the opened nugget in the pane
                     */
                    DocumentNuggetFolioCache levelMarkup = this.GetParagraphLevelMarkup(region[0].MyRegions[0].BlockKey.DetailBlockId);
                    dialogsClient.TaggingParagraph.RefreshSelectedRow(levelMarkup);
                }
            }
        }

        private DetailTableOperationResponse GetDetailTableFromSelection(bool createDetailTableIfItDoesNotExist)
        {
            return this.GetDetailTableFromRange(theDocument.Application.Selection.Range, createDetailTableIfItDoesNotExist);
        }

        /// <summary>
        /// This method selects the table that is located to the right and/or after the passed in Range object.
        /// </summary>
        public void SelectParentTable(Word.Range range)
        {
            Table table = null;

            // Work on a copy so collapsing does not move the caller's range or the user's
            // selection.
            Word.Range rng = range.Duplicate;
            rng.Collapse(WdCollapseDirection.wdCollapseStart);

            // Only the table at the start of the range is used; Tables[1] throws when that point
            // is not inside a table, and the caller must handle that.
            table = rng.Tables[1];
            table.Range.Select();
        }

        private DetailTableOperationResponse GetDetailTableFromRange(Word.Range range, bool createDetailTableIfItDoesNotExist)
        {
            Table table = null;
            DetailTable detailTable = null;
            DetailTableOperationResponse response = new DetailTableOperationResponse { Table = table, DetailTable = detailTable };

            try
            {
                Word.Range rng = range.Duplicate;
                rng.Collapse(WdCollapseDirection.wdCollapseStart);

                // Exactly one table must hold the collapsed start point; with zero or several, a
                // response with Status false and no table is returned.
                if (rng.Tables == null || rng.Tables.Count != 1)
                {
                    // We didn't get an audit table, return the default response.
                    response.Status = false;
                    return response;
                }

                // Assume for now this is a valid table.
                table = rng.Tables[1];
                // See if this table is an owner of a Detail.
                string id = null;
                if (this.IsRangeTagged(table.Range))
                {
                    // Gets the top level markup.
                    WordMarkupLink link = this.GetParentMarkupLink(table.Range);
                    id = link.MarkupId;
                }
                else if (createDetailTableIfItDoesNotExist)
                {
                    // Gets or creates the top level markup.
                    WordClientTable clientTable = new WordClientTable(null, this.theDocument.Application, this);
                    clientTable.AddHiddenTopRow(ref table);
                    id = this.CreateMarkupLink(table.Range,false).DetailBlockId;
                }

                if (id != null)
                {
                    if (this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(id))
                    {
                        detailTable = this.MyNoteblockInfo.DetailLevelBlocks[id] as DetailTable;
                    }
                }

                // See if we need to create a new audit table that is linked to the area table.
                if (detailTable == null && createDetailTableIfItDoesNotExist)
                {
                    // Create the new detail table and link it to the area table.
                    detailTable = new DetailTable();
                    // id is null when the table was untagged and no markup was created, so new
                    // Guid(id) throws here; the catch below turns that into a failed response.
                    detailTable.Id = new Guid(id);
                    // The new detail table is stored under its BlockId, so a later lookup by the
                    // markup id finds it only if BlockId follows from Id.
                    this.MyNoteblockInfo.DetailLevelBlocks[detailTable.BlockId] = detailTable;
                }

                response.Table = table;
                response.DetailTable = detailTable;
                response.Status = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                response.Status = false;
            }

            return response;
        }

        /// <summary>
        /// This method gets the detail block data that is linked to the selected table.
        /// </summary>
        public DetailTable GetDetailTableFromSelection()
        {
            var response = this.GetDetailTableFromSelection(false);
            return response.DetailTable;

        }

        public void NavigateToSection(ContentSection section)
        {
            // A section is found by the Tag made from its RecId, so renaming the section's title
            // does not break navigation.
            string controlId = ConvertGuidToContentControlId(section.RecId);

            try
            {
                ContentControl control = GetContentSectionControl(controlId);
                if (control != null)
                {
                    // Word jump to control
                    Word.Range rng = control.Range.Duplicate;
                    // Collapsing to the start places the caret at the top of the section rather
                    // than selecting its whole content.
                    rng.Collapse(WdCollapseDirection.wdCollapseStart);
                    rng.Document.ActiveWindow.ScrollIntoView(rng);
                    rng.Select();

                    // Give keyboard focus back to the Word window because clicking on the MAX tree "takes focus"
                    theDocument.ActiveWindow.SetFocus();

                }
                else
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.NavigateToSection:  Attempt to navigate to content control failed.  Content control not found with Tag: " + controlId);
                }
            }
            catch (Exception ex)
            {
                TraceUtility.WriteLineWarning("WordDesignDocument.NavigateToSection:  Attempt to navigate contentSection failed.  An exception was thrown: " + ex.Message);
            }
        }

        /// <summary>
        /// This function locks or unlocks the contentControls that correspond to a locked content section.
        /// </summary>
        /// <param name="item">The content document or content section whose lock changed.</param>
        /// <remarks>This function assumes that the xml for the content section has been successfully saved to the database.</remarks>
        public void UpdateContentSectionLock(ILockableItem item)
        {
            if (item is ContentDocument)
            {
                ContentDocument document = item as ContentDocument;
                // With IsDocumentProtected always false, this always unprotects the document and
                // leaves every content-section control unlocked.
                bool isDocumentProtectedAndLockContent = this.UpdateDocumentProtection(document);

                foreach (ContentControl control in theDocument.ContentControls)
                {
                    // Only controls whose Tag contains the content-section prefix are changed;
                    // other tagged controls keep their lock.
                    if (!String.IsNullOrEmpty(control.Tag) && control.Tag.Contains(WordDesignDocument.CONTENT_SECTION_PREFIX))
                    {
                        this.UpdateControlProtection(control, isDocumentProtectedAndLockContent);
                    }
                }
            }
            else if (item is ContentSection)
            {
                ContentSection section = item as ContentSection;
                if (section == null)
                {
                    return;
                }

                string controlId = ConvertGuidToContentControlId(section.RecId);

                try
                {
                    ContentControl control = GetContentSectionControl(controlId);
                    if (control == null)
                    {
                        return;
                    }

                    // The lock is per user: a section locked by the current user stays editable
                    // for them, and the helper decides what that means for this control.
                    bool isLockedForCurrentUser = section.IsLockedForEdit(Jalvono.MAX.Client.SessionManager.SessionMgr.TheMgr.CurrentUser.UserName);

                    // Word is a little picky about protecting sections and the document.  Only disable the currrent section if the control locking is different
                    if (this.SetControlLockStatus(control, isLockedForCurrentUser))
                    {
                        this.UpdateControlProtection(control, isLockedForCurrentUser);
                    }
                }
                catch (Exception)
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.UpdateContentSectionLock:  Attempt to update contentSection failed.  Section not found with Id: " + controlId);
                    return;
                }
            }
        }

        private bool UpdateDocumentProtection(ContentDocument document)
        {
            if (document == null)
            {
                return false;
            }
            bool isProtected = IsDocumentProtected();
            if (isProtected)
            {
                this.Protect();
            }
            else
            {
                this.Unprotect();
            }

            return isProtected;
        }

        /// <summary>
        /// This function returns true if the document is protected, otherwise false if it isn't protected.
        /// </summary>
        private static bool IsDocumentProtected()
        {
            // Doc protection prevents BOTH markup AND content from changing. Because of this, doc protection cannot by used by Crossfire.
            return false;
        }

        protected void UpdateControlProtection(ContentControl control, bool lockContent)
        {
            bool currentSavedState = theDocument.Saved;
            try
            {
                if (control != null)
                {
                    control.LockContents = lockContent;
                    // Under document protection a locked control must also lose its "everyone"
                    // editor, because the editor range would otherwise stay editable. An unlocked
                    // control needs one added.
                    if (theDocument.ProtectionType != WdProtectionType.wdNoProtection)
                    {
                        Microsoft.Office.Interop.Word.Editor editor = GetControlEditor(control);
                        if (lockContent)
                        {
                            // Disable the editing of this section
                            RemoveEditor(editor);
                        }
                        else
                        {
                            // Enable the editing of this section
                            CreateEditorForSection(control, editor);
                        }
                    }
                    else
                    {
                        try
                        {
                            // When the document is unprotected, any "everyone" editor left on the
                            // control is removed so no stale editable range stays behind.
                            if (control.Range.Editors.Count > 0)
                            {
                                Microsoft.Office.Interop.Word.Editors editors = control.Range.Editors;
                                Microsoft.Office.Interop.Word.Editor editor = editors.Item(Microsoft.Office.Interop.Word.WdEditorType.wdEditorEveryone);

                                editor.Delete();
                            }
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.LogException(ex);
                        }

                    }
                }
                else
                {
                    // control is null in this branch, so reading control.Tag throws a
                    // NullReferenceException, and the finally block still restores the Saved flag.
                    TraceUtility.WriteLineWarning("WordDesignDocument.UpdateControlProtection:  Attempt to update content control failed.  Content control not found with Tag: " + control.Tag);
                }
                // Editor changes create undo entries; clearing undo stops the user from undoing
                // the lock state.
                theDocument.UndoClear();
            }
            finally
            {
                if (currentSavedState != theDocument.Saved)
                {
                    theDocument.Saved = currentSavedState;
                }
            }
        }

        private Microsoft.Office.Interop.Word.Editor GetControlEditor(ContentControl control)
        {
            Microsoft.Office.Interop.Word.Editor controlEditor = null;
            try
            {
                if (control.Range.Editors.Count > 0)
                {
                    Microsoft.Office.Interop.Word.Editors editors = control.Range.Editors;
                    // Item throws a COMException when there is no "everyone" editor, and this is
                    // caught and reported as null.
                    controlEditor = editors.Item(Microsoft.Office.Interop.Word.WdEditorType.wdEditorEveryone);

                    //Update the Shading Editable Ranges (if there are any) to "None" to avoid any confusion the user may have between a protect editable range. When there are
                    //no Protect Editable Ranges for the user, Word treates the contentControl as editable. This must have come from the version of office being used.
                    theDocument.ActiveWindow.View.ShadeEditableRanges = 0;
                }
            }
            catch (System.Runtime.InteropServices.COMException){
                controlEditor = null;
            }

            return controlEditor;
        }

        private void CreateEditorForSection(ContentControl control, Editor controlEditor)
        {
            if (controlEditor == null)
            {
                // Child editors are removed first so that nested controls do not stay editable on
                // their own after the parent gets its editor.
                RemoveEditorsFromChildrenOfPassedInSection(control);
                Microsoft.Office.Interop.Word.Editors editors = control.Range.Editors;
                controlEditor = editors.Add(Microsoft.Office.Interop.Word.WdEditorType.wdEditorEveryone);

                    //Update the Shading Editable Ranges (if there are any) to "None" to avoid any confusion the user may have between a protect editable range. When there are
                    //no Protect Editable Ranges for the user, Word treates the contentControl as editable. This must have come from the version of office being used.
                    theDocument.ActiveWindow.View.ShadeEditableRanges = 0;
                }
        }

        private void RemoveEditor(Editor controlEditor)
        {
            if (controlEditor != null)
            {
                try
                {
                    controlEditor.Delete();
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// We don't want the controls embedded in this section to be edit able because they get turned on the the PE step is called
        /// and this could override the Locking our aware of additional controls that we don't know about.
        /// </summary>
        private void RemoveEditorsFromChildrenOfPassedInSection(ContentControl parentControl)
        {
            foreach (ContentControl candidateContentControl in theDocument.ContentControls)
            {
                if (IsCandidateContentControlChildOfParentContentControl(candidateContentControl, parentControl))
                {
                    try
                    {
                        if (candidateContentControl.Range.Editors.Count > 0)
                        {
                            Microsoft.Office.Interop.Word.Editors editors = candidateContentControl.Range.Editors;
                            Microsoft.Office.Interop.Word.Editor editor = editors.Item(Microsoft.Office.Interop.Word.WdEditorType.wdEditorEveryone);
                            editor.Delete();
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        Logger.LogException(ex);
                    }

                }
            }
            theDocument.UndoClear();
        }

        /// <summary>
        /// Walks up the candidate's parent chain, comparing IDs, until it reaches the given parent
        /// or the top level.
        /// </summary>
        private bool IsCandidateContentControlChildOfParentContentControl(ContentControl candidateContentControl, ContentControl parentContentControl)
        {
            if (candidateContentControl.ParentContentControl == null)
            {
                // there is no parent content control to the candidate content control and so it cannot be a child of the passed in content control.
                return false;
            }

            // The ID is compared again at each level of the walk, so a parent found above the
            // candidate also counts as not being a child.
            if (candidateContentControl.ID == parentContentControl.ID)
            {
                // the candidate content control is the same as the passed in content control and so it cannot be a child of the passed in content control.
                return false;
            }

            if (candidateContentControl.ParentContentControl.ID == parentContentControl.ID)
            {
                // found it, the candidate content control is a child of the passed in content control.
                return true;
            }

            // See if the candidate content control's parent content control is a child of the passed in content control.
            return IsCandidateContentControlChildOfParentContentControl(candidateContentControl.ParentContentControl, parentContentControl);
        }

        internal void UpdateContentSectionTitle(Guid contentId, String newTitle)
        {
            ContentControl control = this.GetContentSectionControl(ConvertGuidToContentControlId(contentId));
            if (control != null)
            {
                control.Title = newTitle;
            }
        }

        public ContentSection FindContentSection(List<ContentSection> lstContentSections, Guid id)
        {
            // An empty list returns null at once; the search is depth-first and returns the first
            // match.
            if (lstContentSections.Count == 0)
            {
                return null;
            }

            foreach (ContentSection cs in lstContentSections)
            {
                if (cs.RecId == id)
                {
                    return cs;
                }
                else if (cs.Children.Count != 0)
                {
                    ContentSection section = this.FindContentSection(cs.Children, id);
                    if (section != null)
                    {
                        return section;
                    }
                }

            }

            return null;
        }

        protected ContentControl GetContentSectionControl(string controlId)
        {
            ContentControl controlWithTag = null;

            // Returns the first control whose Tag equals the id exactly. Tags are case-sensitive,
            // and any duplicates after the first are ignored.
            foreach (ContentControl control in theDocument.ContentControls)
            {
                if (control.Tag != null && control.Tag.Equals(controlId))
                {
                    controlWithTag = control;
                    break;
                }
            }
            return controlWithTag;
        }

        protected ContentControl GetContentSectionControlImmediatelyBeforeOrAfterThePassedInControlId(string controlId, bool FindAfter)
        {
            ContentControl currentControl = null;
            currentControl = GetContentSectionControl(controlId);
            if (currentControl == null)
            {
                return null;
            }

            ContentControl closestControl = null;
            if (FindAfter)
            {
                // Finds the control that starts nearest after this control ends. Starting the
                // bound at the character count leaves out anything that starts at the very end.
                int beginingRangeOfControl = currentControl.Range.End;
                int closestCharacterStartingPosition;
                closestCharacterStartingPosition = theDocument.Characters.Count;
                foreach (ContentControl control in theDocument.ContentControls)
                {
                    if (control.Range.Start > beginingRangeOfControl && control.Range.Start < closestCharacterStartingPosition)
                    {
                        closestControl = control;
                        closestCharacterStartingPosition = control.Range.Start;
                    }
                }
            }
            else
            {
                int endingRangeOfControl = currentControl.Range.Start;
                int closestCharacterEndingPosition;
                // Starting at -1 lets a control that ends at position 0 still count as the nearest
                // one before.
                closestCharacterEndingPosition = -1;
                foreach (ContentControl control in theDocument.ContentControls)
                {
                    if (control.Range.End < endingRangeOfControl && control.Range.End > closestCharacterEndingPosition)
                    {
                        closestControl = control;
                        closestCharacterEndingPosition = control.Range.End;
                    }
                }
            }
            return closestControl;
        }

        public bool RemoveContentSection(Guid sectionId, bool withContent)
        {
            bool returnValue = true;
            string controlId = ConvertGuidToContentControlId(sectionId);

            try
            {

                ContentControl control = GetContentSectionControl(controlId);
                if (control != null)
                {
                    // Both locks are cleared first, because Word refuses to delete or change a
                    // control while LockContentControl or LockContents is set.
                    control.LockContentControl = false;
                    control.LockContents = false;
                    ContentControls ccs = control.Range.ContentControls;
                    // Nested section controls are removed before the outer one; each parent is
                    // unlocked first because a locked parent blocks changes to its children.
                    foreach (ContentControl cc in ccs)
                    {
                        // A nested control with no Tag is not a section and is skipped.
                        if (cc.Range.InRange(control.Range) && !String.IsNullOrEmpty(cc.Tag) && cc.Tag.Contains(WordDesignDocument.CONTENT_SECTION_PREFIX))
                        {
                            if (cc.ParentContentControl != null)
                            {
                                cc.ParentContentControl.LockContentControl = false;
                                cc.ParentContentControl.LockContents = false;
                            }
                            RemoveControl(cc, withContent);
                        }
                    }
                    RemoveControl(control, withContent);
                }
                else
                {
                    //Control was not found in active document, log a warning.
                    TraceUtility.WriteLineWarning("WordDesignDocument.RemoveContentSection:  Attempt to remove content control failed.  Content control not found with Tag: " + controlId);
                }
            }
            catch (Exception)
            {
                //Removal of control failed, so log a warning.
                TraceUtility.WriteLineWarning("WordDesignDocument.RemoveContentSection:  Attempt to remove contentSection failed.  Section not found with Id: " + sectionId.ToString());
            }
            finally
            {
                theDocument.UndoClear();
            }
            // Always true: a failure is only traced and never reported to the caller.
            return returnValue;
        }

        private void RemoveControl(ContentControl control, bool withContent)
        {
            if (control == null)
            {
                return;
            }

            if (withContent)
            {
                // When the content is deleted too, its markup is removed first, while the
                // control's range still exists.
                RemoveMarkupInSelectedSection(control);
            }

            control.LockContentControl = false;
            control.LockContents = false;
            // Delete(true) removes the content with the control; Delete(false) keeps the content
            // and removes only the wrapper.
            control.Delete(withContent);
        }

        /// <summary>
        /// This function gets the section id from the current word selection.
        /// </summary>
        public string GetParentSectionIdFromSelectedRegion()
        {
            return this.GetParentSectionId(theDocument.Application.Selection.Range);
        }

        public bool IsValidWordLocation(System.Guid id)
        {
            string bookmarkId = ConvertGuidToBookmarkId(id);
            Word.Bookmark bookmark = this.GetBookmark(bookmarkId);
            return bookmark != null;
        }

        /// <summary>
        /// This function returns the parent section id that the passed in guid "blockId" belongs to.  It returns empty if
        /// the passed in guid corresponds to the document itself or is not valid.
        /// </summary>
        /// <param name="blockId"></param>
        /// <returns>Empty, if the passed in guid corresponds to the document itself or is not valid.</returns>
        public string GetParentSectionId(Guid blockId)
        {
            string bookmarkId = ConvertGuidToBookmarkId(blockId);
            Word.Bookmark bookmark = this.GetBookmark(bookmarkId);
            if (bookmark != null)
            {
                return GetParentSectionId(bookmark.Range);
            }

            return String.Empty;

        }

        /// <summary>
        /// This function gets the section id from the passed in word selection.
        /// </summary>
        private string GetParentSectionId(Word.Range selectedRange)
        {
            string sectionId = String.Empty;

            if (selectedRange == null)
            {
                return sectionId;
            }

            ContentControl myControl = GetParentSectionControl(selectedRange);
            if (myControl != null)
            {
                // Returns the section Guid as a string, taken from the Tag of the enclosing
                // section control.
                sectionId = ConvertContentControlIdToGuid(myControl.Tag).ToString();
            }
            else if (selectedRange.ContentControls == null || selectedRange.ContentControls.Count == 0)
            {
                // use the document content handle
                Guid documentContentId = Guid.Empty;
                sectionId = documentContentId.ToString();
            }

            return sectionId;
        }

        internal string GetParentSectionId(DetailBlockKey key)
        {
            var rng = this.GetRegionRange(key);
            return GetParentSectionId(rng);
        }

        internal void SetTheDocument(_Document doc)
        {
            theDocument = doc;
            if (theDocument != null)
            {
                // The VSTO wrapper is kept next to the interop document because the lock-down
                // walks vstoDocument.Content.
                vstoDocument = doc.GetVstoObject(Globals.Factory);
                vstoDocumentClosed = false;
            }
        }
    }
}
