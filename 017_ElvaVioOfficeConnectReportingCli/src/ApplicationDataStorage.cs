/*
 * Persists and restores a report document model kept inside a spreadsheet workbook, keeping an
 * in-memory document manager in step with the workbook's data stores. Saving stamps the document,
 * can clear query results first, and can write each sheet after taking its name from a sheet
 * identifier cache and dropping sheets whose worksheets are gone. Loading from the data store
 * accepts only definition versions in a fixed range, shows a message and discards the document
 * otherwise, and gives a fresh id to a document whose id the manager already holds. Single-sheet
 * store and remove both go through one helper that stores the document before running the sheet
 * action, inside timing events. The synchronous methods block on their async counterparts.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <inheritdoc />
    public partial class ApplicationDataStorage : IApplicationDataStorage
    {
        /// <summary>
        /// Lowest accepted definition version; a missing version or one below it, e.g. 22, is
        /// refused with a message and its content is removed from the workbook.
        /// </summary>
        private const int MinimumSupportedVersion = 23;

        /// <summary>
        /// Highest accepted definition version; a newer one, e.g. 27, gets a different message and
        /// is taken out of the document manager, while the workbook content is left in place.
        /// </summary>
        private const int MaximumSupportedVersion = 26;

        /// <summary>
        /// In-memory registry of documents by id; saving, loading and UnloadDocument add to it or
        /// remove from it.
        /// </summary>
        private readonly IDocumentManager documentManager;

        private readonly ISpreadsheetApplicationClientAsync applicationClient;

        private readonly IReportMessageClient reportMessageClient;

        private readonly IDataAccessClient dataAccessClient;

        private readonly IDocumentUpgrader documentUpgrader;

        /// <summary>
        /// Supplies the replacement text passed to ClearContentHelper when clear-data-on-save runs.
        /// </summary>
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationDataStorage"/> class using the specified <see cref="IDocumentManager"/>.
        /// </summary>
        /// <param name="documentManager"></param>
        /// <param name="dataAccessClient"></param>
        /// <param name="documentUpgrader"></param>
        /// <param name="applicationClient"></param>
        /// <param name="reportMessageClient"></param>
        /// <param name="applicationSettings"></param>
        public ApplicationDataStorage(
            IDocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            IDocumentUpgrader documentUpgrader,
            ISpreadsheetApplicationClientAsync applicationClient,
            IReportMessageClient reportMessageClient,
            IApplicationSettings applicationSettings)
        {
            // Every dependency is null-checked once here, so the methods below use the fields
            // without further checks.
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.documentUpgrader = Throw.IfNull(documentUpgrader, nameof(documentUpgrader));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.reportMessageClient = Throw.IfNull(reportMessageClient, nameof(reportMessageClient));
            this.applicationSettings = Throw.IfNull(applicationSettings, nameof(applicationSettings));
        }

        /// <inheritdoc />
        public bool IsWorkbookMissingDocument(IWorkbookClientAsync workbookClient)
        {
            // Blocks on the async version; the awaits in that method use ConfigureAwait(false), so
            // their continuations do not need the blocked caller's context.
            return this.IsWorkbookMissingDocumentAsync(workbookClient).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task<bool> IsWorkbookMissingDocumentAsync(IWorkbookClientAsync workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            // An empty id means the workbook was never tagged with a document; it then counts as
            // missing only when it holds legacy content.
            if (documentId == Guid.Empty)
            {
                return await workbookClient.IsLegacyDocumentAsync().ConfigureAwait(false);
            }

            OfficeConnect.DocumentModel.Document document;
            // With a tagged id, the document is missing when the manager has no entry for it, for
            // example after UnloadDocument removed it.
            return !this.documentManager.TryGet(documentId, out document);
        }

        /// <inheritdoc />
        public async Task StoreDocumentAsync(IWorkbookClientAsync workbookClient, bool saveAs)
        {
            // User-level save: isInternal false lets the clear-data-on-save option run, and
            // storeSheets true writes every sheet as well.
            await this.StoreDocumentAsync(workbookClient, saveAs, isInternal: false, storeSheets: true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void StoreDocument(IWorkbookClientAsync workbookClient, bool saveAs)
        {
            this.StoreDocumentAsync(workbookClient, saveAs, isInternal: false, storeSheets: true).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task StoreDocumentAsync(IWorkbookClientAsync workbookClient, bool saveAs, bool isInternal, bool storeSheets)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // Fetches the workbook's sheet identifier cache and passes it on; callers that already
            // hold a cache can call the next overload directly.
            var cache = await workbookClient.GetSheetIdentifierCache().ConfigureAwait(false);
            await this.StoreDocumentAsync(workbookClient, saveAs, isInternal, storeSheets, cache).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task StoreDocumentAsync(IWorkbookClientAsync workbookClient, bool saveAs, bool isInternal, bool storeSheets, ISheetIdentifierCache cache)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(cache, nameof(cache));

            var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            // When the manager returns no document for the workbook's id, the whole method does
            // nothing.
            OfficeConnect.DocumentModel.Document document = this.documentManager.GetDocument(documentId);

            if (document != null)
            {
                // Internal saves skip the clear step; only calls with isInternal false can empty
                // query results.
                if (!isInternal)
                {
                    var reportDocumentDefinition = document.GetDefinition<ReportDocumentDefinition>();
                    // A missing report definition counts as the option being off.
                    if (reportDocumentDefinition?.Options.ClearDataOnSave ?? false)
                    {
                        try
                        {
                            // Clearing failures are logged and swallowed so the save still goes
                            // ahead; exceptions that IsCriticalException flags propagate.
                            await ClearContentHelper.ClearContentAsync(this.applicationClient, workbookClient, document, this.documentManager, this.applicationSettings.QueryResultReplacementText).ConfigureAwait(false);
                        }
                        catch (Exception ex) when (!ex.IsCriticalException())
                        {
                            Logger.LogException(ex, "Exception occurred attempting to clear data");
                        }
                    }
                }

                // Stamped before any content is written, so the stored document carries this
                // save's time and user.
                document.ModifiedDate = DateTime.Now;
                document.ModifiedBy = Environment.UserName;

                // Save As: the document leaves the manager while it still has its old id, gets a
                // new id and dates, and is re-added for this workbook, so the new file no longer
                // shares its id with the original.
                if (saveAs)
                {
                    this.documentManager.Remove(document);
                    document.ResetDocumentIdAndDates();
                    await this.documentManager.AddDocumentAsync(document, workbookClient).ConfigureAwait(false);
                }

                string bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
                // Every Started event here is matched by a Completed event at the end of the
                // method.
                TimingEventSource.Log.EventStarted(EventType.StoreDocument, bookName);
                TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.GetContent, string.Empty);

                if (storeSheets)
                {
                    // Sheets to drop are collected here and removed after the loop instead of
                    // while document.SheetIdentities is being enumerated.
                    var sheetsToRemove = new List<Sheet>();
                    foreach (var sheetIdentifier in document.SheetIdentities)
                    {
                        var sheet = await document.GetSheetAsync(sheetIdentifier.Id).ConfigureAwait(false);
                        string worksheetName;
                        // The cache decides the name: a worksheet renamed in the spreadsheet
                        // passes its new name to the sheet before it is stored.
                        if (cache.TryGetWorksheetName(sheet.Id, out worksheetName))
                        {
                            sheet.Name = worksheetName;
                            await StoreSheetAsync(workbookClient, sheet, cache).ConfigureAwait(false);
                        }
                        else
                        {
                            // The worksheet no longer exists, so remove the sheet.
                            sheetsToRemove.Add(sheet);
                        }
                    }

                    foreach (var sheetIdentifier in sheetsToRemove)
                    {
                        Logger.WriteInformation(@"Worksheet no longer exists, so sheet (id = '{0}') is being removed from the document.", sheetIdentifier.Id);
                        // The sheet's locations and stored content are removed from the workbook
                        // first, and then the sheet leaves the model.
                        await ApplicationDataStorage.RemoveSheetAsync(workbookClient, sheetIdentifier, bookName, cache).ConfigureAwait(false);
                        document.RemoveSheet(sheetIdentifier);
                    }
                }

                // Document content is written after the sheet loop, so it reflects the sheet list
                // left once removals are done.
                var dataStoreClient = workbookClient.GetDataStoreClient<OfficeConnect.DocumentModel.Document>();
                await dataStoreClient.StoreContentAsync(document).ConfigureAwait(false);

                TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.GetContent, string.Empty);

                TimingEventSource.Log.EventCompleted(EventType.StoreDocument, bookName);
            }
        }

        /// <inheritdoc />
        public async Task StoreSheetAsync(IWorkbookClientAsync workbookClient, OfficeConnect.DocumentModel.Document document, Sheet sheet)
        {
            // ExecuteSheetStorageActionAsync stores the document first and then runs this
            // per-sheet store through the lambda.
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            await ExecuteSheetStorageActionAsync(workbookClient, document, () => StoreSheetAsync(workbookClient, sheet)).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public LoadDocumentResult LoadDocument(IWorkbookClientAsync workbookClient, IDataInstanceClient dataInstanceStateProvider)
        {
            // Blocks on LoadDocumentAsync until the load finishes.
            return this.LoadDocumentAsync(workbookClient, dataInstanceStateProvider).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task RemoveSheetAsync(IWorkbookClientAsync workbookClient, OfficeConnect.DocumentModel.Document document, Sheet sheet)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(sheet, nameof(sheet));

            // The book name and the sheet's data store client are resolved before the helper
            // stores the document, and the removal lambda captures them.
            string bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            var dataStoreClient = await workbookClient.GetDataStoreClientAsync<Sheet>(sheet.Id).ConfigureAwait(false);

            await ExecuteSheetStorageActionAsync(workbookClient, document, () => RemoveSheetCoreAsync(workbookClient, dataStoreClient, sheet, bookName)).ConfigureAwait(false);
        }

        /// <summary>
        /// Cache-based removal used during StoreDocumentAsync; it skips the helper's document
        /// stamping because that caller stores the document itself.
        /// </summary>
        private static async Task RemoveSheetAsync(IWorkbookClientAsync workbookClient, Sheet sheet, string bookName, ISheetIdentifierCache cache)
        {
            Throw.IfNull(sheet, nameof(sheet));

            var dataStoreClient = workbookClient.GetDataStoreClient<Sheet>(sheet.Id, cache);

            await RemoveSheetCoreAsync(workbookClient, dataStoreClient, sheet, bookName).ConfigureAwait(false);
        }

        private static async Task RemoveSheetCoreAsync(IWorkbookClientAsync workbookClient, IDataStoreClient<Sheet> dataStoreClient, Sheet sheet, string bookName)
        {
            // Locations are cleared before the sheet's stored content is deleted.
            await sheet.RemoveLocations(bookName, workbookClient.LocationManagerAsync).ConfigureAwait(false);
            await dataStoreClient.RemoveContentAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This overload resolves the sheet's data store client asynchronously by id, the next one
        /// resolves it through the cache, and both end in the overload that writes the content.
        /// </summary>
        private static async Task StoreSheetAsync(IWorkbookClientAsync workbookClient, Sheet sheet)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(sheet, nameof(sheet));

            var dataStoreClient = await workbookClient.GetDataStoreClientAsync<Sheet>(sheet.Id).ConfigureAwait(false);
            await StoreSheetAsync(sheet, dataStoreClient).ConfigureAwait(false);
        }

        private static async Task StoreSheetAsync(IWorkbookClientAsync workbookClient, Sheet sheet, ISheetIdentifierCache cache)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(sheet, nameof(sheet));

            var dataStoreClient = workbookClient.GetDataStoreClient<Sheet>(sheet.Id, cache);
            await StoreSheetAsync(sheet, dataStoreClient).ConfigureAwait(false);
        }

        private static async Task StoreSheetAsync(Sheet sheet, IDataStoreClient<Sheet> dataStoreClient)
        {
            Throw.IfNull(sheet, nameof(sheet));
            Throw.IfNull(dataStoreClient, nameof(dataStoreClient));

            // The sheet id labels the sub-event, so each sheet's write is timed separately under
            // StoreDocument.
            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.StoreDocumentSheet, sheet.Id.ToString());
            await dataStoreClient.StoreContentAsync(sheet).ConfigureAwait(false);
            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.StoreDocumentSheet, sheet.Id.ToString());
        }

        /// <summary>
        /// Shared wrapper for single-sheet operations: the document is stamped and stored before
        /// the action runs, so if the action throws the document content has already been written.
        /// </summary>
        private static async Task ExecuteSheetStorageActionAsync(IWorkbookClientAsync workbookClient, OfficeConnect.DocumentModel.Document document, Func<Task> action)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            string fullName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            TimingEventSource.Log.EventStarted(EventType.StoreDocument, fullName);
            TimingEventSource.Log.SubEventStarted(EventType.StoreDocument, EventType.GetContent, string.Empty);

            document.ModifiedDate = DateTime.Now;
            document.ModifiedBy = Environment.UserName;

            var dataStoreClient = workbookClient.GetDataStoreClient<OfficeConnect.DocumentModel.Document>();
            await dataStoreClient.StoreContentAsync(document).ConfigureAwait(false);

            TimingEventSource.Log.SubEventCompleted(EventType.StoreDocument, EventType.GetContent, string.Empty);
            await action().ConfigureAwait(false);
            TimingEventSource.Log.EventCompleted(EventType.StoreDocument, fullName);
        }

        /// <inheritdoc />
        public void UnloadDocument(Guid documentId)
        {
            OfficeConnect.DocumentModel.Document document;
            // An empty id is never looked up, and unknown ids are ignored, so unloading the same
            // id twice does nothing the second time.
            if (!documentId.Equals(Guid.Empty) && this.documentManager.TryGet(documentId, out document))
            {
                this.documentManager.Remove(document);
            }
        }

        /// <summary>
        /// Each outcome returns a LoadDocumentResult with its own flag combination, and only the
        /// final accepted case carries a document.
        /// </summary>
        private async Task<LoadDocumentResult> LoadDocumentFromDataStore(IWorkbookClientAsync workbookClient, string workbookName)
        {
            var dataStoreClient = workbookClient.GetDataStoreClient<OfficeConnect.DocumentModel.Document>();
            var document = await dataStoreClient.GetContentAsync().ConfigureAwait(false);

            if (document == null)
            {
                // No stored document: the stale id is removed from the workbook. Legacy content
                // then gets a message and is removed, with the last flag false; otherwise that
                // flag is true.
                await workbookClient.RemoveDocumentIdAsync().ConfigureAwait(false);
                bool isLegacyDocument = await workbookClient.IsLegacyDocumentAsync().ConfigureAwait(false);
                if (isLegacyDocument)
                {
                    Logger.WriteInformation("Couldn't open legacy document");
                    await workbookClient.DialogClient.ShowMessageAsync(string.Format(CultureInfo.CurrentCulture, Resources.FileVersionNotSupported, workbookName)).ConfigureAwait(false);
                    await workbookClient.RemoveLegacyDocumentContentAsync().ConfigureAwait(false);
                    return new LoadDocumentResult(null, isLegacyDocument, true, false, false);
                }

                return new LoadDocumentResult(null, isLegacyDocument, true, false, true);
            }

            // Null when the report definition or its version is missing; e.g. version 24 passes
            // both range checks below.
            int? version = document.GetDefinition<ReportDocumentDefinition>()?.Version;
            if (!version.HasValue || version.Value < MinimumSupportedVersion)
            {
                Logger.WriteInformation("Couldn't open workbook because its version ({0}) is unsupported.", version);
                await workbookClient.DialogClient.ShowMessageAsync(string.Format(CultureInfo.CurrentCulture, Resources.FileVersionNotSupported, workbookName)).ConfigureAwait(false);
                // Below the minimum, the content is removed from the workbook itself.
                await workbookClient.RemoveDocumentContentAsync(document).ConfigureAwait(false);
                return new LoadDocumentResult(null, false, false, false, false);
            }

            // version is known to have a value here; e.g. 27 exceeds 26.
            if (version > MaximumSupportedVersion)
            {
                await workbookClient.DialogClient.ShowMessageAsync(string.Format(CultureInfo.CurrentCulture, Resources.ReportDefinitionVersionInvalid, workbookName)).ConfigureAwait(false);
                // Above the maximum, only the manager entry is removed; the workbook content
                // stays.
                this.documentManager.Remove(document);
                return new LoadDocumentResult(null, false, true, false, false);
            }

            // When the manager already holds a document with this id, the loaded one gets a new
            // id, which is written back to the workbook so the two stay apart.
            if (this.documentManager.Exists(document.Id))
            {
                document.ResetDocumentIdAndDates();
                await workbookClient.SetDocumentIdAsync(document.Id).ConfigureAwait(false);
            }

            return new LoadDocumentResult(document, false, true, true, true);
        }

        /// <summary>
        /// Drops sheets that the cache no longer knows, then installs a new SheetProvider with one
        /// data store client per sheet. A document with no sheets is instead given one sheet for
        /// each cache id that resolves to a worksheet name; e.g. three ids of which two have names
        /// give two sheets.
        /// </summary>
        private static async Task SetupSheetsAsync(OfficeConnect.DocumentModel.Document document, IWorkbookClientAsync workbookClient, ISheetIdentifierCache cache)
        {
            Throw.IfNull(document, nameof(document));
            Throw.IfNull(workbookClient, nameof(workbookClient));

            await RemoveMissingSheetsAsync(workbookClient, document, cache).ConfigureAwait(false);

            var sheetProvider = new SheetProvider();
            document.SetSheetProvider(sheetProvider);

            if (document.SheetIdentities.Count > 0)
            {
                foreach (var sheetId in document.SheetIdentities.Select(s => s.Id))
                {
                    sheetProvider.AddSheetXmlDataStoreClient(sheetId, workbookClient.GetDataStoreClient<Sheet>(sheetId, cache));
                }
            }
            else
            {
                foreach (var sheetId in cache.GetSheetIds())
                {
                    string worksheetName;
                    if (cache.TryGetWorksheetName(sheetId, out worksheetName))
                    {
                        document.AddSheet(worksheetName, sheetId);
                        sheetProvider.AddSheetXmlDataStoreClient(sheetId, workbookClient.GetDataStoreClient<Sheet>(sheetId, cache));
                    }
                }
            }
        }

        private async Task HandleReportResultAsync(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> messages, OfficeConnect.DocumentModel.Document document, string workbookName)
        {
            // A single document-level message goes straight to a dialog and nothing else is shown.
            if (messages.HasOnlyOneItem())
            {
                var message = messages.First();
                if (message.IsDocumentMessage)
                {
                    // The workbook is activated only if the application still has it open under
                    // this name.
                    if (await this.applicationClient.HasWorkbookAsync(workbookName).ConfigureAwait(false))
                    {
                        workbookClient.Activate();
                    }

                    await workbookClient.DialogClient.ShowMessageAsync(message.Message).ConfigureAwait(false);
                    return;
                }
            }

            // Any other messages reach reportMessageClient only when a document exists and the
            // workbook client also implements IWorkbookClient; otherwise nothing is displayed.
            if (document != null && this.reportMessageClient != null)
            {
                var messageWorkbookClient = workbookClient as IWorkbookClient;
                if (messageWorkbookClient != null)
                {
                    await this.reportMessageClient.DisplayMessages(messageWorkbookClient, messages).ConfigureAwait(false);
                }
            }
        }

        private async Task<IEnumerable<ReportMessage>> EnsureReportDateIsValid(OfficeConnect.DocumentModel.Document document, IDataInstanceClient dataInstanceStateProvider)
        {
            // A null provider or one without data gives an empty sequence and never calls the data
            // access client.
            if (dataInstanceStateProvider?.HasData ?? false)
            {
                var calendarInfoProvider = await this.dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);
                string message = await calendarInfoProvider.EnsureReportDateIsValidAsync(document).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(message))
                {
                    // A non-empty message becomes one warning with an empty id and zero numeric
                    // fields.
                    return new[] { new ReportMessage(message, ResultMessageType.Warning, Guid.Empty, 0, 0) };
                }
            }

            return Enumerable.Empty<ReportMessage>();
        }

        /// <summary>
        /// A sheet counts as missing when the cache has no worksheet identifier for its id; ids are
        /// collected first and removed afterwards.
        /// </summary>
        private static async Task RemoveMissingSheetsAsync(IWorkbookClientAsync workbookClient, OfficeConnect.DocumentModel.Document document, ISheetIdentifierCache cache)
        {
            var missingSheetIds = new List<Guid>();
            foreach (var sheetId in document.SheetIdentities.Select(s => s.Id))
            {
                string worksheetIdentifier;
                if (!cache.TryGetWorksheetIdentifier(sheetId, out worksheetIdentifier))
                {
                    missingSheetIds.Add(sheetId);
                }
            }

            foreach (var sheetId in missingSheetIds)
            {
                await document.RemoveSheetAsync(sheetId).ConfigureAwait(false);
            }
        }

        private async Task<DocumentResult> AddDocumentToDocumentManager(OfficeConnect.DocumentModel.Document document, IWorkbookClientAsync workbookClient)
        {
            // After adding, the workbook's stored id is compared with the document's and written
            // only when they differ, so both agree once this returns.
            await this.documentManager.AddDocumentAsync(document, workbookClient, false).ConfigureAwait(false);

            var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            if (documentId != document.Id)
            {
                await workbookClient.SetDocumentIdAsync(document.Id).ConfigureAwait(false);
            }

            // Always reports the same result, because every path that reaches here has added the
            // document.
            return new DocumentResult(true, false);
        }

        /// <summary>
        /// Returns the data source processor followed by the upgrade processor, both sharing the
        /// same data instance provider.
        /// </summary>
        private IDocumentProcessor[] GetDocumentProcessors(IInstanceProviderAsync instanceProvider, IDataInstanceClient dataInstanceStateProvider)
        {
            return new IDocumentProcessor[]
            {
                new DocumentDataSourceProcessor(instanceProvider, dataInstanceStateProvider),
                new DocumentUpgradeProcessor(this.documentUpgrader, dataInstanceStateProvider),
            };
        }
    }
}
