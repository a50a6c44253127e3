using System;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Security.Principal;
using ElvaVio.Common;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows;
using Resources = ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using Briterel.Crossfire.DesignerControls.Events;
using Briterel.Crossfire.Managers.DesignerManager;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Briterel.Crossfire.Presenters.Events;
using ApplicationInterfaces = Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Managers = Jalvono.MAX.Crossfire.Managers;
using Document = Jalvono.MAX.Crossfire.Data.Document;
using Data = Jalvono.MAX.Crossfire.Data;
using DataCommon = Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// ControlsInteractionManager class to manage the data in the ribbon's controls
    /// </summary>
    public class ControlsInteractionManager
        : ControlsInteractionManager<ControlsInteractionManager, UserControl>
    {
        /// <summary>
        /// Selects the review tab of the task pane.
        /// </summary>
        public override void SelectFolioReviewTab()
        {
            // The view model is assigned by subclasses or elsewhere and can still be null before
            // the task pane is created, so the tab change is skipped then.
            if (TaskPaneViewModel != null)
                TaskPaneViewModel.SelectedTab = TaskPaneTab.Review;
        }
    }

    /// <summary>
    /// ControlsInteractionManager class to manage the data in the ribbon's controls
    /// </summary>
    public abstract class ControlsInteractionManager<TManager, TTaskPaneControl>
        : ApplicationInterfaces.IApplicationControls, IDesignerManager
        where TManager : ControlsInteractionManager<TManager, TTaskPaneControl>, new()
        where TTaskPaneControl : UserControl
    {
        /// <summary>
        /// Reference to this object's single instance.
        /// </summary>
        public static TManager TheMgr { get; } = new TManager();

        /// <summary>
        /// The router is created once per manager; since TheMgr is a static singleton, every caller
        /// shares this one router for the life of the process.
        /// </summary>
        private readonly DesignerEventRouter designerEventRouter = new DesignerEventRouter();
        public IDesignerEventRouter DesignerEventRouter => designerEventRouter;

        public IDesignerDataProvider DesignerDataProvider { get; } =
            new DesignerDataProvider();

        /// <summary>
        /// Gets the main user control for the task pane for the current document.
        /// NOTE: The default control contain other controls and this call walks the child list
        ///     looking for the correct control to return.
        /// </summary>
        /// <returns>The TTaskPaneControl for this document or null.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "Cannot use type and value param together")]
        public TTaskPaneControl GetTaskPaneControl()
        {
            // The container id is read before the cast check, so MyDesignTemplate must not be null
            // even when it turns out not to host a task pane.
            var id = Data.DocumentData.MyDesignTemplate.GetDocumentProperties().ContainerId;
            var taskPaneContainer = Data.DocumentData.MyDesignTemplate as ApplicationInterfaces.ICrossfireTaskPaneUI;

            if (taskPaneContainer == null)
                return null;

            var taskPaneControl = taskPaneContainer.GetTaskPaneControl(id);

            if (taskPaneControl == null)
                return null;

            // Find control
            return taskPaneControl.Controls.OfType<TTaskPaneControl>().FirstOrDefault();
        }




        /// <summary>
        /// Selects the review tab of the task pane.
        /// </summary>
        public abstract void SelectFolioReviewTab();

        /// <summary>
        /// Gets the view model of the task pane.
        /// </summary>
        public TaskPaneViewModel TaskPaneViewModel { get; protected set; }



        /// <summary>
        /// Initialize the DocumentDataManager with this object.
        /// </summary>
        public void InitializeDocumentDataManager()
        {
            // Set the incoming controls mgr
            Managers.DocumentDataManager.TheMgr.MyAppControls = TheMgr;
        }




        /// <summary>
        /// Do whatever is required when the current loaded document changes.
        /// </summary>
        /// <param name="documentContainerId">The document ID whose controls should be activated.</param>
        /// <param name="isOpeningDocument">True if the document is being opened, false if just becoming the active document.</param>
        public virtual void DocumentChangedHandler(DocumentContainerIdentity documentContainerId, bool isOpeningDocument)
        {
            Managers.DocumentDataManager.TheMgr.RaiseLoadedDocumentChangedEvent(documentContainerId);
        }

        public void ShowHelp()
        {
            string helpUrl = Strings.OfficeConnectHelpUrl;
            // Only an absolute URI is handed to Process.Start, which opens it with the system's
            // default handler; a relative or malformed setting shows a message instead.
            if (Uri.TryCreate(helpUrl, UriKind.Absolute, out _))
                Process.Start(helpUrl);
            else
                ApplicationMessageBox.Show(Strings.OfficeConnectHelpNotValid);
        }

        /// <summary>
        /// Save the file locally.
        /// </summary>
        private static bool SaveLocalFile(DocumentContainerIdentity id, string filename, bool saveAs)
        {
            try
            {
                TimingEventSource.Log.EventStarted(EventType.SaveFolioLocal, filename);

                // A template that is not editable still counts as a successful save: the
                // definition is not embedded, but true is returned and the folio is marked
                // unchanged.
                if (Data.DocumentData.MyDesignTemplate.IsEditable)
                {
                    TimingEventSource.Log.SubEventStarted(EventType.SaveFolioLocal, EventType.SaveReportDefinitionLocal, string.Empty);
                    SetReportDefinition(id, filename, saveAs);
                    TimingEventSource.Log.SubEventCompleted(EventType.SaveFolioLocal, EventType.SaveReportDefinitionLocal, string.Empty);
                }

                TimingEventSource.Log.EventCompleted(EventType.SaveFolioLocal, filename);
                return true;
            }
            catch (Exception e) when (!e.IsCriticalException())
            {
                Logger.LogException(e, "Failed to save file.");
                return false;
            }
        }

        /// <summary>
        /// Embed the current document with the current configuration.
        /// </summary>
        private static void SetReportDefinition(DocumentContainerIdentity documentContainerId, string fileName, bool saveAs)
        {
            // The header is filled from the file name alone and its identity fields are then
            // copied onto the nugget info, so the embedded definition's name and key follow the
            // file being saved.
            DataCommon.LibraryHeaderBase header = new DataCommon.LibraryObjectHeader();
            DataCommon.LibraryHeaderBase.BuildLocalHeaderWithExtension(header, fileName);

            var docData = Managers.DocumentDataManager.TheMgr.GetDocumentData(documentContainerId);
            DataCommon.NuggetInfo info = docData.MyNuggetInfo;
            info.MyObjectType = header.MyObjectType;
            info.ObjectRelativeLocation = header.ObjectRelativeLocation;
            info.ObjectName = header.ObjectName;
            info.ObjectUniqueKey = header.ObjectUniqueKey;
            // Stored in UTC; on Save As the same instant becomes the creation date, so a saved-as
            // copy has DateCreated equal to DateModified.
            DateTime modified = DateTime.Now.ToUniversalTime();
            info.DateModified = modified;

            if (saveAs)
                info.DateCreated = modified;

            info.ModifiedBy = new DataCommon.UserKey(Managers.LocalCacheMgr.TheMgr.CurrentUserName);

            Logger.WriteVerbose("Gathering document data for save...");

            var document = Managers.DocumentDataManager.TheMgr.GetCrossfirePersistentData(documentContainerId);

            // GetTempFileName creates an empty zero-byte file, so this path exists even when the
            // document below is not Word data and nothing is written to it.
            var persistFileName = System.IO.Path.GetTempFileName();

            Logger.WriteInformation("Saving custom XML for '{0}' to temp file '{1}'.", fileName, persistFileName);

            if (document is Document.WordDocumentData wordDoc)
                new Data.DocumentDataWrapper<Document.WordDocumentData>(wordDoc).WriteToFile(persistFileName);

            Logger.WriteVerbose("Adding custom XML to Office document.");
            // Write document data to file
            Data.DocumentData.MyDesignTemplate.SetFolioInDesignDocument(documentContainerId, persistFileName);
            System.IO.File.Delete(persistFileName);
        }

        public void SaveFolio(DocumentContainerIdentity id, string documentPath, bool saveAs)
        {
            var curCursor = Cursor.Current;

            // Events are suppressed while saving so that changes made to the document here do not
            // feed back into the designer; the previous value is captured so nested callers get
            // their own setting back in the finally block.
            Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out bool currValue);

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                var wbd = Managers.DocumentDataManager.TheMgr.GetWordDocumentData(id);
                if (wbd == null)
                    return;

                DataCommon.FolioProperties folioProperties = wbd.MyFolioProperties;
                // Sheet info is cleared before saving so it is not written into the embedded
                // definition; OpenFolio clears the same field after loading.
                folioProperties.FolioSheetInfo = null;

                try
                {
                    // SaveLocalFile catches its own non-critical exceptions and returns false, so
                    // this catch only sees exceptions thrown outside that inner try.
                    if (SaveLocalFile(id, documentPath, saveAs) == false)
                    {
                        ApplicationMessageBox.Show(string.Format(CultureInfo.CurrentCulture,
                            Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.ClientApp.FailToSaveFile"), documentPath));
                        return;
                    }
                }
                catch (Exception e) when (!e.IsCriticalException())
                {
                    ApplicationMessageBox.Show(
                        string.Format(CultureInfo.CurrentCulture, Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("Crossfire.ClientApp.SaveFailureWarning"), e.Message) + Environment.NewLine + Environment.NewLine +
                        Jalvono.MAX.Common.Resources.StringResourceUtility.GetString("ContactSupport"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.LogException(e);
                    return;
                }

                // Set the document saved state (only if everything worked correctly above
                Managers.DocumentDataManager.TheMgr.SetFolioChanged(id, false);
            }
            finally
            {
                // Restores the caller's value rather than forcing false, so a save started while
                // events were already ignored leaves them ignored.
                Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(currValue, out _);
                Cursor.Current = curCursor;
            }
        }


        /// <summary>
        /// Prompt the user for the file to open and return the path.
        /// </summary>
        /// <param name="documentProperties">Document properties with which to filter the dialog.</param>
        /// <param name="dialogTitle">[Optional] The dialog title.</param>
        /// <param name="applicationSettingsClient"></param>
        /// <returns>The file name to open or null if the user cancels.</returns>
        protected string PromptForOpenFileLocation(ApplicationInterfaces.IDocumentProperties documentProperties, string dialogTitle, IApplicationSettings applicationSettingsClient)
        {
            string fileName = null;

            if (documentProperties == null)
                documentProperties = new Document.ExcelDocumentProperties();

            using (OpenFileDialog open = new OpenFileDialog())
            {
                // Document type
                open.Filter = documentProperties.GetLocalFileOpenFilterOption();

                // Remember to Integrations MUST use a filter here or it defaults to "*.exe".
                open.DefaultExt = documentProperties.GetLocalFileOpenDefaultExt();

                // Setup the dialog properties...
                open.ShowHelp = false;
                open.ValidateNames = true;
                open.CheckFileExists = true;
                open.CheckPathExists = true;
                open.Multiselect = false;
                open.InitialDirectory = applicationSettingsClient.DefaultInitialDirectory;

                if (!string.IsNullOrEmpty(dialogTitle))
                    open.Title = dialogTitle;

                if (open.ShowDialog(ApplicationMessageBox.DefaultOwner) == DialogResult.OK)
                {
                    fileName = open.FileName;

                    // Update cached value so it persists in settings
                    applicationSettingsClient.DefaultInitialDirectory = System.IO.Path.GetDirectoryName(fileName);
                }

                return fileName;
            }
        }

        /// <summary>
        /// Open a new sample folio (or template) and set the owner as the specified name.
        /// </summary>
        public bool OpenDesignDocument(ApplicationInterfaces.IDocumentProperties documentProperties
            , string documentContent, string documentPath)
        {
            if (documentProperties == null)
                throw new ArgumentNullException(nameof(documentProperties));

            // An empty definition is reported as a plain failure without a message; only
            // exceptions during loading show an error to the user.
            if (string.IsNullOrEmpty(documentContent))
                return false;

            var didOpen = false;
            // These defaults are what the finally block restores if an exception occurs before the
            // matching Set call has run and filled in the real previous value.
            var curAppCalcState = true;
            var curAppEventState = true;
            bool currIgnValue = false;
            bool currOpenValue = false;
            Cursor curCursor = null;

            try
            {
                // Application state is saved and changed here, then changed again inside
                // OpenFolio; each level restores what it found, so the nesting unwinds back to the
                // caller's original settings.
                curCursor = Cursor.Current;
                Data.DocumentData.MyDesignTemplate.SetScreenUpdating(false, out curAppCalcState);
                Data.DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out curAppEventState);
                Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out currIgnValue);
                Data.DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(true, out currOpenValue);
                Cursor.Current = Cursors.WaitCursor;

                // Create and populate document given the local file
                var documentData = Managers.LocalCacheMgr.GetDocumentDataFromXml(documentContent);
                // The folio is named after the file without its extension, so "Q1 Report.docx"
                // becomes "Q1 Report"; a null path gives a null name.
                documentData.MyFolioProperties.Name = System.IO.Path.GetFileNameWithoutExtension(documentPath);

                didOpen = OpenFolio(documentProperties, false, true, documentData);
            }
            catch (Exception e) when (!e.IsCriticalException())
            {
                Logger.LogException(e);

                // Picks the message key by host type; any application type other than Excel uses
                // the document wording.
                string errStringId = ((documentProperties.ApplicationType == ElvaVio.Common.Office.OfficeAppType.Excel))
                    ? "OpenBookFailed" : "OpenDocumentFailed";

                ApplicationMessageBox.Show(string.Format(CultureInfo.CurrentCulture,
                    Jalvono.MAX.Common.Resources.StringResourceUtility.GetString(errStringId), e.Message));
            }
            finally
            {
                Data.DocumentData.MyDesignTemplate.SetScreenUpdating(curAppCalcState, out _);
                Data.DocumentData.MyDesignTemplate.SetDisplayAlerts(curAppEventState, out _);
                Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(currIgnValue, out _);
                Data.DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(currOpenValue, out _);
                Cursor.Current = curCursor;
            }

            return didOpen;
        }


        /// <summary>
        /// Closes the open Folio
        /// </summary>
        /// <param name="documentContainerId">Id of the folio to close.</param>
        /// <param name="appClosing">true if the application is shutting down.</param>
        public void CloseFolio(DocumentContainerIdentity documentContainerId, bool appClosing)
        {
            Managers.DocumentDataManager.TheMgr.ClearDocument(documentContainerId);
        }

        /// <summary>
        /// Helper method to open a folio
        /// </summary>
        /// <param name="idocumentProperties">Incoming document properties.</param>
        /// <param name="createNewDocument">true if this is creating a new document within Excel w/no Folio repository.</param>
        /// <param name="openingExistingDocument">true if we're opening a document from a repository of some sort.</param>
        /// <param name="documentData">main incoming document data.</param>
        /// <returns>whether the new folio loaded correctly, false if there were issues</returns>
        private bool OpenFolio(ApplicationInterfaces.IDocumentProperties idocumentProperties
                , bool createNewDocument, bool openingExistingDocument, Data.DocumentData documentData)
        {
            var curCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            Data.DocumentData.MyDesignTemplate.SetScreenUpdating(false, out bool curScreenUpdating);
            Data.DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out bool curDisplayAlerts);
            Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out bool curIgnoreEvents);
            Data.DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(true, out bool curIsOpening);

            try
            {
                // Clear out any pre-existing data on the current document
                Managers.DocumentDataManager.TheMgr.ResetContentDocument(idocumentProperties.ContainerId);

                // Set it in the datamanager so it gets picked up later
                Managers.DocumentDataManager.TheMgr.SetCrossfirePersistentData(idocumentProperties.ContainerId, documentData);

                // Blank out the Folio Sheet Info so it doesn't save it out
                documentData.MyFolioProperties.FolioSheetInfo = null;

                // Reset active design tempalate sheet name
                if (idocumentProperties is Document.WordDocumentProperties)
                {
                    // Read after SetCrossfirePersistentData so this returns the newly stored data;
                    // null is tolerated and skips the sheet name.
                    Document.WordDocumentData wordData =
                        Managers.DocumentDataManager.TheMgr.GetWordDocumentData(idocumentProperties.ContainerId);
                    if (wordData != null)
                        wordData.ActiveDesignTemplateSheetName = Data.DocumentData.MyDesignTemplate.GetActiveSheetName();
                }

                // This is where the content is set, then navigates to the right location.                                
                DocumentChangedHandler(idocumentProperties.ContainerId, true);

                // Let the world know we changed folios
                Managers.DocumentDataManager.TheMgr.OnFolioChanged();

                // Indicate it's not dirty (expecially based upon incoming fileName)
                if (openingExistingDocument)
                {
                    Managers.DocumentDataManager.TheMgr.SetFolioChanged(idocumentProperties.ContainerId, false);
                    Data.DocumentData.MyDesignTemplate.WorkbookSaved = true;
                }
                else if (!createNewDocument)
                {
                    Managers.DocumentDataManager.TheMgr.SetFolioChanged(idocumentProperties.ContainerId, true);
                    Data.DocumentData.MyDesignTemplate.WorkbookSaved = false;
                }

                // Let the ribbon controls update
                Data.DocumentData.MyDesignTemplate.InvalidateRibbonControl(null);
                OnFolioOpened();
            }
            catch (Exception e) when (!e.IsCriticalException())
            {
                Logger.LogException(e);

                // Returns false only for non-critical exceptions; critical ones still propagate
                // after the finally block restores the application state.
                ApplicationMessageBox.Show(Resources.Strings.ConvertWorkbookException + e.Message);
                return false;
            }
            finally
            {
                Data.DocumentData.MyDesignTemplate.SetScreenUpdating(curScreenUpdating, out _);
                Data.DocumentData.MyDesignTemplate.SetDisplayAlerts(curDisplayAlerts, out _);
                Data.DocumentData.MyDesignTemplate.SetIgnoreEvents(curIgnoreEvents, out _);
                Data.DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(curIsOpening, out _);
                Cursor.Current = curCursor;
            }

            return true;
        }

        protected virtual void OnFolioOpened()
        {
            // Called last on a successful open; subclasses overriding this should keep the base
            // call if they still want multi-user mode turned off.
            Data.DocumentData.MyDesignTemplate.SetDesignerMultiUserMode(false);
        }
    }
}
