using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Client.DocumentInterface.Data;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Common.Office;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace Jalvono.MAX.Client.DocumentInterface
{
    // The review tree must be refreshed if any changes are made to content.
    public enum UpdateLinkOptions
    {
        /// <summary>
        /// The values are numbered in order from 0: each scope of current section or checked out
        /// content comes in three forms, all, tables only or narratives only.
        /// </summary>
        UpdateCurrentSectionAll = 0,
        UpdateCurrentSectionTables,
        UpdateCurrentSectionNaratives,
        UpdateCheckedOutAll,
        UpdateCheckedOutTables,
        UpdateCheckedOutNaratives
    }

    // Allows flags to be set instead of a single value, so that more than
    // one excel selection is supported at a time.
    [Flags]
    public enum ExcelSelectionTypes
    {
        None = 0x0,
        Cell = 0x1,
        Row = 0x2,
        Column = 0x4,
    }

    public enum ExcelSelection
    {
        Cell = 0,
        Row,
        Col,
        Folio,
        /// <summary>
        /// Marks an entry that fits any kind of selection.
        /// </summary>
        Any               // Used for CatalogEntry entries.  
    }

    public enum TaskPaneVisibility
    {
        Hidden,         // Hides the crossfire task pane.
        Visible,        // Shows the crossfire task pane.
        ToggleVisibility,   // Toggles the visibility of the crossfire task pane.
        /// <summary>
        /// SavedVisibility takes its state from the value saved when the pane was first shown,
        /// instead of setting visible or hidden directly.
        /// </summary>
        SavedVisibility     // Either hides or shows the crossfire task pane, depends on its saved value at the first time it is made visible.
    }

    namespace ApplicationInterfaces
    {
        /// <summary>
        /// Application-level operations for documents, help and folio saving and closing.
        /// </summary>
        public interface IApplicationControls
        {
            #region Public Method Declarations

            /// <summary>
            /// This method will notify the document side that the document has changed somehow and should be notified.
            /// </summary>
            /// <param name="documentContainerId">The id of the params changed</param>
            /// <param name="isOpeningDocument">True if the document is opening, false if it is closing.</param>
            void DocumentChangedHandler(DocumentContainerIdentity documentContainerId, bool isOpeningDocument);

            // Displays help for the application.
            void ShowHelp();

            // Save As/Local Save.
            void SaveFolio(DocumentContainerIdentity id, string documentPath, bool saveAs);

            // Initializes the Content Designer.
            void InitializeDocumentDataManager();

            // Switches to the Folio Review Tab
            void SelectFolioReviewTab();

            // Opens a design document (single user not local)
            bool OpenDesignDocument(IDocumentProperties documentProperties, string documentContent, string documentPath);

            // Closes the current folio
            void CloseFolio(DocumentContainerIdentity documentContainerId, bool appClosing);
            #endregion
        }

        /// <summary>
        /// Controls the crossfire task pane that belongs to each document container.
        /// </summary>
        public interface ICrossfireTaskPaneUI
        {
            /// <summary>
            /// Checks the visibility status of the crossfire task pane.  
            /// </summary>
            /// <returns> true if the task pane is visible. Otherwise false.</returns>
            bool IsTaskPaneVisible(DocumentContainerIdentity documentContainerId);

            /// <summary>
            /// Changes the visibility status of the crossfire task pane.  
            /// </summary>
            /// <param name="newVisibility"> specifies the setting for the visibility of the crossfire task pane.</param>
            void SetTaskPaneVisibility(DocumentContainerIdentity documentContainerId, TaskPaneVisibility newVisibility);

            UserControl GetTaskPaneControl(DocumentContainerIdentity documentContainerId);
        }

        /// <summary>
        /// Operations a design document offers to the engine and the UI. The Set* methods that take
        /// an out origFlag hand back the earlier value so the caller can restore it afterwards.
        /// </summary>
        public interface IDesignTemplate
        {
            #region Public Method Declarations

            // Activates the passed sheet name.
            void ActivateSheet(string sheetName);

            // Activates the range for the given sheet name and selection.
            void Activate(string sheetName, RangeSelectionInfo range);

            // Activates the range for the given sheet name and it's key.
            void Activate(string sheetName, DetailBlockKey blockKey);

            // Clears the value for the given template region.
            void ClearValue(TemplateRegion region);

            // Sets the string that will appear in the status bar of the Excel application.
            void SetStatusBarMessage(string message);

            // Stops screen redrawing so that the Excel environment doesn't flash during
            // various and sundry activities like tree building, etc.
            void SetScreenUpdating(bool value, out bool oldValue);

            // Enables or disables pagination in the Excel document.
            void SetPagination(bool flag, out bool origFlag);

            // Since the underlying engine uses events to generate the folio document, we
            // need to supress the events for table deletion and other interactions.
            // This allows us to do so without invoking a separate workflow for the
            // engine that discards events that are of no relevance to the GUI.
            void SetIgnoreEvents(bool value, out bool oldValue);

            // Gets the ignore events status.
            bool GetIgnoreEvents();

            // Enables or disables alerts in Excel.
            void SetDisplayAlerts(bool value, out bool oldValue);

            /// <summary>
            /// Sets the flag that marks a workbook as currently opening, and returns its earlier
            /// value through origFlag.
            /// </summary>
            void SetIsOpeningWorkbook(bool flag, out bool origFlag);

            // Returns all the selected tempalte regions constructed from the Excel Workbook.
            TemplateRegion[] GetSelectedRegions();

            // Returns the selected regions constructed from the Excel Workbook.
            // If nothing is selected, this returns null.
            TemplateRegion GetSelectedTemplateRegion();
            #endregion

            #region Properties

            bool WorkbookSaved { get; set; }

            // Returns an array of sheet names from the design workbook.
            string[] GetSheetNames();

            /// <summary>
            /// Reports through the ref argument whether the summary row or column comes last on the
            /// given sheet.
            /// </summary>
            void GetSummaryRowPosInfo(string sheetName, bool isRow, ref bool isSumaryRowLast);

            // Returns the name of the Active sheet.
            string GetActiveSheetName();

            // Sets the document saved flag.
            void SetDocumentSaved(DocumentContainerIdentity documentId, bool saved);

            // Returns true if the document is protected against changes or if
            // the session cannot edit the document.
            bool IsProtected();

            // Returns true if the document session matches the negotiated editing
            // session in the document store.
            bool IsEditable { get; }

            // Simple method that is needed by the engine
            void SetDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> designObjects, ref DesignModeCollections<ExcelFormat> origFormatCol, bool designOn);

            // Gets and sets to indicate whether drag and drop operations are being performed
            // on the design document.
            bool IsDraggingMetaData { get; set; }

            void InvalidateRibbonControl(string controlID);

            /// <summary>
            /// Tries to get noteblock.
            /// </summary>
            /// <returns>noteblock tagger if found.</returns>
            bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock);

            IDocumentProperties GetDocumentProperties();

            /// <summary>
            /// returns excel content as string.
            /// </summary>
            /// <returns></returns>
            string GetDocumentContent();

            void SaveDesignDocument();

            void SetContentSectionTitle(Guid contentId, string newTitle);

            IEnumerable<string> GetParentSectionIds(DetailBlockKey key);

            string GetParentSectionId(DetailBlockKey key);

            string GetParentSectionId(Guid blockId);

            void SetDesignerMultiUserMode(bool isMultiUserMode);

            /// <summary>
            /// Returns false and fills errorInfo on failure. tableBlockId is both read and updated.
            /// </summary>
            bool PublishExcelLink(string myRangeName, string newFileName, object myRange, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo);

            void HighlightDestination(Guid blockId);

            bool CrossfireLinkInsideTable(Guid blockId);

            void HighlightDestinationParagraph(Guid blockId);

            /// <summary>
            /// Updates TableLink - data in Word.
            /// </summary>
            /// <param name="id"></param>
            /// <param name="lui"></param>
            /// <param name="sourceExcelLinkDetail"></param>
            /// <param name="destinationWordLink"></param>
            /// <param name="rowIds"></param>
            /// <param name="colIds"></param>
            /// <param name="oldDetailTable"></param>
            /// <param name="newDetailTable"></param>
            /// <param name="errorInfo"></param>
            /// <returns></returns>
            bool DisplayRefreshedExcelLinkData(DocumentContainerIdentity id, object lui, Jalvono.MAX.Common.Data.Linking.SourceExcelLinkDetail sourceExcelLinkDetail, Jalvono.MAX.Common.Data.Linking.DestinationWordLinkDetail destinationWordLink, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, DetailTable oldDetailTable, ref DetailTable newDetailTable, out ErrorInfo errorInfo);

            bool CurrentSelectionInsideTable();

            /// <summary>
            /// Returns false with errorMessage set when the table cannot be updated. asposeWb is
            /// passed as object.
            /// </summary>
            bool TryUpdateTableWithAsposeExcelData(Jalvono.MAX.Common.Data.DetailTable detailTable, DocumentContainerIdentity id, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage);

            /// <summary>
            /// Returns the id of the linked cell through cellId.
            /// </summary>
            bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId);

            bool UpdateBookMarkValue(string nfcId, string value);

            bool IsValidWordLocation(Guid id);

            bool IsSelectionCheckedOutToCurrentUser();

            /// <summary>
            /// Builds orphaned item.
            /// </summary>
            OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId, List<Jalvono.MAX.Common.Data.DocumentContent.ContentSection> contentSections);

            /// <summary>
            /// Indicates if the current cell selection is within Detail Tagging Paragraph
            /// </summary>
            bool IsShowingDetailTaggingParagraph { get; }

            /// <summary>
            /// Will display information about the right click selected item.
            /// </summary>
            /// <param name="item"></param>
            void ApplyCrossfireLinkTreeItem(object item);

            /// <summary>
            /// Does the selection contain markup.
            /// </summary>
            bool DoesSelectionContainMarkup();

            /// <summary>
            /// Does the selection span markup.
            /// </summary>
            bool DoesSelectionSpanMarkup();

            /// <summary>
            /// Get the detail table based on the selection
            /// </summary>
            DetailTable GetDetailTableFromSelection();

            /// <summary>
            /// remove content controls under the given blockId in order to apply them back after to avoid undesired merged content controls 
            /// that can appear after dragging a detail table.
            /// </summary>
            /// <param name="blockIds"></param>
            void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs);

            /// <summary>
            /// Re apply the content control that removed while performing design mode operation for performance.
            /// </summary>
            /// <param name="removedCCs"></param>
            void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs);

            /// <summary>
            /// Apply filters to review tree.
            /// </summary>
            void RunReviewFilter(FilterParameterPackage filterParameters);

            /// <summary>
            /// Returns a value that describes whether all charts should calculate and update their values when a
            /// modification is made to the calcuation areas. Will return TRUE if yes, else FALSE
            /// </summary>
            /// <returns></returns>
            bool IsCalculationAutomatic { get; }

            /// <summary>
            /// Points the design document's folio at the XML file at the given path.
            /// </summary>
            void SetFolioInDesignDocument(DocumentContainerIdentity id, string xmlFilePath);
            #endregion
        }

        // Depending on the type of document we're working with (worksheet, template, dynamic folio)
        // and where it comes from (word, excel), we'll need to provide different services
        // (open, save, close) for each client document type.  The document properties
        // defines those services so that would-be code clones can reuse the same basic
        // workflow and simply provide the specific implementation for their client document.
        // For example, the worksheet type is never saved, so those properties are empty.
        // Similarly, dynamic folios are backed by a temporary physical file, so we'll
        // need to delete the file once its closed (there's no reason to hang onto it at all)
        // so the destroy method in the document properties takes care of that.
        // This all allows the FolioViewer container, which wraps all Aspose and Excel
        // operations, to take a multi-purpose approach to svaing, printing, etc. so that
        // the same code can serve Excel and Word workflows. 
        public interface IDocumentProperties
        {
            /// <summary>
            /// The object type of the document, together with its type when saved locally.
            /// </summary>
            ObjectType GetDocumentObjectType();
            ObjectType GetLocalDocumentObjectType();

            /// <summary>
            /// The filter and default extension used by the local file open dialog.
            /// </summary>
            string GetLocalFileOpenFilterOption();

            string GetLocalFileOpenDefaultExt();

            OfficeAppType ApplicationType { get; }
            DocumentContainerIdentity ContainerId { get; }
        }

        /// <summary>
        /// Reads and writes tagging markup on noteblocks, paragraphs and cells.
        /// </summary>
        public interface INoteTagger
        {
            NoteblockInfo MyNoteblockInfo
            {
                get;
            }

            // Returns the Noteblock associated with this note tagger.
            NoteblockInfo GetNoteblockInfo();

            // Sets the markup at the row level for detail-tagging.
            bool SetDetailLevelMarkup(DocumentNuggetFolioCache nfc, DetailBlockKey blockKey, bool replaceExistingMarkup);

            /// <summary>
            /// Get the markup for Paragraph level tagging.
            /// </summary>
            /// <param name="blockId"></param>
            /// <returns>ObjectInfoOwner source of information to tag at this level.</returns>
            DocumentNuggetFolioCache GetParagraphLevelMarkup(string blockId);

            /// <summary>
            /// Get the markup for Cell level tagging.
            /// </summary>
            /// <param name="tableId"></param>
            /// <param name="cellId"></param>
            /// <returns></returns>
            DocumentNuggetFolioCache GetCellLevelMarkup(string tableId, string cellId);

            // Removes markup from the row specified.
            void RemoveMarkup(DetailBlockKey blockKey);

            /// <summary>
            /// Removes markup.
            /// </summary>
            /// <param name="blockKey"></param>
            /// <param name="ignoreComments"></param>
            void RemoveMarkup(DetailBlockKey blockKey, bool ignoreComments);

            // Activates (selects) the passed block key.  (Necessary for tooltip display.)
            void ActivateRegion(DetailBlockKey blockKey);

            // Returns true if text is selected.
            bool IsTextSelected();

            /// <summary>
            /// Use to determine if selection is within Section
            /// </summary>
            /// <param name="sectionName"></param>
            bool IsSelectionPartOfLockedSection(out string sectionName, out string sectionId);

            bool IsCursorInTable();

            void ShowDetailTaggingParagraph();

            /// <summary>
            /// Returns an array of noteblock ids, ordered by their vertical position in a section.
            /// </summary>
            /// <param name="sectionID"></param>
            /// <returns></returns>
            List<string> GetOrderedMarkupIdsFromSection(string sectionID);

            /// <summary>
            /// Returns an array of noteblock ids, ordered by their vertical position across all of the document.
            /// </summary>
            /// <returns></returns>
            List<string> GetOrderedMarkupIds();
        }

        public interface IWordDesignTemplate : IDesignTemplate
        {
            void ShowLinkManager(string path, IEnumerable<Jalvono.MAX.Common.Data.Linking.LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger);

            void ShowLinkManager(string path, IEnumerable<Jalvono.MAX.Common.Data.Linking.LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger, string message, System.Drawing.Color messageColor);

            void CloseLinkManager();
        }
    }
}
