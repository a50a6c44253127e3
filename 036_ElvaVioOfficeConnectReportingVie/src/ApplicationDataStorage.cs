using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Common;
using Sheet = ElvaVio.OfficeConnect.DocumentModel.Sheet;
using Document = ElvaVio.OfficeConnect.DocumentModel.Document;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// This class handles loading and storing of documents.  It handles the ApplicationSession.IsLoggedIn
    /// checking so if it is false it won't do any loads or stores.
    /// 
    /// IF LoadDocument returns false, the controller will be loaded so if this is not appropriate a different
    /// class should handle it.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "CLASS SCHEDULED FOR DELETION (AC-54200)")]
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "CLASS SCHEDULED FOR DELETION (AC-54200)")]
    public class ApplicationDataStorage : IApplicationDataStorage
    {
        private readonly ApplicationSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IReportMessageClient reportMessageClient;
        private readonly IDocumentUpgrader documentUpgrader;
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="session">The User Session</param>
        /// <param name="reportMessageClient">The client to use to display report messages</param>
        /// <param name="documentUpgrader">To optionally upgrade loaded documents</param>
        /// <param name="applicationClient">Client responsible for Application level functionality.</param>
        public ApplicationDataStorage(ApplicationSession session, ISpreadsheetApplicationClient applicationClient, IReportMessageClient reportMessageClient, IDocumentUpgrader documentUpgrader)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.reportMessageClient = reportMessageClient ?? throw new ArgumentNullException(nameof(reportMessageClient));
            this.documentUpgrader = documentUpgrader ?? throw new ArgumentNullException(nameof(documentUpgrader));
            applicationSettings = applicationClient.ApplicationSettings;
        }

        /// <summary>
        /// Checks to see if the workbook does not have an associated document.
        /// This could either be that:
        /// there is a document content stored in a legacy format or
        /// there is no document content at all stored in the workbook.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient to examine.</param>
        /// <returns>true if the workbook does not have an associated document; otherwise false.</returns>
        public bool IsWorkbookMissingDocument(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // An empty id means no current document, so only legacy content can count as a missing
            // document; otherwise the document is missing when the manager doesn't hold that id.
            Guid documentId = workbookClient.GetDocumentId();
            if (documentId == Guid.Empty)
            {
                return workbookClient.IsLegacyDocument();
            }

            Document document;
            return !session.DocumentManager.TryGet(documentId, out document);
        }

        /// <summary>
        /// Stores the currently loaded document and document content
        /// (sheets, rules, dim and report date preferences) to the workbook.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient that is to be saved.</param>
        /// <param name="saveAs">Indicates if the workbook should get a new document id (i.e., SaveAs).</param>
        public void StoreDocument(IWorkbookClient workbookClient, bool saveAs)
        {
            StoreDocument(workbookClient, saveAs, isInternal: false, storeSheets: true);
        }

        /// <summary>
        /// Stores the currently loaded document and document content
        /// (sheets, rules, dim and report date preferences) to the workbook.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient that is to be saved.</param>
        /// <param name="saveAs">Indicates if the workbook should get a new document id (i.e., SaveAs).</param>
        /// <param name="isInternal">indicates if the save is internal to the product.</param>
        /// <param name="storeSheets">indicates if the sheets should be stored (during load not all sheets have to be stored)</param>
        public void StoreDocument(IWorkbookClient workbookClient, bool saveAs, bool isInternal, bool storeSheets)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // While not logged in, nothing is stored and no error is raised.
            if (!this.session.IsLoggedIn)
            {
                return;
            }

            Document document = session.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            if (document != null)
            {
                // Clearing data runs only for saves started by the user; internal saves during
                // load or upgrade never clear results.
                if (!isInternal)
                {
                    // Clear the data on save if needed. I.e. remove certain columns and clear all the results from the spreadsheet.
                    if (document.GetDefinition<ReportDocumentDefinition>()?.Options.ClearDataOnSave == true)
                    {
                        try
                        {
                            ClearContentHelper.ClearContent(applicationClient, workbookClient, document, session.DocumentManager, applicationSettings.QueryResultReplacementText);
                        }
                        catch (Exception e) when (!e.IsCriticalException())
                        {
                            Logger.LogException(e, "Exception occurred attempting to clear data");
                        }
                    }
                }

                document.ModifiedDate = DateTime.Now;
                document.ModifiedBy = Environment.UserName;

                // SaveAs gives the document a new id, so it is taken out of the manager under the
                // old id first and added again under the new one; doing it the other way round
                // would leave the manager keyed by a stale id.
                if (saveAs)
                {
                    session.DocumentManager.Remove(document);
                    document.ResetDocumentIdAndDates();
                    session.DocumentManager.AddDocument(document, workbookClient); // Re-add the document since the Guid has changed.
                }

                var fullName = workbookClient.FullName;

                TimingEventSource.Log.EventStarted(EventType.StoreDocument, fullName);

                TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocumentMetadata, String.Empty);
                if (storeSheets)
                {
                    // Sheets whose worksheet is gone are collected and removed after the loop,
                    // because removing them from document.Sheets while enumerating it would break
                    // the enumeration.
                    var sheetsToRemove = new List<Sheet>();
                    foreach (Sheet sheet in document.Sheets)
                    {
                        var worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                        if (worksheetClient != null)
                        {
                            sheet.Name = worksheetClient.SheetName;
                            StoreSheet(workbookClient, sheet);
                        }
                        else
                        {
                            sheetsToRemove.Add(sheet);
                        }
                    }

                    foreach (Sheet sheet in sheetsToRemove)
                    {
                        Logger.WriteInformation("Worksheet no longer exists, so sheet (id = '{0}', name = '{1}') is being removed from the document.", sheet.Id, sheet.Name);
                        // The sheet's locations and stored content are removed from the workbook
                        // before the sheet leaves the document model.
                        RemoveSheet(workbookClient, sheet, fullName);
                        document.RemoveSheet(sheet);
                    }
                }

                // Document metadata is written after the sheet loop, so sheets removed above are
                // no longer in what is stored.
                workbookClient.GetDataStoreClient<Document>().StoreContent(document);
                TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocumentMetadata, String.Empty);

                TimingEventSource.Log.EventCompleted(EventType.StoreDocument, fullName);
            }
        }

        /// <summary>
        /// Stores a sheet in the document.
        /// </summary>
        /// <param name="workbookClient">The workbook client</param>
        /// <param name="document">The document</param>
        /// <param name="sheet">The sheet to be stored</param>
        public void StoreSheet(IWorkbookClient workbookClient, Document document, Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            ExecuteSheetStorageAction(workbookClient, document, () => StoreSheet(workbookClient, sheet));
        }

        /// <summary>
        /// Removes a sheet from the document.
        /// </summary>
        /// <param name="workbookClient">The workbook client</param>
        /// <param name="document">The document</param>
        /// <param name="sheet">The sheet to be removed</param>
        public void RemoveSheet(IWorkbookClient workbookClient, Document document, Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            ExecuteSheetStorageAction(workbookClient, document, () => RemoveSheet(workbookClient, sheet, workbookClient.FullName));
        }

        private static void RemoveSheet(IWorkbookClient workbookClient, Sheet sheet, string bookName)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            sheet.RemoveLocations(bookName, workbookClient.LocationManager);
            workbookClient.GetDataStoreClient<Sheet>(sheet.Id).RemoveContent();
        }

        private static void StoreSheet(IWorkbookClient workbookClient, Sheet sheet)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreSheet, sheet.Id.ToString());
            workbookClient.GetDataStoreClient<Sheet>(sheet.Id).StoreContent(sheet);
            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreSheet, sheet.Id.ToString());
        }

        /// <summary>
        /// The document metadata is stored, with new modified date and user, before the given sheet
        /// action runs, so the sheet change is always paired with a fresh document record.
        /// </summary>
        private static void ExecuteSheetStorageAction(IWorkbookClient workbookClient, Document document, Action action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var fullName = workbookClient.FullName;

            TimingEventSource.Log.EventStarted(EventType.StoreDocument, fullName);

            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocumentMetadata, String.Empty);
            document.ModifiedDate = DateTime.Now;
            document.ModifiedBy = Environment.UserName;

            IDataStoreClient<Document> documentDataStore = workbookClient.GetDataStoreClient<Document>();
            documentDataStore.StoreContent(document);
            
            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocumentMetadata, String.Empty);

            action();

            TimingEventSource.Log.EventCompleted(EventType.StoreDocument, fullName);
        }

        /// <summary>
        /// Loads the stored document based on the information in the workbook.
        /// </summary>
        /// <param name="workbookClient">The workbook to load</param>
        /// <returns>The success or failure of the load.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "CLASS SCHEDULED FOR DELETION (AC-54199)")]
        public bool LoadDocument(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (!session.IsLoggedIn)
            {
                return false;
            }

            // A workbook that is not editable is never loaded; the message shown depends on
            // whether a location map is protected.
            if (!workbookClient.IsEditable) // Check if all sheets are final before loading
            {
                string finalWarning = workbookClient.IsAnyLocationMapProtected ? Resources.LocationMapProtected : Resources.WorkbookMarkedAsFinal;
                workbookClient.DialogClient.ShowMessage(finalWarning);
                return false;
            }

            // A protected structure only shows a warning, and loading goes on.
            if (workbookClient.IsStructureProtected)
            {
                workbookClient.DialogClient.ShowMessage(Resources.WorkbookStructureProtected);
            }

            // The workbook is prepared before the document content is read.
            workbookClient.InitializeForContentLoading();

            var dataSession = session.GetDataSession(workbookClient.Identity);

            var messages = Enumerable.Empty<ReportMessage>();

            var workbookName = workbookClient.FullName;

            TimingEventSource.Log.EventStarted(EventType.LoadDocument, workbookName);

            try
            {
                var success = false;
                var wasUpgraded = false;

                Logger.WriteInformation("Loading document for workbook {0}", workbookName);

                // When the open step says not to continue, the user has already been shown the
                // reason, so this returns without adding messages.
                var (document, shouldContinueWithUpgrade) = DocumentOpen(workbookClient, dataSession, workbookName);
                if (!shouldContinueWithUpgrade)
                {
                    return false;
                }

                // A null document with legacy content means the workbook holds a format too old to
                // open; that content is removed after the message so the workbook later counts as
                // having no document.
                if (document == null && workbookClient.IsLegacyDocument())
                {
                    Logger.WriteInformation("Couldn't open legacy document from workbook {0}", workbookName);
                    workbookClient.DialogClient.ShowMessage(Resources.FileVersionNotSupported);
                    SendDocumentUpgradeTelemetry(dataSession, "< v17");
                    workbookClient.RemoveLegacyDocumentContent();
                    return false;
                }

                if (document != null)
                {
                    Logger.WriteInformation("Document loaded successfully for workbook {0}", workbookName);
                    var reportDocumentDefinition = document.GetDefinition<ReportDocumentDefinition>();
                    var version = reportDocumentDefinition?.Version ?? 0;

                    // Versions above 26 are newer than this code can read, so the document is
                    // taken back out of the document manager and the load stops before any upgrade
                    // step touches it.
                    if(version > 26) {
                        workbookClient.DialogClient.ShowMessage(String.Format(CultureInfo.CurrentCulture, Resources.ReportDefinitionVersionInvalid, workbookName));
                        session.DocumentManager.Remove(document);
                        return false;
                    }

                    var upgradeDocument = new UpgradeDocument(document);

                    
                    TimingEventSource.Log.SubEventStarted(EventType.LoadDocument, EventType.UpgradeDocument, String.Empty);
                    var upgradeResults = documentUpgrader.UpgradeDocument(dataSession, upgradeDocument);
                    TimingEventSource.Log.SubEventCompleted(EventType.LoadDocument, EventType.UpgradeDocument, String.Empty);
                    
                    TimingEventSource.Log.SubEventStarted(EventType.LoadDocument, EventType.UpgradeReportDefinitionManager, String.Empty);
                    var upgradeReportDefinitionResult = documentUpgrader.UpgradeDocumentContainer(workbookClient, document);
                    TimingEventSource.Log.SubEventCompleted(EventType.LoadDocument, EventType.UpgradeReportDefinitionManager, String.Empty);

                    // A null result means no upgrade was tried, so success stays false and the
                    // method returns false even though the document was loaded and registered.
                    if(upgradeResults != null) // didn't try to upgrade it because this is the first load.
                    {
                        // Upgrade messages come first and the container messages follow; a null
                        // container message list counts as empty, but a null container result
                        // would throw here.
                        var resultMessages = upgradeResults.Messages.Concat(upgradeReportDefinitionResult.Messages ?? Enumerable.Empty<ReportMessage>()); // Could be null if it doesn't upgrade
                        
                        messages = messages.Concat(resultMessages);
                        success = upgradeResults.Success && upgradeReportDefinitionResult.Success;
                        // The document counts as upgraded only when both upgrade steps succeeded,
                        // so a failed upgrade is never written back to the workbook.
                        wasUpgraded = success && (upgradeResults.WasUpgraded || upgradeReportDefinitionResult.WasUpgraded);
                    }

                    // Create reference locations
                    workbookClient.CreateLocationMaps();

                    // Verify that the report date is valid now that the calendar has been loaded and the full document is in place.
                    messages = messages.Concat(EnsureReportDateIsValid(document, dataSession));
                }

                if (wasUpgraded)
                {
                    StoreDocument(workbookClient, false, isInternal: true, storeSheets: true);
                }

                if (messages.Any())
                {
                    HandleReportResult(workbookClient, messages, document, workbookName);
                }

                return success;
            }
            finally
            {
                // The load timing event is completed on every exit, early returns and exceptions
                // included.
                TimingEventSource.Log.EventCompleted(EventType.LoadDocument, workbookName);
            }
        }

        /// <summary>
        /// Sends a FeatureData Telemetry event for document upgrade (non valid version).
        /// </summary>
        /// <param name="dataSession">the current datasession (needed for the data instance id).</param>
        /// <param name="documentVersion">the string version for the data event.</param>
        private void SendDocumentUpgradeTelemetry(DataSession dataSession, string documentVersion)
        {
            dataSession.TrackTelemetry(
                new TelemetryFeatureData(
                    DateTime.UtcNow,
                    this.session.CurrentInstance.Id.ToString(),
                    CommonStrings.ProductName,
                    documentVersion,
                    FeatureUse.LegacyVersionNotSupported.GetDescription()));
        }

        private (Document document, bool shouldContinueUpgrade) DocumentOpen(IWorkbookClient workbookClient, DataSession dataSession, string bookName)
        {
            Document document = workbookClient.GetDataStoreClient<Document>().GetContent();

            if (document == null)
            {
                workbookClient.RemoveDocumentId();
                return (null, true);
            }

            var version = document.GetDefinition<ReportDocumentDefinition>()?.Version;
            // A missing version is treated like one below 22: the user is told, usage is reported
            // with the version text, the stored content is removed from the workbook and loading
            // stops.
            if (!version.HasValue || version < 22)
            {
                Logger.WriteInformation("Couldn't open workbook {0} because its version ({1}) is unsupported.", bookName, version);
                workbookClient.DialogClient.ShowMessage(Resources.FileVersionNotSupported);
                SendDocumentUpgradeTelemetry(dataSession, $"v{version}");
                workbookClient.RemoveDocumentContent(document);
                return (null, false);
            }

            // Two loaded documents may not share an id, as happens when the same workbook is open
            // twice, so this copy gets a new id and the workbook is updated to match.
            if (session.DocumentManager.Exists(document.Id))
            {
                // If this document already exists in the document manager, we can't have two documents with the same id so we need
                // to create a different document id
                document.ResetDocumentIdAndDates();
                workbookClient.SetDocumentId(document.Id);
            }

            // Sheets with no matching worksheet are dropped before lazy loading is set up, so no
            // data store client is created for a worksheet that no longer exists.
            RemoveMissingSheets(workbookClient, document); // If we load with missing sheets, delete them from the document. They will be re-saved later.

            var sheetProvider = new SheetProvider();
            // LoadDocument is also used by the upgrader to retrieve the document, so lazy loading on an IWorkbookClient that
            // doesnt have a valid app session will cause auth errors; only setup lazy loading now if we have worksheetclients 
            // and sheets to load
            if (document.Sheets.Count > 0)
            {
                foreach (var sheet in document.Sheets)
                {
                    sheetProvider.AddSheetXmlDataStoreClient(sheet.Id, workbookClient.GetDataStoreClient<Sheet>(sheet.Id));
                    sheet.SetupLazyLoading(sheetProvider);
                }
            }
            else
            {
                // In Early Adopter, sheets are frequently nondestructively deleted.  This however, results in sheets in the document model not existing any more.
                // For the current file, this isn't a problem because bad sheets are removed at load, but if the user doesn't save
                // the user can always open and close the file and the sheet will be deleted at load.  For files that have never stored any sheets, we need
                // to persist the preferences of those sheets, which is what happens here.
                foreach (var worksheetClient in workbookClient.WorksheetClients.Where(w => w.IsReportingSheet))
                {
                    Guid sheetId = worksheetClient.GetSheetId();
                    var sheet = document.AddSheet(worksheetClient.SheetName, sheetId);
                    sheetProvider.AddSheetXmlDataStoreClient(sheetId, workbookClient.GetDataStoreClient<Sheet>(sheetId));
                    sheet.SetupLazyLoading(sheetProvider);
                }
            }

            var dataInstances = session.GetInstances().DataInstances;
            // A null instance list is treated as a broken session and throws instead of loading.
            if (dataInstances == null)
            {
                throw new InvalidOperationException("Data instances can't be null.");
            }

            var instanceInfo = document.GetInstanceInfo();
            var dataAdapterId = instanceInfo.DataAdapterId;
            // Int32.MinValue marks a document that has no recorded adapter, so only a document
            // that names a different adapter is refused here.
            if (dataAdapterId > Int32.MinValue && dataAdapterId != dataSession.DataInstance.DataAdapterId)
            {
                workbookClient.DialogClient.ShowMessage(String.Format(CultureInfo.CurrentCulture, Resources.DifferentAdapterMessage, bookName));
                return (null, false);
            }

            (var dataInstance, var successfulDataInstanceLoad, var updateRequired) = GetDocumentDataInstance(workbookClient, document, instanceInfo, dataInstances);

            // The data session moves to the document's instance even when loading then stops, so a
            // refused instance change leaves the session unchanged because no instance is returned
            // then.
            if (dataInstance != null)
            {
                dataSession.SetNewInstance(dataInstance, instanceInfo.PropertyValues);
            }

            if (!successfulDataInstanceLoad)
            {
                return (null, false);
            }

            // The third argument is passed as false here; this call is what registers documents
            // under the 3.0 object model.
            session.DocumentManager.AddDocument(document, workbookClient, false); // was already added in 2.0 object model if new, but not in 3.0 object model

            if (workbookClient.GetDocumentId() != document.Id)
            {
                workbookClient.SetDocumentId(document.Id);
            }

            // When the user accepted the current instance, the document changed while loading and
            // is written back at once as an internal save.
            if (updateRequired) // Instance has been updated, so re-store the document
            {
                StoreDocument(workbookClient, false, isInternal: true, storeSheets: true);
            }

            return (document, true);
        }

        /// <summary>
        /// Unload the currently loaded document.  Controller doesn't actually
        /// create a Document for new users, so this is a NOP in that case.
        /// </summary>
        public void UnloadDocument(Guid documentId)
        {
            if (!session.IsLoggedIn)
            {
                return;
            }

            Document document;
            // The empty id is skipped, because it means the workbook never had a document.
            if (!documentId.Equals(Guid.Empty) && session.DocumentManager.TryGet(documentId, out document))
            {
                session.DocumentManager.Remove(document);
            }
        }

        private void HandleReportResult(IWorkbookClient workbookClient, IEnumerable<ReportMessage> messages, Document document, string workbookName)
        {
            // A single document message is shown as a plain dialog, first bringing its workbook to
            // the front if the application still has it open; everything else goes to the report
            // message client.
            if (messages.HasOnlyOneItem())
            {
                var message = messages.First();

                // Only document messages are supported here, entity messages should be captured by other parts of the system where we have access to the row
                // and business rule definitions. The SheetClient is able to handle document messages by calling DisplayMessages. It's expected that
                // ProcessedQueries will always have document messages (SharedProcessor errors on them); this will need to be replaced with another display
                // method if not using a SheetClient.
                if (message.IsDocumentMessage)
                {
                    if (this.applicationClient.HasWorkbook(workbookName))
                    {
                        workbookClient.Activate();
                    }
                    
                    workbookClient.DialogClient.ShowMessage(message.Message);
                    return;
                }
            }

            // Messages are dropped when no document was loaded, since the message client displays
            // them against a document.
            if (document != null)
            {
                reportMessageClient.DisplayMessages(workbookClient, messages);
            }
        }

        private (DataInstance, bool successfulDataInstanceLoad, bool updateRequired) GetDocumentDataInstance(
            IWorkbookClient workbookClient,
            Document document,
            ReportInstanceInfo instanceInfo,
            IEnumerable<DataInstance> dataInstances)
        {
            var instanceIdentity = instanceInfo.InstanceIdentity;
            DataInstance dataInstance = null;
            bool updateRequired = false;

            // A document with no instance identity uses the session's current instance and always
            // counts as loaded.
            if (instanceIdentity != null)
            {
                dataInstance = FindDataInstance(dataInstances, instanceIdentity);
                if (dataInstance == null)
                {
                    // If the stored instance is not found, the user chooses between switching to
                    // the current instance and cancelling the load.
                    if (workbookClient.DialogClient.GetYesNoInput(Resources.DifferentInstanceMessage))
                    {
                        dataInstance = session.CurrentInstance;
                        document.UpdateDataInstance(dataInstance);
                        updateRequired = true;
                    }
                    else
                    {
                        return (null, false, updateRequired);
                    }
                }
            }

            return (dataInstance, true, updateRequired);
        }

        /// <summary>
        /// Depth-first search through the instance tree; the first match wins, with a parent
        /// checked before its children.
        /// </summary>
        private static DataInstance FindDataInstance(IEnumerable<DataInstance> instances, Identity instanceIdentity)
        {
            foreach (var di in instances)
            {
                if (di.Id.Equals(instanceIdentity))
                {
                    return di;
                }

                DataInstance result = FindDataInstance(di.Children, instanceIdentity);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private static IEnumerable<ReportMessage> EnsureReportDateIsValid(Document document, DataSession dataSession)
        {
            // The report date is checked only when the data session has data, because the calendar
            // comes from that data.
            if (dataSession.HasData)
            {
                var warningMessage = dataSession.CalendarManager.EnsureReportDateIsValid(document);
                if (!String.IsNullOrEmpty(warningMessage))
                {
                    return new[] { new ReportMessage(warningMessage, ResultMessageType.Warning, Guid.Empty, 0, 0) };
                }
            }
            return Enumerable.Empty<ReportMessage>();
        }

        private static void RemoveMissingSheets(IWorkbookClient workbookClient, Document document)
        {
            var sheetsToRemove = new List<Sheet>();
            foreach (Sheet sheet in document.Sheets)
            {
                if (!workbookClient.ContainsWorksheet(sheet.Id))
                {
                    sheetsToRemove.Add(sheet);
                }
            }

            foreach (Sheet sheet in sheetsToRemove)
            {
                document.RemoveSheet(sheet);
            }
        }
    }
}
