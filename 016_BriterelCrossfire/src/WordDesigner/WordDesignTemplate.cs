/*
 * Answers the Word designer engine with one WordDesignDocument per open document.
 * GetDesignDocument makes it on first use, stores it and its Word document under the document's
 * DocumentContainerIdentity, and opens or creates the folio. Most members then forward to the
 * active document's design document, while those that take an identity index the dictionaries
 * directly and so need that first call to have happened. Task panes are made per document on first
 * request, and their visibility drives the ribbon's Show links pane box. When the close monitor
 * reports a closed document, all its entries are dropped and its folio is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common.Office.CustomUi;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Crossfire.Managers;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Microsoft.Office.Interop.Word;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The design template of the designer in Word: it answers the engine for the open documents,
    /// each through its <see cref="WordDesignDocument"/>, and holds the task pane of each document.
    /// Calls without a document identity go to the active document.
    /// </summary>
    internal sealed class WordDesignTemplate : IWordDesignTemplate, ICrossfireTaskPaneUI
    {
        private readonly Microsoft.Office.Interop.Word.Application application;
        private readonly DialogsClientProvider dialogsClientProvider;
        private readonly IApplicationSettings applicationSettingsClient;
        private readonly DocumentClosedMonitor documentClosedMonitor;
        /// <summary>
        /// Filled together with designDocuments in GetDesignDocument and emptied together on close.
        /// The Word document is kept so that a task pane can be attached to its window and
        /// ActivateSheet can find a document by name.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, _Document> documents = new Dictionary<DocumentContainerIdentity, _Document>();
        private readonly Dictionary<DocumentContainerIdentity, WordDesignDocument> designDocuments = new Dictionary<DocumentContainerIdentity, WordDesignDocument>();
        /// <summary>
        /// One pane per document, made by GetTaskPaneControl and removed from the add-in's pane
        /// collection when the document closes.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, CustomTaskPane> taskPanes = new Dictionary<DocumentContainerIdentity, CustomTaskPane>();
        /// <summary>
        /// Gets an entry, set to true, the first time a document's pane is made visible. A
        /// SavedVisibility request reads it and shows the pane when there is no entry.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, bool> savedTaskPaneVisibility = new Dictionary<DocumentContainerIdentity, bool>();
        private bool ignoreEvents;
        private bool isOpeningWorkbook;
        /// <summary>
        /// Keeps the close handler from being subscribed more than once; it is set by the first
        /// GetDesignDocument call that makes a design document.
        /// </summary>
        private bool monitoringClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="WordDesignTemplate"/> class.
        /// </summary>
        /// <param name="application">The Word application.</param>
        /// <param name="dialogsClientProvider">The dialogs of the documents, shared by all of them.</param>
        /// <param name="applicationSettingsClient">The settings of the add-in.</param>
        /// <param name="documentClosedMonitor">Tells when a document has been closed.</param>
        public WordDesignTemplate(Microsoft.Office.Interop.Word.Application application, DialogsClientProvider dialogsClientProvider, IApplicationSettings applicationSettingsClient, DocumentClosedMonitor documentClosedMonitor)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            this.dialogsClientProvider = dialogsClientProvider ?? throw new ArgumentNullException(nameof(dialogsClientProvider));
            this.applicationSettingsClient = applicationSettingsClient ?? throw new ArgumentNullException(nameof(applicationSettingsClient));
            this.documentClosedMonitor = documentClosedMonitor ?? throw new ArgumentNullException(nameof(documentClosedMonitor));
        }

        /// <summary>
        /// Gets or sets the ribbon whose controls <see cref="InvalidateRibbonControl"/> refreshes.
        /// </summary>
        public GeneratedCustomUIManager Ribbon { get; set; }

        /// <summary>
        /// Gets the design document of the active Word document.
        /// </summary>
        public WordDesignDocument ActiveDesignDocument => this.GetDesignDocument(this.application.ActiveDocument);

        /// <summary>
        /// Gets the identity of the active Word document.
        /// </summary>
        public DocumentContainerIdentity ActiveDocumentId => this.application.ActiveDocument.GetDocumentContainerIdentity();

        /// <summary>
        /// Gets the design document of a Word document, made on first use: a document that keeps a
        /// folio opens it, any other gets new, empty document data.
        /// </summary>
        public WordDesignDocument GetDesignDocument(_Document document)
        {
            DocumentContainerIdentity id = document.GetDocumentContainerIdentity();
            // A cached design document is returned as it is, so state held on it lasts until the
            // document closes.
            if (this.designDocuments.TryGetValue(id, out WordDesignDocument designDocument))
            {
                return designDocument;
            }

            // The monitor hooks the window of Word, so it starts once there is a document window.
            if (!this.monitoringClose)
            {
                this.documentClosedMonitor.DocumentAfterClose += this.DocumentAfterClose;
                this.monitoringClose = true;
            }

            // Each document gets its own highlight info, while all documents share the dialogs
            // provider and the settings.
            designDocument = new WordDesignDocument(document, this.dialogsClientProvider, new DocumentHighlightInfo(), this.applicationSettingsClient);
            // Both entries are stored before the folio is read. Members that take an identity
            // index these dictionaries directly.
            this.documents[id] = document;
            this.designDocuments[id] = designDocument;

            string folio = designDocument.GetDocumentContent();
            // When the document holds no content (null or empty), it has no folio yet, so empty
            // document data is made for its identity. Otherwise the stored folio is opened with
            // the document's full path.
            if (string.IsNullOrEmpty(folio))
            {
                DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(id);
            }
            else
            {
                WordControlsInteractionManager.TheMgr.OpenDesignDocument(new WordDocumentProperties(id), folio, document.FullName);
            }

            return designDocument;
        }

        private void DocumentAfterClose(object sender, DocumentAfterCloseEventArgs e)
        {
            // The event carries the identity untyped; the cast takes it as a
            // DocumentContainerIdentity.
            var id = (DocumentContainerIdentity)e.DocumentContainerIdentity;
            // The closed document's link manager dialog is closed before its state is dropped.
            this.dialogsClientProvider.GetDialogsClient(id).CloseLinkManager();
            if (this.taskPanes.TryGetValue(id, out CustomTaskPane taskPane))
            {
                // Removing the pane from the add-in's collection takes it off the Word window. The
                // dictionary entry goes too, so a reopened document gets a new pane.
                Globals.ThisAddIn.CustomTaskPanes.Remove(taskPane);
                this.taskPanes.Remove(id);
            }

            // All per-document entries go, so GetDesignDocument sets up a document reopened under
            // the same identity again from its stored folio.
            this.savedTaskPaneVisibility.Remove(id);
            this.designDocuments.Remove(id);
            this.documents.Remove(id);
            WordControlsInteractionManager.TheMgr.CloseFolio(id, false);
        }

        /// <summary>
        /// Before the designer saves the active document, its folio is written into it.
        /// </summary>
        public void DesignerBeforeSave(object sender, EventArgs e)
        {
            // The folio saved is that of the active document; the sender is not read.
            _Document document = this.application.ActiveDocument;
            WordControlsInteractionManager.TheMgr.SaveFolio(document.GetDocumentContainerIdentity(), document.FullName, false);
        }

        private WordDesignDocument GetDesignDocument(DocumentContainerIdentity id)
        {
            // The indexer throws KeyNotFoundException for an identity that never went through
            // GetDesignDocument(_Document), or whose document has closed.
            return this.designDocuments[id];
        }

        #region ICrossfireTaskPaneUI

        public bool IsTaskPaneVisible(DocumentContainerIdentity documentContainerId)
        {
            // False when no pane has been made for the document yet.
            return this.taskPanes.TryGetValue(documentContainerId, out CustomTaskPane taskPane) && taskPane.Visible;
        }

        public void SetTaskPaneVisibility(DocumentContainerIdentity documentContainerId, TaskPaneVisibility newVisibility)
        {
            bool visible;
            // Example: ToggleVisibility on a document with no pane gives visible = true, because
            // IsTaskPaneVisible is false. SavedVisibility with no saved entry also shows the pane,
            // and Visible or any other value falls to the default and shows it.
            switch (newVisibility)
            {
                case TaskPaneVisibility.Hidden:
                    visible = false;
                    break;
                case TaskPaneVisibility.ToggleVisibility:
                    visible = !this.IsTaskPaneVisible(documentContainerId);
                    break;
                case TaskPaneVisibility.SavedVisibility:
                    if (!this.savedTaskPaneVisibility.TryGetValue(documentContainerId, out visible))
                    {
                        visible = true;
                    }

                    break;
                default:
                    visible = true;
                    break;
            }

            // Called for its side effect: it makes the pane when it is missing, so the indexer
            // below cannot fail. That in turn needs the document to be registered by
            // GetDesignDocument.
            this.GetTaskPaneControl(documentContainerId);
            CustomTaskPane taskPane = this.taskPanes[documentContainerId];
            taskPane.Visible = visible;
            // Only the first showing is recorded; hiding the pane later leaves the entry as it is.
            if (!this.savedTaskPaneVisibility.ContainsKey(documentContainerId) && visible)
            {
                this.savedTaskPaneVisibility[documentContainerId] = true;
            }
        }

        /// <summary>
        /// Gets the control of the document's task pane, which holds the tabbed pane of the designer;
        /// the pane is made, hidden, on first use, and the ribbon's Show links pane box follows it.
        /// </summary>
        public UserControl GetTaskPaneControl(DocumentContainerIdentity documentContainerId)
        {
            if (!this.taskPanes.TryGetValue(documentContainerId, out CustomTaskPane taskPane))
            {
                // The tabbed pane fills the user control and loads its controls from the Word
                // interaction manager.
                var tabbedPane = new TabbedPaneHostControl(documentContainerId) { Dock = DockStyle.Fill };
                tabbedPane.LoadControls(WordControlsInteractionManager.TheMgr);
                var control = new UserControl();
                control.Controls.Add(tabbedPane);
                // The pane belongs to the document's active window, so documents must hold the
                // identity. A newly added custom task pane starts hidden.
                taskPane = Globals.ThisAddIn.CustomTaskPanes.Add(control, CommonStrings.ProductName, this.documents[documentContainerId].ActiveWindow);
                // Any change of the pane's visibility, including the user closing it, makes the
                // ribbon read the Show links pane box again.
                taskPane.VisibleChanged += (sender, e) => this.InvalidateRibbonControl(WordRibbonView.ShowLinksPaneCheckBoxId);
                this.taskPanes[documentContainerId] = taskPane;
            }

            return taskPane.Control;
        }

        #endregion

        #region IWordDesignTemplate

        public void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger)
        {
            // Same as the full overload with no message, in black.
            this.ShowLinkManager(path, linkedFolioDisplayInfo, noteTagger, string.Empty, Color.Black);
        }

        public void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger, string message, Color messageColor)
        {
            // The dialog opens for the active document, over its window, with a new link manager
            // model on each call.
            WordDesignDocument designDocument = this.ActiveDesignDocument;
            DocumentContainerIdentity id = designDocument.GetDocumentContainerIdentity();
            this.dialogsClientProvider.GetDialogsClient(id).ShowLinkManager(
                designDocument.ApplicationWindow,
                new LinkManagerModel(id, noteTagger, this.applicationSettingsClient),
                linkedFolioDisplayInfo,
                path,
                message,
                messageColor);
        }

        public void CloseLinkManager()
        {
            this.dialogsClientProvider.GetDialogsClient(this.ActiveDocumentId).CloseLinkManager();
        }

        #endregion

        #region IDesignTemplate

        public void ActivateSheet(string sheetName)
        {
            // A Word document is the one sheet of its folio, named as the document.
            _Document document = this.documents.Values.FirstOrDefault(d => d.Name == sheetName);
            document?.Activate();
        }

        public void Activate(string sheetName, RangeSelectionInfo range)
        {
            this.Activate(sheetName, range.BlockKey);
        }

        public void Activate(string sheetName, DetailBlockKey blockKey)
        {
            // When no document matched, the region is still looked up in the document that was
            // already active.
            this.ActivateSheet(sheetName);
            this.ActiveDesignDocument.ActivateRegion(blockKey);
        }

        public void ClearValue(TemplateRegion region)
        {
            // Word keeps no spreadsheet values in the template regions: there is nothing to clear.
        }

        public void SetStatusBarMessage(string message)
        {
            this.application.StatusBar = message;
        }

        public void SetScreenUpdating(bool value, out bool oldValue)
        {
            // The old value comes back so the caller can restore it later; the other Set methods
            // with an out value follow the same pattern.
            oldValue = this.application.ScreenUpdating;
            this.application.ScreenUpdating = value;
        }

        public void SetPagination(bool flag, out bool origFlag)
        {
            origFlag = this.application.Options.Pagination;
            this.application.Options.Pagination = flag;
        }

        public void SetIgnoreEvents(bool value, out bool oldValue)
        {
            oldValue = this.ignoreEvents;
            this.ignoreEvents = value;
        }

        public bool GetIgnoreEvents()
        {
            return this.ignoreEvents;
        }

        public void SetDisplayAlerts(bool value, out bool oldValue)
        {
            // Any alert level other than none reads as true. Setting true always gives
            // wdAlertsAll, so a saved wdAlertsMessageBox level comes back as wdAlertsAll.
            oldValue = this.application.DisplayAlerts != WdAlertLevel.wdAlertsNone;
            this.application.DisplayAlerts = value ? WdAlertLevel.wdAlertsAll : WdAlertLevel.wdAlertsNone;
        }

        public void SetIsOpeningWorkbook(bool flag, out bool origFlag)
        {
            origFlag = this.isOpeningWorkbook;
            this.isOpeningWorkbook = flag;
        }

        public TemplateRegion[] GetSelectedRegions()
        {
            return this.ActiveDesignDocument.GetSelectedRegions();
        }

        public TemplateRegion GetSelectedTemplateRegion()
        {
            return this.ActiveDesignDocument.GetActiveTemplateRegion();
        }

        public bool WorkbookSaved
        {
            get { return this.ActiveDesignDocument.Saved; }
            set { this.ActiveDesignDocument.Saved = value; }
        }

        public string[] GetSheetNames()
        {
            return this.ActiveDesignDocument.GetSheetNames();
        }

        public void GetSummaryRowPosInfo(string sheetName, bool isRow, ref bool isSumaryRowLast)
        {
            // A Word document has no summary rows or columns: the caller's value stands.
        }

        public string GetActiveSheetName()
        {
            // With no open document, null is returned instead of reading ActiveDocument.
            return this.application.Documents.Count == 0 ? null : this.ActiveDesignDocument.GetActiveSheetName();
        }

        public void SetDocumentSaved(DocumentContainerIdentity documentId, bool saved)
        {
            // Goes by identity, so a document other than the active one can be marked saved or not
            // saved; an unknown identity throws.
            this.GetDesignDocument(documentId).Saved = saved;
        }

        public bool IsProtected()
        {
            return this.ActiveDesignDocument.IsProtected();
        }

        /// <summary>
        /// Gets a value indicating whether the document can be edited: the designer works on local
        /// documents, which no other session holds.
        /// </summary>
        public bool IsEditable => true;

        public void SetDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> designObjects, ref DesignModeCollections<ExcelFormat> origFormatCol, bool designOn)
        {
            // The design mode display marks cells of a workbook; a Word document has none.
        }

        public bool IsDraggingMetaData { get; set; }

        public void InvalidateRibbonControl(string controlID)
        {
            // A null id refreshes every control. Before Ribbon is set, both branches do nothing.
            if (controlID == null)
            {
                this.Ribbon?.InvalidateAllControls();
            }
            else
            {
                this.Ribbon?.InvalidateControl(controlID);
            }
        }

        public bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock)
        {
            return this.ActiveDesignDocument.TryGetNoteblock(sheetName, noteblockId, out noteblock);
        }

        public IDocumentProperties GetDocumentProperties()
        {
            // A new properties object on each call, carrying only the active document's identity.
            return new WordDocumentProperties(this.ActiveDocumentId);
        }

        public string GetDocumentContent()
        {
            return this.ActiveDesignDocument.GetDocumentContent();
        }

        public void SaveDesignDocument()
        {
            this.ActiveDesignDocument.SaveDesignDocument();
        }

        public void SetContentSectionTitle(Guid contentId, string newTitle)
        {
            this.ActiveDesignDocument.UpdateContentSectionTitle(contentId, newTitle);
        }

        public IEnumerable<string> GetParentSectionIds(DetailBlockKey key)
        {
            string sectionId = this.GetParentSectionId(key);
            // A block has at most one parent section here: a null or empty id gives an empty
            // sequence, and any other id gives a one-item array.
            return string.IsNullOrEmpty(sectionId) ? Enumerable.Empty<string>() : new[] { sectionId };
        }

        public string GetParentSectionId(DetailBlockKey key)
        {
            return this.ActiveDesignDocument.GetParentSectionId(key);
        }

        public string GetParentSectionId(Guid blockId)
        {
            return this.ActiveDesignDocument.GetParentSectionId(blockId);
        }

        public void SetDesignerMultiUserMode(bool isMultiUserMode)
        {
            // The flag is set on the active design document only; other open documents keep their
            // own.
            this.ActiveDesignDocument.IsFolioInMultiUserMode = isMultiUserMode;
        }

        public bool PublishExcelLink(string myRangeName, string newFileName, object myRange, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo)
        {
            return this.ActiveDesignDocument.PublishExcelLink(myRangeName, newFileName, myRange, rowIds, colIds, ref tableBlockId, out errorInfo);
        }

        public void HighlightDestination(Guid blockId)
        {
            this.ActiveDesignDocument.HighlightDestination(blockId);
        }

        public bool CrossfireLinkInsideTable(Guid blockId)
        {
            return this.ActiveDesignDocument.CrossfireLinkInsideTable(blockId);
        }

        public void HighlightDestinationParagraph(Guid blockId)
        {
            this.ActiveDesignDocument.HighlightDestinationParagraph(blockId);
        }

        public bool DisplayRefreshedExcelLinkData(DocumentContainerIdentity id, object lui, SourceExcelLinkDetail sourceExcelLinkDetail, DestinationWordLinkDetail destinationWordLink, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, DetailTable oldDetailTable, ref DetailTable newDetailTable, out ErrorInfo errorInfo)
        {
            // This member and TryUpdateTableWithAsposeExcelData go by identity, so a refresh
            // reaches its document even when another document is active.
            return this.GetDesignDocument(id).DisplayRefreshedExcelLinkData(lui, sourceExcelLinkDetail, destinationWordLink, rowIds, colIds, oldDetailTable, ref newDetailTable, out errorInfo);
        }

        public bool CurrentSelectionInsideTable()
        {
            return this.ActiveDesignDocument.CurrentSelectionInsideTable();
        }

        public bool TryUpdateTableWithAsposeExcelData(DetailTable detailTable, DocumentContainerIdentity id, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage)
        {
            return this.GetDesignDocument(id).TryUpdateTableWithAsposeExcelData(detailTable, asposeWb, rangeName, rowIds, colIds, out errorMessage);
        }

        public bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId)
        {
            return this.ActiveDesignDocument.TryCreateCellLevelLink(value, sourceRangeName, isFromTaggingParagraph, out cellId);
        }

        public bool UpdateBookMarkValue(string nfcId, string value)
        {
            return this.ActiveDesignDocument.UpdateBookMarkValue(nfcId, value);
        }

        public bool IsValidWordLocation(Guid id)
        {
            return this.ActiveDesignDocument.IsValidWordLocation(id);
        }

        /// <summary>
        /// The designer works on local documents: nothing in them is checked out to another user.
        /// </summary>
        public bool IsSelectionCheckedOutToCurrentUser()
        {
            return true;
        }

        public OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId, List<ContentSection> contentSections)
        {
            return this.ActiveDesignDocument.BuildOrphanedItem(nfc, blockId, contentSections);
        }

        public bool IsShowingDetailTaggingParagraph => this.ActiveDesignDocument.IsShowingDetailTaggingParagraph;

        public void ApplyCrossfireLinkTreeItem(object item)
        {
            this.ActiveDesignDocument.ApplyCrossfireLinkTreeItem(item);
        }

        public bool DoesSelectionContainMarkup()
        {
            return this.ActiveDesignDocument.DoesSelectionContainMarkup();
        }

        public bool DoesSelectionSpanMarkup()
        {
            return this.ActiveDesignDocument.DoesSelectionSpanMarkup();
        }

        public DetailTable GetDetailTableFromSelection()
        {
            return this.ActiveDesignDocument.GetDetailTableFromSelection();
        }

        public void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs)
        {
            this.ActiveDesignDocument.RemoveContentControlsForPerformance(blockIds, out removedCCs);
        }

        public void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs)
        {
            this.ActiveDesignDocument.ReApplyContentControl(removedCCs);
        }

        public void RunReviewFilter(FilterParameterPackage filterParameters)
        {
            // The filter runs through the interaction manager for the active document, not through
            // the design document.
            WordControlsInteractionManager.TheMgr.RunReviewFilter(this.ActiveDocumentId, filterParameters);
        }

        /// <summary>
        /// Gets a value indicating whether results update at once: Word does not calculate, so
        /// nothing waits on a calculation.
        /// </summary>
        public bool IsCalculationAutomatic => true;

        public void SetFolioInDesignDocument(DocumentContainerIdentity id, string xmlFilePath)
        {
            this.GetDesignDocument(id).SetFolioInDesignDocument(xmlFilePath);
        }

        #endregion
    }
}
