/*
 * Adapts one open Excel workbook, reached through VSTO interop, to the reporting client
 * interfaces, in synchronous and Task-returning forms. The asynchronous methods mostly run
 * synchronously and wrap their result with Task.FromResult, and several synchronous members block
 * on an asynchronous counterpart. Reporting data lives in custom XML parts, workbook custom
 * document properties and hidden location-map sheets handled by the shared hidden sheet client,
 * and the removal methods clear these in a fixed order. Document ids are cached per workbook
 * identity in one static dictionary shared by all instances, which only GetDocumentId,
 * SetDocumentId, RemoveDocumentIdFromCache and InitializeForContentLoading touch.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Clients.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// <see cref="IWorkbookClient"/>, <see cref="IWorkbookClientAsync"/> implementation for excel (Vsto).
    /// </summary>
    public class WorkbookClient : IWorkbookClient, IWorkbookClientAsync
    {
        /// <summary>
        /// Every window-based member reads window 1 of the workbook's Windows collection, which is
        /// 1-based in Excel interop.
        /// </summary>
        private const int TopLevelWindowIndex = 1;
        /// <summary>
        /// Key into BuiltinDocumentProperties read by RetrieveWorkbookInfo for the creation
        /// timestamp.
        /// </summary>
        private const string CreatedDatePropertyName = "Creation Date";
        /// <summary>
        /// Key for the last-save timestamp, which RetrieveWorkbookInfo reads inside a try block
        /// because reading it can raise a COMException.
        /// </summary>
        private const string ModifiedDatePropertyName = "Last Save Time";
        /// <summary>
        /// Static and shared by every WorkbookClient, keyed by window-based identity. The false
        /// argument means the Lazy does not guard creation against concurrent threads. An entry,
        /// even Guid.Empty, stays until InitializeForContentLoading or RemoveDocumentIdFromCache
        /// evicts it.
        /// </summary>
        private static readonly Lazy<Dictionary<Identity, Guid>> workbookIdentityToDocumentId = new Lazy<Dictionary<Identity, Guid>>(false);
        private readonly Microsoft.Office.Interop.Excel.Workbook workbook;
        /// <summary>
        /// Null when the workbook has no window handle. Identity and WindowHandle both read
        /// .Value.Value, so they throw in that case.
        /// </summary>
        private readonly Lazy<int?> windowHandle;
        private readonly Lazy<IDialogClient> dialogClient;
        private readonly Lazy<Identity> identity;
        private readonly WorkbookPropertiesClient workbookPropertiesClient;
        /// <summary>
        /// Not readonly: UpdateVersion replaces this Lazy so the value already set in the
        /// properties is returned without reading them again.
        /// </summary>
        private Lazy<int> currentVersion;
        /// <summary>
        /// Replaced together with currentVersion by UpdateVersion.
        /// </summary>
        private Lazy<int> currentRevision;
        private readonly IHiddenSheetClient hiddenSheetClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkbookClient"/> class.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <exception cref="System.ArgumentNullException">
        /// workbook
        /// or
        /// applicationClient
        /// </exception>
        public WorkbookClient(Microsoft.Office.Interop.Excel.Workbook workbook, ISpreadsheetApplicationClient applicationClient)
        {
            // Checked before workbook, so when both arguments are null the exception names
            // applicationClient.
            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            this.workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));

            // Every document-property read and write in this class goes through this client over
            // the workbook's CustomDocumentProperties.
            this.workbookPropertiesClient = new WorkbookPropertiesClient(this.workbook.CustomDocumentProperties);
            this.LocationManager = applicationClient.LocationManager;

            // Deferred to first use. A missing, blank or non-integer property gives 0 through
            // GetIntegerProperty.
            this.currentVersion = new Lazy<int>(() => this.GetIntegerProperty("AdaptiveReportingVersion", 0));
            this.currentRevision = new Lazy<int>(() => this.GetIntegerProperty("AdaptiveReportingRevision", 0));

            // The handle is looked up once and reused. Identity and the dialog client are built
            // from it only when first needed.
            this.windowHandle = new Lazy<int?>(() => this.workbook.GetWindowHandle());
            this.identity = new Lazy<Identity>(() => new WorkbookIdentity(this.windowHandle.Value.Value));
            // Dialogs are parented to the workbook's own window through a Win32Window wrapper
            // around WindowHandle.
            this.dialogClient = new Lazy<IDialogClient>(() => new DialogClient(new Win32Window(this.WindowHandle)));
            this.hiddenSheetClient = applicationClient.HiddenSheetClient;
        }

        /// <inheritdoc />
        public IEnumerable<LocationCategory> LocationCategories => WorkbookConstants.LocationCategories;

        /// <inheritdoc />
        public Identity Identity => this.identity.Value;

        /// <inheritdoc />
        public IDialogClient DialogClient => this.dialogClient.Value;

        /// <inheritdoc />
        IDialogClientAsync IWorkbookClientAsync.DialogClient => this.DialogClient;

        /// <inheritdoc />
        public IExpandToLevelClient GetExpandToLevelClient(ProductFeatures supportedFeatures)
        {
            return new ExpandToLevelClient(supportedFeatures);
        }

        /// <inheritdoc />
        public IExpandClient GetPartElementSelectionClient(DataSession dataSession, ProductFeatures supportedFeatures, string viewTitle, DateTime reportDate, ExpandClientInput expandInput, IEnumerable<EntityIdentity> orderedSelectedEntities)
        {
            // The window info provider wraps this client, so the selection client can reach the
            // workbook's window and dialog client.
            return new PartElementSelectionClient(dataSession, supportedFeatures, viewTitle, new WorkbookClientWindowInfoProvider(this), this.DialogClient, reportDate, expandInput, orderedSelectedEntities);
        }

        /// <inheritdoc />
        public string FullName => this.workbook.FullName;

        /// <inheritdoc />
        public bool IsEditable
        {
            get
            {
                // No location-map sheet may be content-protected. Beyond that, a
                // structure-protected workbook counts only when every location-map sheet already
                // exists. For example, ProtectStructure true with all three map sheets present and
                // unprotected gives true here. If one map sheet is missing, the result is false.
                var structureProtected = !this.IsAnyLocationMapProtected && (this.HasAllLocationMaps || !this.IsStructureProtected);
                // A workbook marked Final is never editable, whatever its protection state.
                return !this.workbook.Final && structureProtected;
            }
        }

        /// <inheritdoc />
        public Task<bool> IsEditableAsync()
        {
            return Task.FromResult(this.IsEditable);
        }

        /// <inheritdoc />
        public bool IsAnyLocationMapProtected
        {
            get
            {
                // Checks every category in LocationCategories. Categories whose sheet does not
                // exist yield null and are skipped by the Any below.
                var hiddenSheets = this.GetLocationMapWorksheets(this.LocationCategories);
                if (hiddenSheets == null)
                {
                    return false;
                }

                // ProtectContents is the sheet-level protection flag, as opposed to the
                // workbook-level ProtectStructure used in IsEditable.
                return hiddenSheets.Any(s => s != null && s.ProtectContents);
            }
        }

        /// <inheritdoc />
        public Task<bool> IsAnyLocationMapProtectedAsync()
        {
            return Task.FromResult(this.IsAnyLocationMapProtected);
        }

        /// <inheritdoc />
        public bool IsStructureProtected => this.IsStructureProtectedAsync().GetAwaiter().GetResult();

        /// <inheritdoc />
        public Task<bool> IsStructureProtectedAsync()
        {
            // Completes synchronously, so the blocking IsStructureProtected getter never waits on
            // a pending task.
            return Task.FromResult(this.workbook.ProtectStructure);
        }

        /// <inheritdoc />
        public bool IsLatestVersion => this.CurrentVersion == 5 && this.CurrentRevision == 0;

        /// <inheritdoc />
        public bool IsDirty => !this.workbook.Saved;

        /// <inheritdoc />
        public int CurrentVersion => this.currentVersion.Value;

        /// <inheritdoc />
        public int CurrentRevision => this.currentRevision.Value;

        /// <inheritdoc />
        public ILocationManager LocationManager { get; }

        /// <inheritdoc />
        public ILocationManagerAsync LocationManagerAsync => this.LocationManager;

        /// <inheritdoc />
        public object TopLevelWindow => this.workbook.Windows[TopLevelWindowIndex];

        /// <inheritdoc />
        public IntPtr WindowHandle => new IntPtr(this.windowHandle.Value.Value);

        /// <inheritdoc />
        public int ReportDefaultStartRow { get; } = 3;

        /// <inheritdoc />
        public int ReportDefaultStartColumn { get; } = 2;

        /// <inheritdoc />
        public Task<IDataStoreClient<T>> GetDataStoreClientAsync<T>(Guid sheetKey)
            where T : class, IXmlSerializable, new()
        {
            // The key is checked before the worksheet scan. The scan builds a WorksheetClient per
            // sheet to compare ids, and throws if two sheets share the key.
            Throw.IfEmpty(sheetKey, nameof(sheetKey));
            Worksheet worksheet = this.GetWorksheet(sheetKey);
            // When no worksheet carries the key, the private overload still returns a client,
            // built on the workbook-level custom XML storage instead of sheet properties.
            return Task.FromResult(this.GetDataStoreClient<T>(sheetKey, worksheet));
        }

        /// <inheritdoc />
        public IDataStoreClient<T> GetDataStoreClient<T>(Guid sheetKey, ISheetIdentifierCache sheetIdentifierCache)
            where T : class, IXmlSerializable, new()
        {
            Throw.IfNull(sheetIdentifierCache, nameof(sheetIdentifierCache));
            Throw.IfEmpty(sheetKey, nameof(sheetKey));

            Worksheet worksheet = null;
            // Resolving the sheet through the cache avoids reading the id of every worksheet. On a
            // cache miss the worksheet stays null and the read-only content id path is used.
            if (sheetIdentifierCache.TryGetWorksheetName(sheetKey, out string worksheetName))
            {
                worksheet = this.GetWorksheet(worksheetName);
            }

            return this.GetDataStoreClient<T>(sheetKey, worksheet);
        }

        /// <inheritdoc />
        public int CountOfSheetsSelected => this.workbook.Windows[TopLevelWindowIndex].SelectedSheets.Count;

        /// <inheritdoc />
        public IEnumerable<string> SelectedSheetNames => this.workbook.Windows[TopLevelWindowIndex].SelectedSheets.Cast<Worksheet>().Select(s => s.Name);

        /// <inheritdoc />
        public IEnumerable<IWorksheetClient> SelectedWorksheetClients => this.workbook.Windows[TopLevelWindowIndex].SelectedSheets.Cast<Worksheet>().Select(s => new WorksheetClient(s));

        /// <inheritdoc />
        public IEnumerable<string> AllVisibleWorksheetNames => this.workbook.Worksheets.Cast<Worksheet>().Where(s => s.Visible == XlSheetVisibility.xlSheetVisible).Select(s => s.Name);

        /// <inheritdoc />
        public IEnumerable<string> AllVisibleSheetNames
        {
            get
            {
                // Enumerates Sheets, not Worksheets, so chart sheets are included. The items are
                // accessed dynamically because the collection is not limited to one interop type.
                foreach (dynamic ws in this.workbook.Sheets)
                {
                    // Only sheets whose Visible value equals -1 are yielded. Any other value skips
                    // the sheet.
                    if (ws.Visible != -1)
                    {
                        continue;
                    }

                    yield return ws.Name;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<IWorksheetClient> WorksheetClients => this.workbook.Worksheets.OfType<Worksheet>().Select(w => new WorksheetClient(w));

        /// <inheritdoc />
        public Task<IEnumerable<IWorksheetClientAsync>> GetWorksheetClientsAsync()
        {
            // Each WorksheetClient implements both interfaces, so the projection is only a cast.
            // It stays deferred until the caller enumerates.
            return Task.FromResult(this.WorksheetClients.Select<IWorksheetClient, IWorksheetClientAsync>(client => client));
        }

        /// <summary>
        /// Removes the cached document id of the given workbook.
        /// </summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        public static void RemoveDocumentIdFromCache(Identity workbookIdentity)
        {
            // A null identity is rejected even though the dictionary may not exist yet.
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            // Checking IsValueCreated avoids creating an empty dictionary just to remove from it.
            if (workbookIdentityToDocumentId.IsValueCreated)
            {
                workbookIdentityToDocumentId.Value.Remove(workbookIdentity);
            }
        }

        /// <inheritdoc />
        public async Task DeleteLocationMapAsync(LocationCategory category)
        {
            // The hidden sheet is located by workbook FullName and category, not by this client's
            // worksheet lookups.
            await this.hiddenSheetClient.DeleteHiddenSheetAsync(this.FullName, category);
        }

        /// <inheritdoc />
        public void DeleteLocationMap(LocationCategory category)
        {
            // Blocks until the delete finishes. GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException.
            this.DeleteLocationMapAsync(category).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task<bool> ContainsWorksheetAsync(Guid sheetKey)
        {
            return Task.FromResult(this.ContainsWorksheet(sheetKey));
        }

        /// <inheritdoc />
        public IWorksheetClient GetActiveWorksheetClient()
        {
            // Wraps whatever ActiveSheet returns; no type check is made here.
            return new WorksheetClient(this.workbook.ActiveSheet);
        }

        /// <inheritdoc />
        public bool ContainsXmlProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("The property name cannot be null or empty.");
            }

            // The property name is used as an XPath expression against each custom XML part.
            // Matching stops at the first part where it selects a node.
            return this.workbook.CustomXMLParts.OfType<CustomXMLPart>().Any(p => p.SelectSingleNode(propertyName) != null);
        }

        /// <inheritdoc />
        public Task<bool> IsLegacyDocumentAsync()
        {
            return Task.FromResult(this.IsLegacyDocument());
        }

        /// <inheritdoc />
        public async Task RemoveLegacyDocumentContentAsync()
        {
            // Only the first part holding the legacy element is deleted. The null-conditional
            // skips Delete when no part matches.
            this.workbook.CustomXMLParts.OfType<CustomXMLPart>()
                .FirstOrDefault(p => p.SelectSingleNode(CustomXmlElementNames.LegacyDocumentDataElementName) != null)
                ?.Delete();

            // Sheet properties are removed one worksheet at a time, across every worksheet in the
            // workbook rather than just the reporting ones.
            foreach (var c in this.WorksheetClients)
            {
                await c.RemoveReportingSheetPropertiesAsync();
            }

            // After the sheet properties, the three location-map sheets go, then the version and
            // revision properties. The document id property is not touched on this path.
            await this.RemoveAllLocationMapsAsync();
            this.RemoveReportingDocumentProperties();
        }

        /// <inheritdoc />
        public async Task RemoveDocumentContentAsync(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Each sheet listed in the document is cleared even if no worksheet carries its id. In
            // that case the data store client is built without a worksheet and no sheet properties
            // are removed.
            foreach (Guid sheetId in document.SheetIdentities.Select(sheet => sheet.Id))
            {
                var sheetClient = await this.GetDataStoreClientAsync<Sheet>(sheetId);
                await sheetClient.RemoveContentAsync();

                var worksheet = this.GetWorksheetClient(sheetId);
                if (worksheet != null)
                {
                    await worksheet.RemoveReportingSheetPropertiesAsync();
                }
            }

            // Remove location maps
            await this.RemoveAllLocationMapsAsync();

            // Workbook-level document content is removed only after every sheet and location map
            // has been cleared.
            await this.GetDataStoreClient<Document>().RemoveContentAsync();

            // Removes both the stored id property and this workbook's cache entry, so
            // IsReportingWorkbook reads false afterwards.
            await this.RemoveDocumentIdAsync();
            await this.RemoveReportingDocumentPropertiesAsync();

            // Delete all custom content.
            this.RemoveAllCustomContents();
        }

        /// <inheritdoc />
        public string GetDocumentPropertyValue(string propertyName)
        {
            return this.workbookPropertiesClient.GetValue<string>(propertyName);
        }

        /// <inheritdoc />
        public void SetDocumentProperty(string propertyName, string value)
        {
            this.workbookPropertiesClient.SetValue(propertyName, value);
        }

        /// <inheritdoc />
        public Task InitializeLocationMapAsync()
        {
            this.InitializeLocationMap();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void ClearDirtyFlag()
        {
            // Marks the workbook as saved so IsDirty reads false until Excel records another
            // change.
            this.workbook.Saved = true;
        }

        /// <inheritdoc />
        public void UpdateVersion()
        {
            // The fresh Lazy objects return 5 and 0 without reading properties, keeping
            // CurrentVersion and IsLatestVersion consistent with what StoreVersion writes next.
            this.currentVersion = new Lazy<int>(() => 5, false);
            this.currentRevision = new Lazy<int>(() => 0, false);
            this.StoreVersion();
        }

        /// <inheritdoc />
        public Task UpdateVersionAsync()
        {
            this.UpdateVersion();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void StoreVersion()
        {
            // Written with the invariant culture. Calling StoreVersion alone does not refresh
            // CurrentVersion or CurrentRevision if they were already read.
            this.SetDocumentProperty("AdaptiveReportingVersion", 5.ToString(CultureInfo.InvariantCulture));
            this.SetDocumentProperty("AdaptiveReportingRevision", 0.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public Task StoreVersionAsync()
        {
            this.StoreVersion();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task CreateLocationMapsAsync()
        {
            // A non-editable workbook is left unchanged; the method simply returns without error.
            if (!this.IsEditable)
            {
                return;
            }

            foreach (LocationCategory category in this.LocationCategories)
            {
                // Called once per category in LocationCategories, one after another; the returned
                // sheet is not used here.
                await this.hiddenSheetClient.GetHiddenSheetAsync(this.FullName, category);
            }
        }

        /// <inheritdoc />
        public WorkbookRuntimeInfo RetrieveWorkbookInfo()
        {
            var info = new WorkbookRuntimeInfo();

            dynamic properties = this.workbook.BuiltinDocumentProperties;
            // Read through a dynamic indexer by property name and converted to UTC. A failure here
            // is not caught.
            info.CreatedDate = ((DateTime)properties[CreatedDatePropertyName].Value).ToUniversalTime();
            info.Name = this.workbook.Name;

            // Only a COMException carrying this specific error code is treated as no modified
            // date. Any other exception propagates.
            try
            {
                info.ModifiedDate = ((DateTime)properties[ModifiedDatePropertyName].Value).ToUniversalTime();
            }
            catch (COMException ex) when (ex.ErrorCode == -2147467259)
            {
                info.ModifiedDate = null;
            }

            return info;
        }

        /// <summary>
        /// Each category's sheet is looked up by its hidden sheet name. One missing sheet makes
        /// this false.
        /// </summary>
        private bool HasAllLocationMaps => this.GetLocationMapWorksheets(this.LocationCategories).All(s => s != null);

        private IEnumerable<Microsoft.Office.Interop.Excel.Worksheet> GetLocationMapWorksheets(IEnumerable<LocationCategory> locationCategories)
        {
            // Throws on null or empty input. The Select below is deferred, so the sheets are
            // looked up again every time the result is enumerated.
            if (locationCategories.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationCategories));
            }

            return locationCategories.Select(l =>
            {
                string sheetName = this.hiddenSheetClient.GetHiddenSheetName(l);
                return this.GetWorksheet(sheetName);
            });
        }

        private Microsoft.Office.Interop.Excel.Worksheet GetWorksheet(Guid sheetKey)
        {
            try
            {
                // SingleOrDefault gives null when no worksheet has the key and throws
                // InvalidOperationException when more than one does.
                return this.workbook.Worksheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>()
                    .SingleOrDefault(s => WorkbookClient.HasSheetKey(s, sheetKey));
            }
            catch (InvalidOperationException)
            {
                // The scan is repeated only to list the clashing sheet names for the log entry
                // before the exception is rethrown unchanged.
                var sheetNames = string.Join(", ", this.workbook.Worksheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>()
                    .Where(s => WorkbookClient.HasSheetKey(s, sheetKey)).Select(s => s.Name));
                Logger.WriteInformation("Multiple worksheets found with the same sheet id, {0}. Sheet names: {1}", sheetKey, sheetNames);
                throw;
            }
        }

        private Microsoft.Office.Interop.Excel.Worksheet GetWorksheet(string sheetName)
        {
            // Excel sheet names are compared ignoring case, so at most one worksheet can match.
            return this.workbook.Worksheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>()
                .SingleOrDefault(s => s.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool HasSheetKey(Microsoft.Office.Interop.Excel.Worksheet worksheet, Guid sheetKey)
        {
            // A WorksheetClient is built for every sheet tested, so key scans cost one sheet-id
            // read per worksheet.
            WorksheetClient worksheetClient = new WorksheetClient(worksheet);
            return worksheetClient.GetSheetId().Equals(sheetKey);
        }

        private int GetIntegerProperty(string propertyName, int defaultValue)
        {
            string value = this.GetDocumentPropertyValue(propertyName);
            // Blank, whitespace or unparsable values fall back to the default. For example, "abc"
            // or "" both give 0, while "5" gives 5.
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            if (!int.TryParse(value, out int versionNumber))
            {
                return defaultValue;
            }

            return versionNumber;
        }

        /// <inheritdoc />
        public void SelectLocation(string sheet)
        {
            // Completes synchronously, since SelectLocationAsync returns an already completed task
            // after its work.
            this.SelectLocationAsync(sheet).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task SelectLocationAsync(string sheet)
        {
            if (string.IsNullOrEmpty(sheet))
            {
                throw new ArgumentException("Sheet name cannot be null or empty.", nameof(sheet));
            }

            // An unknown sheet name is ignored rather than reported.
            this.GetWorksheetClient(sheet)?.Focus();

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void SelectLocation(string sheet, CellAddress address)
        {
            this.SelectLocationAsync(sheet, address).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task SelectLocationAsync(string sheet, CellAddress address)
        {
            if (string.IsNullOrEmpty(sheet))
            {
                throw new ArgumentException("Sheet name cannot be null or empty.", nameof(sheet));
            }

            var sheetClient = this.GetWorksheetClient(sheet);
            if (sheetClient != null)
            {
                // The name is turned into a sheet key, and the location info carries only that
                // key. SelectLocation(ILocationInfo) then resolves the sheet by key.
                var sheetKey = sheetClient.GetSheetId();
                this.SelectLocation(LocationHelper.GetLocationInfo(this.FullName, new SheetInfo(sheetKey), address));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void SelectLocation(Guid sheetKey, CellAddress address)
        {
            this.SelectLocationAsync(sheetKey, address).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task SelectLocationAsync(Guid sheetKey, CellAddress address)
        {
            var sheetClient = this.GetWorksheetClient(sheetKey);
            if (sheetClient != null)
            {
                // Here both key and name are passed, because the sheet was found by key and its
                // name is at hand.
                var sheetInfo = new SheetInfo(sheetKey, sheetClient.SheetName);
                this.SelectLocation(LocationHelper.GetLocationInfo(this.FullName, sheetInfo, address));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void SelectLocation(ILocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            // Only three location kinds are handled. Any other ILocationInfo is accepted and does
            // nothing.
            if (locationInfo is CellLocationInfo cellLocationInfo)
            {
                IWorksheetClient client = null;
                // The sheet key takes priority, and the name is consulted only when the key is
                // Guid.Empty. With neither, client stays null and nothing is selected.
                if (cellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey != Guid.Empty)
                {
                    client = this.GetWorksheetClient(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey);
                }
                else if (!string.IsNullOrEmpty(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetName))
                {
                    client = this.GetWorksheetClient(cellLocationInfo.SheetLocationInfo.SheetInfo.SheetName);
                }

                // An empty cell address stops the method before Focus, so the sheet is not
                // activated either.
                if (client == null || cellLocationInfo.CellAddress.IsEmpty)
                {
                    return;
                }

                // The sheet is focused first so that the cell selection happens on the active
                // sheet.
                client.Focus();
                client.SelectCell(cellLocationInfo.CellAddress.Row, cellLocationInfo.CellAddress.Column);
            }
            else if (locationInfo is CellReferenceLocationInfo cellReferenceLocationInfo)
            {
                // A cell reference is unwrapped to its inner cell location and handled by the
                // branch above.
                this.SelectLocation(cellReferenceLocationInfo.CellLocationInfo);
            }
            else if (locationInfo is SheetLocationInfo sheetLocationInfo)
            {
                // Sheet locations are resolved by key only. GetWorksheetClient throws when that
                // key is Guid.Empty.
                this.GetWorksheetClient(sheetLocationInfo.SheetInfo.SheetKey)?.Focus();
            }
        }

        /// <inheritdoc />
        public void SelectRegion(ILocationInfo firstLocationInfo, ILocationInfo lastLocationInfo)
        {
            if (firstLocationInfo == null)
            {
                throw new ArgumentNullException(nameof(firstLocationInfo));
            }

            if (lastLocationInfo == null)
            {
                throw new ArgumentNullException(nameof(lastLocationInfo));
            }

            // Both ends must be cell references, but only the first end's type is captured,
            // because the sheet is taken from it alone.
            if (!(firstLocationInfo is CellReferenceLocationInfo firstCellReferenceLocationInfo) || !(lastLocationInfo is CellReferenceLocationInfo))
            {
                throw new InvalidOperationException("Unsupported location type for select region operation");
            }

            IWorksheetClient client = null;
            Guid sheetKey = firstCellReferenceLocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey;
            string sheetName = firstCellReferenceLocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetName;
            // Same key-before-name rule as SelectLocation. The last location's sheet is not
            // consulted.
            if (sheetKey != Guid.Empty)
            {
                client = this.GetWorksheetClient(sheetKey);
            }
            else if (!string.IsNullOrEmpty(sheetName))
            {
                client = this.GetWorksheetClient(sheetName);
            }

            if (client == null)
            {
                return;
            }

            client.Focus();
            // Both original location infos are passed on, so the worksheet client interprets the
            // corners itself.
            client.SelectRegion(firstLocationInfo, lastLocationInfo);
        }

        /// <inheritdoc />
        public void Activate()
        {
            this.workbook.Activate();
        }

        /// <inheritdoc />
        public string GetColumnName(int column)
        {
            return ExcelAddressHelper.GetExcelColumnName(column);
        }

        /// <inheritdoc />
        public string GetUniqueSheetName(UniqueStringInput uniqueSheetNameInput)
        {
            // The uniqueness check covers worksheet names only, not chart sheets.
            return Utility.GetUniqueString(uniqueSheetNameInput, this.workbook.Worksheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>().Select(s => s.Name));
        }

        /// <inheritdoc />
        public string CreateNonReportingSheet(string afterSheetName)
        {
            var afterSheet = this.GetWorksheet(afterSheetName);
            // Adds one worksheet placed after the named sheet, leaving the before and type
            // arguments missing. The returned name is Excel's default name for the new sheet.
            Microsoft.Office.Interop.Excel.Worksheet newSheet = this.workbook.Worksheets.Add(Type.Missing, afterSheet, 1, Type.Missing);
            return newSheet?.Name;
        }

        /// <inheritdoc />
        public int MaxSheetNameLength => 31;

        /// <inheritdoc />
        public string GetCellAddressString(CellAddress cellAddress)
        {
            return ExcelAddressHelper.GetCellAddressString(cellAddress);
        }

        /// <inheritdoc />
        public Task<IEnumerable<Guid>> GetSheetIdsAsync()
        {
            // The query is deferred: sheets are read when the caller enumerates the result, not
            // when the task is created.
            return Task.FromResult(this.WorksheetClients.Where(c => c.IsReportingSheet).Select(c => c.GetSheetId()));
        }

        /// <inheritdoc />
        public Task<bool> IsLatestVersionAsync()
        {
            return Task.FromResult(this.IsLatestVersion);
        }

        /// <inheritdoc />
        public Task<int> GetCurrentVersionAsync()
        {
            return Task.FromResult(this.CurrentVersion);
        }

        /// <inheritdoc />
        public Task<int> GetCurrentRevisionAsync()
        {
            return Task.FromResult(this.CurrentRevision);
        }

        /// <inheritdoc />
        public Guid GetDocumentId()
        {
            // A cache hit skips the custom property read entirely. The entry is keyed by the
            // window-based Identity.
            if (workbookIdentityToDocumentId.Value.TryGetValue(this.Identity, out var documentId))
            {
                return documentId;
            }

            // A missing property gives whatever GetValue yields for Guid; that value is cached
            // below just like a real id.
            documentId = this.workbookPropertiesClient.GetValue<Guid>("AdaptiveDocumentId");

            // Caching Guid.Empty too means a non-reporting workbook keeps reporting false until
            // the entry is evicted.
            workbookIdentityToDocumentId.Value[this.Identity] = documentId;

            return documentId;
        }

        /// <inheritdoc />
        public Task<Guid> GetDocumentIdAsync()
        {
            return Task.FromResult(this.GetDocumentId());
        }

        /// <inheritdoc />
        public void SetDocumentId(Guid value)
        {
            // The property and the cache are updated together, so the next GetDocumentId returns
            // the new value without reading the property.
            this.workbookPropertiesClient.SetValue("AdaptiveDocumentId", value);
            workbookIdentityToDocumentId.Value[this.Identity] = value;
        }

        /// <inheritdoc />
        public Task SetDocumentIdAsync(Guid value)
        {
            this.SetDocumentId(value);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task RemoveDocumentIdAsync()
        {
            this.RemoveDocumentId();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task RemoveReportingDocumentPropertiesAsync()
        {
            this.RemoveReportingDocumentProperties();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void InitializeForContentLoading()
        {
            // Evicting the cache entry forces the next GetDocumentId to read the stored property
            // again. This is useful before content is loaded into the workbook.
            if (workbookIdentityToDocumentId.IsValueCreated)
            {
                workbookIdentityToDocumentId.Value.Remove(this.Identity);
            }
        }

        /// <inheritdoc />
        public bool IsReportingWorkbook => this.GetDocumentId() != Guid.Empty;

        /// <inheritdoc />
        public Task<bool> IsReportingWorkbookAsync()
        {
            return Task.FromResult(this.IsReportingWorkbook);
        }

        /// <inheritdoc />
        public IWorksheetClient GetWorksheetClient(Guid sheetKey)
        {
            // An empty key is rejected here rather than matched against sheets.
            // SelectLocation(ILocationInfo) for sheet locations depends on this check.
            if (sheetKey.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(sheetKey));
            }

            var sheet = this.GetWorksheet(sheetKey);

            // Returns null rather than throwing when no worksheet carries the key. A duplicated
            // key still throws from GetWorksheet.
            return sheet == null ? null : new WorksheetClient(sheet);
        }

        /// <inheritdoc />
        public IWorksheetClient GetWorksheetClient(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("The sheet name cannot be null or empty.");
            }

            var sheet = this.GetWorksheet(sheetName);

            return sheet == null ? null : new WorksheetClient(sheet);
        }

        private void RemoveDocumentProperty(string propertyName)
        {
            // Whitespace-only names are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Property name can't be null or empty.");
            }

            this.workbookPropertiesClient.RemoveProperty(propertyName);
        }

        private void RemoveAllCustomContents()
        {
            // A blank document XPath is never passed to SelectSingleNode; parts are then matched
            // only by the legacy and compressed element names.
            bool hasValidXPath = !string.IsNullOrWhiteSpace(Document.UniqueXPath);

            bool HasReportingXml(CustomXMLPart p)
            {
                // The second test uses an XPath union, so one query finds either element anywhere
                // in the part.
                return (hasValidXPath && p.SelectSingleNode(Document.UniqueXPath) != null) ||
                       p.SelectSingleNode("//" + CustomXmlElementNames.LegacyDocumentDataElementName + " | //AdaptiveCompressedXml") != null;
            }

            // The parts are listed before any is deleted: deleting from the live COM collection
            // while enumerating it shifts the indices and skips the part after each deleted one.
            var parts = this.workbook.CustomXMLParts
                .OfType<CustomXMLPart>()
                .Where(HasReportingXml).ToList();

            foreach (var part in parts)
            {
                part?.Delete();
            }
        }

        /// <inheritdoc />
        public Task<string> GetNameAsync()
        {
            return Task.FromResult(this.FullName);
        }

        /// <inheritdoc />
        public Task<string> CreateSheetAsync()
        {
            return Task.FromResult(this.CreateSheet());
        }

        /// <inheritdoc />
        public Task<string> CreateSheetAfterAsync(string afterSheetName)
        {
            return Task.FromResult(this.CreateNonReportingSheet(afterSheetName));
        }

        /// <inheritdoc />
        public Task<IWorksheetClientAsync> GetWorksheetClientAsync(Guid sheetKey)
        {
            return Task.FromResult((IWorksheetClientAsync)this.GetWorksheetClient(sheetKey));
        }

        /// <inheritdoc />
        public RangeFormat GetFormat(Color color)
        {
            return RangeFormat.ColorFromInt((int)color.ToExcelColor());
        }

        /// <inheritdoc />
        public Task<IWorksheetClientAsync> GetWorksheetClientAsync(string sheetName)
        {
            return Task.FromResult((IWorksheetClientAsync)this.GetWorksheetClient(sheetName));
        }

        /// <inheritdoc />
        public IWorksheetClientAsync GetWorksheetClientByIdentifier(string sheetIdentifier)
        {
            Throw.IfNullOrEmpty(sheetIdentifier, nameof(sheetIdentifier));

            var sheetWorksheetClient = this.GetWorksheetClient(sheetIdentifier);

            return sheetWorksheetClient;
        }

        /// <inheritdoc />
        public void InitializeLocationMap()
        {
            // Only the default category is looked up, so Single always sees exactly one element,
            // which may be null.
            var sheet = this.GetLocationMapWorksheets(new[] { LocationInfo.DefaultLocationCategory })
                .Single();

            if (sheet != null)
            {
                // Resets the whole map sheet to the General number format. A missing map sheet is
                // skipped.
                sheet.Cells.NumberFormat = "General";
            }
        }

        /// <inheritdoc />
        public IDataStoreClient<T> GetDataStoreClient<T>()
            where T : class, IXmlSerializable, new()
        {
            // The workbook-level store is keyed by the document XPath and uses the workbook
            // properties client alongside the custom XML storage.
            return new WorkbookXmlDataStoreClient<Guid, T>(
                new CustomXmlStorage(this.workbook.CustomXMLParts),
                this.workbookPropertiesClient,
                Document.UniqueXPath);
        }

        private IDataStoreClient<T> GetDataStoreClient<T>(Guid sheetKey, Worksheet worksheet)
            where T : class, IXmlSerializable, new()
        {
            IDataStoreClient<T> dataStoreClient;
            // With no worksheet, content ids come from a read-only helper over workbook custom
            // XML. Otherwise they are read from the worksheet's custom properties.
            if (worksheet == null)
            {
                Logger.WriteVerbose("Worksheet not found for getting XmlDataStoreClient. Sheet key is " + sheetKey);
                dataStoreClient = new NativeWorksheetXmlDataStoreClient<T>(
                    sheetKey,
                    this.workbook.CustomXMLParts,
                    new ReadOnlySheetContentIdHelper(sheetKey, new CustomXmlStorage(this.workbook.CustomXMLParts)));
            }
            else
            {
                dataStoreClient = new NativeWorksheetXmlDataStoreClient<T>(
                    sheetKey,
                    this.workbook.CustomXMLParts,
                    new SheetPropertyContentIdHelper(new WorksheetPropertiesClient(worksheet.CustomProperties)));
            }

            return dataStoreClient;
        }

        private bool ContainsWorksheet(Guid sheetKey)
        {
            // Unlike GetWorksheet(Guid), duplicate keys do not throw here; any single match
            // returns true.
            return this.workbook.Worksheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>().Any(s => WorkbookClient.HasSheetKey(s, sheetKey));
        }

        private bool IsLegacyDocument()
        {
            // Legacy detection is the presence of the legacy data element in any custom XML part.
            return this.ContainsXmlProperty(CustomXmlElementNames.LegacyDocumentDataElementName);
        }

        private void RemoveReportingDocumentProperties()
        {
            // Removes the same two properties that StoreVersion writes. The cached CurrentVersion
            // and CurrentRevision values are not reset.
            this.RemoveDocumentProperty("AdaptiveReportingVersion");
            this.RemoveDocumentProperty("AdaptiveReportingRevision");
        }

        private string CreateSheet()
        {
            // No position is given, so Excel places the sheet by its default rule. The sheet's
            // generated name is returned.
            Microsoft.Office.Interop.Excel.Worksheet newSheet = this.workbook.Worksheets.Add(Type.Missing, Type.Missing, 1, Type.Missing);
            return newSheet.Name;
        }

        private void RemoveDocumentId()
        {
            // Property first, then the shared cache entry for this workbook's identity.
            this.workbookPropertiesClient.RemoveProperty("AdaptiveDocumentId");
            RemoveDocumentIdFromCache(this.Identity);
        }

        private async Task RemoveAllLocationMapsAsync()
        {
            // The three categories are deleted one after another, each awaited before the next
            // starts.
            await this.DeleteLocationMapAsync(LocationInfo.DefaultLocationCategory);
            await this.DeleteLocationMapAsync(LocationInfo.HighlightCategory);
            await this.DeleteLocationMapAsync(LocationInfo.SuppressionCategory);
        }

        /// <inheritdoc />
        public Task<IWorksheetClientAsync> GetActiveWorksheetClientAsync()
        {
            return Task.FromResult((IWorksheetClientAsync)this.GetActiveWorksheetClient());
        }

        /// <inheritdoc />
        public async Task<bool> IsActiveReportingWorksheetAsync()
        {
            var activeSheet = await this.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            // A null active sheet client gives false without asking whether it is a reporting
            // sheet.
            return activeSheet != null && await activeSheet.IsReportingSheetAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<int> GetCountOfSheetsSelectedAsync()
        {
            return Task.FromResult(this.CountOfSheetsSelected);
        }

        /// <inheritdoc />
        public Task<IEnumerable<RangeInfoResult>> GetSelectedRangeInfoResults()
        {
            return Task.FromResult(Array.Empty<RangeInfoResult>() as IEnumerable<RangeInfoResult>);
        }

        /// <inheritdoc />
        public Task<string> GetSelectedRangesAddressAsync()
        {
            string results = string.Empty;
            // The selection may be something other than a Range, in which case the result stays an
            // empty string. Otherwise the address is given in A1 style.
            if (this.workbook.Application.Selection is Range selectedRange)
            {
                results = selectedRange.get_Address(ReferenceStyle: XlReferenceStyle.xlA1);
            }

            return Task.FromResult(results);
        }

        /// <inheritdoc />
        public Task<IEnumerable<SheetIdentifierResult>> GetSheetIdentifiersAsync()
        {
            // Only reporting sheets are included, and the sheet name is passed for both name
            // arguments.
            var results = this.WorksheetClients.Where(c => c.IsReportingSheet)
                .Select(c => new SheetIdentifierResult(c.GetSheetId(), c.SheetName, c.SheetName))
                ?? Array.Empty<SheetIdentifierResult>();

            return Task.FromResult(results as IEnumerable<SheetIdentifierResult>);
        }

        /// <inheritdoc />
        public async Task<ISheetIdentifierCache> GetSheetIdentifierCache()
        {
            // The cache is built from the reporting sheets present at this moment. It is meant for
            // GetDataStoreClient with a sheet identifier cache, which resolves a key to a sheet
            // name through it.
            var sheetIdentifierResults = await this.GetSheetIdentifiersAsync() ?? Array.Empty<SheetIdentifierResult>();
            return new SheetIdentifierCache(sheetIdentifierResults);
        }
    }
}
