/*
 * Keeps one shared instance that holds per-container document state: a map from container identity
 * to Excel or Word document data, and a second map to content documents, with entries created on
 * first request. Change notifications go out through events. When query or tagging design mode is
 * on for the active sheet, a redraw resyncs nugget locations, works out which cells get
 * design-mode indicators, and compares the result with the previous run so stale indicators are
 * removed before new ones are set. It also builds the reviewer's guide: a tagging list rebuilt
 * from Word data under a filter, turned into explorer items, combined across filter groups with
 * And/Or, and ordered by sheet. Parameterless overloads all act on one fixed default identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.Attributes;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.Presenters;
using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide.Comparers;
using ValueType = Jalvono.MAX.Common.Data.ExcelValue.ValueType;

// ReSharper disable ArrangeRedundantParentheses

#pragma warning disable 1591

namespace Jalvono.MAX.Crossfire.Managers
{
    public sealed class DocumentDataManager : BaseProvider, IDocumentDataManager, IReviewDataProvider, IBaseProvider
    {
        /// <summary>
        /// Key used by every parameterless overload, so those calls all read and write the same
        /// entry in the documents map.
        /// </summary>
        private static readonly ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity defaultDocumentIdentity = new ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity(0);

        // Keep track of what docs are loaded and to what container they're attached
        private readonly Dictionary<ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity, DocumentData> documents =
        new Dictionary<ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity, DocumentData>();

        // Keep track of open content documents by document identity
        private readonly Dictionary<ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity, ContentDocument> contentDocuments =
        new Dictionary<ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity, ContentDocument>();

        /// <summary>
        /// Shared tag list read by FilterTags and GetOrderedWorksheetsFromAllMarkup. Only
        /// GetFilteredTaggingResults refills it, and only when rebuildData is true. Otherwise it
        /// keeps whatever the last rebuild loaded, which may come from a different container.
        /// </summary>
        private List<TaggingInfo> taggingInfoItems = new List<TaggingInfo>();

        /// <summary>
        /// Single shared instance; the constructor below is private, so callers reach the manager
        /// only through this property.
        /// </summary>
        public static DocumentDataManager TheMgr { get; } = new DocumentDataManager();

        private DocumentDataManager()
        {
        }

        /// <summary>
        /// After removal, the next GetContentDocument call for this id creates and stores a fresh
        /// empty ContentDocument.
        /// </summary>
        public void ResetContentDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            contentDocuments.Remove(documentContainerId);
        }

        /// <summary>
        /// Used to get AppControls from any user control that is looking for an app controls handler.
        /// </summary>
        public IApplicationControls MyAppControls { get; set; }

        /// <summary>
        /// Touches only Word data. Nothing happens if the id has no entry or if its entry holds
        /// Excel data.
        /// </summary>
        public void SetFolioChanged(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, bool value)
        {
            var folioData = GetWordDocumentData(documentContainerId);

            if (folioData != null)
            {
                folioData.FolioChanged = value;
            }
        }

        /// <summary>
        /// Creates and stores an empty ContentDocument on the first request for an id, so later
        /// calls get the same instance back. Calls that follow SetContentDocument get whatever was
        /// stored there.
        /// </summary>
        public ContentDocument GetContentDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (!contentDocuments.TryGetValue(documentContainerId, out var doc))
            {
                doc = new ContentDocument();
                contentDocuments[documentContainerId] = doc;
            }

            return doc;
        }

        public void SetContentDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, ContentDocument contentDocument)
        {
            contentDocuments[documentContainerId] = contentDocument;
        }

        /// <summary>
        /// Prepares newly created Word data: it marks the nugget info as a Word folio, creates the
        /// document sheet if there is none, and registers a noteblock under NoteblockInfo.Id that
        /// is tied to that sheet's name. GetOrCreateWordDocumentData calls it once, right after
        /// creation.
        /// </summary>
        public static void InitializeNonExcelDocument(WordDocumentData wordDocument)
        {
            if (wordDocument == null)
            {
                throw new ArgumentNullException(nameof(wordDocument));
            }

            wordDocument.MyNuggetInfo.MyObjectType = ObjectType.WordFolio;
            if (wordDocument.LinkDocument == null)
            {
                wordDocument.CreateDocumentSheet();
            }

            // Read only after the creation step above, so the noteblock is always added to an
            // existing sheet.
            var sheetInfo = wordDocument.LinkDocument;

            var noteblockData = new NoteblockInfo
            {
                SheetName = sheetInfo.Name
            };

            sheetInfo.Noteblocks.Add(NoteblockInfo.Id, noteblockData);
        }

        /// <summary>
        /// Creates and initializes Word data only when the id has no entry. If the id already holds
        /// Excel data, that entry is kept and null comes back. SetCrossfirePersistentData relies on
        /// that null to fall back to GetDocumentData.
        /// </summary>
        public WordDocumentData GetOrCreateWordDocumentData(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            WordDocumentData wordDocument;
            if (!documents.TryGetValue(documentContainerId, out var docData))
            {
                wordDocument = WordDocumentData.Create();
                InitializeNonExcelDocument(wordDocument);
                documents[documentContainerId] = wordDocument;
            }
            else
            {
                wordDocument = docData as WordDocumentData;
            }

            return wordDocument;
        }

        /// <summary>
        /// Lookup only: returns null when the id is unknown or when its entry is not Word data.
        /// </summary>
        public WordDocumentData GetWordDocumentData(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            documents.TryGetValue(documentContainerId, out var docData);

            return docData as WordDocumentData;
        }

        /// <summary>
        /// Goes through GetDocumentData, so it creates Excel data for the default identity if none
        /// exists yet. It returns null only if that entry holds Word data.
        /// </summary>
        public ExcelDocumentData GetExcelDocumentData()
        {
            return GetDocumentData(defaultDocumentIdentity) as ExcelDocumentData;
        }

        /// <summary>
        /// Get the document data associated with a control's identity. This is never null,
        /// instead a new document data instance is created and stored for that identity if
        /// it hasn't been passed in already.
        /// </summary>
        public DocumentData GetDocumentData(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (!documents.TryGetValue(documentContainerId, out var docData))
            {
                docData = CreateDocumentData();
                docData.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetDocumentObjectType();
                documents[documentContainerId] = docData;
            }

            return docData;
        }

        /// <summary>
        /// Tries the design template of the container's active design sheet first. It falls back to
        /// the manager's own DesignTemplate when the id is unknown or the sheet, its template or a
        /// selection is missing.
        /// </summary>
        public TemplateRegion GetSelectedTemplateRegion(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            var result = GetActiveDesignSheetInfo(documentContainerId)?.DesignTemplate?.GetSelectedTemplateRegion();

            return result ?? DesignTemplate?.GetSelectedTemplateRegion();
        }

        public TemplateRegion GetSelectedTemplateRegion()
        {
            return GetSelectedTemplateRegion(defaultDocumentIdentity);
        }

        /// <summary>
        /// Fresh Excel data gets the current UTC time as its folio date and shows zero where there
        /// is no data.
        /// </summary>
        private ExcelDocumentData CreateDocumentData()
        {
            var docData = ExcelDocumentData.Create();

            docData.MyFolioProperties.FolioDate = DateTime.UtcNow;
            docData.MyFolioProperties.DisplayZeroForNoData = true;

            return docData;
        }

        /// <summary>
        /// Returns null for an unknown id, without creating anything. For a known id, the stored
        /// entry is changed in place before it is returned: its object type is set from the local
        /// document type, and it is prepared for serialization.
        /// </summary>
        public DocumentData GetCrossfirePersistentData(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (documents.TryGetValue(documentContainerId, out var docData))
            {
                docData.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetLocalDocumentObjectType();
                docData.PrepareDocumentForSerialization();
            }

            return docData;
        }

        /// <summary>
        /// A null payload means nothing was saved with the document. The entry then falls back to
        /// Word data, or to the data already held for the id, and its object type is reset to the
        /// template's document type.
        /// </summary>
        public void SetCrossfirePersistentData(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, DocumentData documentData)
        {
            if (documentData == null)
            {
                // GetOrCreateWordDocumentData returns null only when the id already holds non-Word
                // data. GetDocumentData then returns that existing entry, so one of the two calls
                // always yields an entry.
                documentData = GetOrCreateWordDocumentData(documentContainerId) ?? GetDocumentData(documentContainerId);
                documentData.MyNuggetInfo.MyObjectType = DocumentData.MyDesignTemplate.GetDocumentProperties().GetDocumentObjectType();
            }

            // A non-null payload replaces whatever entry the id held, Excel or Word.
            documents[documentContainerId] = documentData;
        }

        public ClientDesignSheetInfo GetActiveDesignSheetInfo()
        {
            return GetActiveDesignSheetInfo(defaultDocumentIdentity);
        }

        /// <summary>
        /// Returns null for an unknown id rather than creating an entry, unlike GetDocumentData.
        /// </summary>
        public ClientDesignSheetInfo GetActiveDesignSheetInfo(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (documents.TryGetValue(documentContainerId, out var docData))
            {
                return docData.GetActiveDesignSheetInfo();
            }

            return null;
        }

        public void UpdateContentSection(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, ContentData data)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException(nameof(documentContainerId));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // GetContentDocument creates an empty content document if needed, so updating an
            // unseen id first registers one.
            var doc = GetContentDocument(documentContainerId);
            doc?.UpdateSection(data.Id, data.UserName, data.UserEmail, data.Reason, data.Locked, data.Index, data.State, data.OperationType, data.Status);
        }

        public List<ContentSection> GetContentSections(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            // Creates an empty content document for an unseen id, so the caller gets that
            // document's section list.
            return GetContentDocument(documentContainerId)?.ContentSections;
        }

        public bool AllowDocumentLevelOperations(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentId)
        {
            var documentData = GetWordDocumentData(documentId);

            if (documentData == null || documentData.MyNuggetInfo == null)
            {
                return true;
            }

            _ = DocumentData.MyDesignTemplate.GetDocumentProperties() as ExcelDocumentProperties;

            return true;
        }

        /// <summary>
        /// A null worksheet name is used by OnDocumentChanged to mean that every design sheet is
        /// dirty.
        /// </summary>
        public void OnDesignSheetDirtyStatusChanged(string worksheetName, bool isDirty)
        {
            DesignSheetDirtyStatusChangedEvent?.Invoke(worksheetName, isDirty);
        }

        /// <summary>
        /// Receives the selected regions, or null when nothing is selected.
        /// </summary>
        public delegate void DocumentChangedDelegate(
        TemplateRegion[] region);

        public event DocumentChangedDelegate DocumentChangedEvent;

        /// <summary>
        /// Like DocumentChangedDelegate, but also says which container was loaded.
        /// </summary>
        public delegate void LoadedDocumentChangedDelegate(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId,
        TemplateRegion[] region);

        public event LoadedDocumentChangedDelegate LoadedDocumentChangedEvent;

        public delegate void FolioChangedDelegate();

        public event FolioChangedDelegate FolioChangedEvent;

        public delegate void DesignSheetDirtyStatusChangedDelegate(string worksheetName, bool isDirty);

        public event DesignSheetDirtyStatusChangedDelegate DesignSheetDirtyStatusChangedEvent;

        /// <summary>
        /// The template's current selection becomes a one-element array, or null when nothing is
        /// selected.
        /// </summary>
        public void OnDocumentChanged()
        {
            var selectedRegion = DocumentData.MyDesignTemplate.GetSelectedTemplateRegion();

            if (selectedRegion != null)
            {
                OnDocumentChanged(new[] { selectedRegion });
            }
            else
            {
                OnDocumentChanged(null);
            }
        }

        /// <summary>
        /// Does nothing at all, not even marking sheets dirty, unless DocumentChangedEvent has
        /// subscribers.
        /// </summary>
        private void OnDocumentChanged(TemplateRegion[] selectedRegion)
        {
            if (DocumentChangedEvent != null)
            {
                // See if we have something selected to generate design mode indicators.
                if (selectedRegion != null && selectedRegion.Length > 0)
                {
                    // Raise the event before drawing indicators, so subscribers react to the
                    // change before the sheet is redrawn.
                    DocumentChangedEvent(selectedRegion);
                    TryDisplayDesignModeIndicators();
                }
                else
                {
                    // With no selection, subscribers get null, and every sheet is then reported
                    // dirty by passing a null name.
                    DocumentChangedEvent(null);

                    // fire event with all worksheets dirty
                    OnDesignSheetDirtyStatusChanged(null, true);
                }
            }
        }

        /// <summary>
        /// The region comes from the default identity, not from documentContainerId. When nothing
        /// is selected, subscribers get an array holding one null element. Afterwards the general
        /// document-changed path runs as well.
        /// </summary>
        public void RaiseLoadedDocumentChangedEvent(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            var selectedRegion = new[] { GetSelectedTemplateRegion() };
            LoadedDocumentChangedEvent?.Invoke(documentContainerId, selectedRegion);

            OnDocumentChanged();
        }

        /// <summary>
        /// Indicators are redrawn only when FolioChangedEvent has at least one subscriber.
        /// </summary>
        public void OnFolioChanged()
        {
            if (FolioChangedEvent != null)
            {
                FolioChangedEvent();

                TryDisplayDesignModeIndicators();
            }
        }

        /// <summary>
        /// Null when the id holds no Word data.
        /// </summary>
        public FolioProperties GetFolioProperties(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            var folioData = GetWordDocumentData(documentContainerId);

            return folioData?.MyFolioProperties;
        }

        /// <summary>
        /// When moving a sheet nuggets may not be in sync with the new sheet. So lets sync them up.
        /// </summary>
        /// <param name="sheet">Sheet being synced up</param>
        public static void UpdateNuggetLocations(BaseDesignSheetInfo sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // The one-argument overload also deletes nuggets whose cells have disappeared.
            UpdateNuggetLocations(sheet, true);
        }

        /// <summary>
        /// When moving a sheet, nuggets may not be in sync with the new sheet. So lets sync them up.
        /// </summary>
        /// <param name="sheet">Sheet being synced up</param>
        /// <param name="deleteNuggetsWithoutLocations">should we delete any nuggets that don't have a location</param>
        public static void UpdateNuggetLocations(BaseDesignSheetInfo sheet, bool deleteNuggetsWithoutLocations)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // Create a cache will all the locations within this sheet.
            var locCache = ((ILocationManagerAsync)LocationManager.Instance).CreateCache();

            // Deletion is deferred until the loop ends, so the sheet is not changed while its
            // nuggets are being enumerated.
            var badNuggetList = new List<NuggetFolioCache>();

            // go thru each nugget in the sheet.
            foreach (var nugget in sheet.Nuggets)
            {
                // Get the locations range of the nugget.
                var nuggetLoc = LocationHelper.GetCellAddress(nugget.Location);

                // Using the Location Manager to get the location out of the cache, this will get
                // an updated location no mater where the cell has moved on the sheet
                var newLoc = LocationManager.Instance.GetLocation(LocationHelper.GetLocationInfo(null, sheet.SheetKey, nugget.Location.LocationInfo), locCache);

                // update the nugget location if the old location isn't EMPTY and new location is
                // skip the ones that have really been deleted
                var newCell = LocationHelper.GetCellAddress(newLoc);

                // If we have asked that we delete nuggets without a location.
                if (deleteNuggetsWithoutLocations)
                {
                    // Has this nugget been deleted? (It had a location, but now how a location)
                    if (nuggetLoc != CellAddress.Empty && newCell == CellAddress.Empty)
                    {
                        // Add it to the delete later list
                        badNuggetList.Add(nugget);
                    }
                    else if (newCell != CellAddress.Empty)
                    {
                        // Update the nugget location
                        nugget.UpdateLocation(newLoc);
                    }
                }
                else
                {
                    // Update the location only if we have a new one.
                    if (newCell != CellAddress.Empty)
                    {
                        // Update the nugget location
                        nugget.UpdateLocation(newLoc);
                    }
                }

                // Label-suppression dependent rows are refreshed for every nugget, including ones
                // queued for deletion.
                if (nugget.HasLabelSuppression)
                {
                    nugget.MyLabelSuppression.UpdateDependentRowLocations(null, sheet.Key);
                }
            }

            // Delete any nuggets that have been deleted.
            if (deleteNuggetsWithoutLocations)
            {
                foreach (var badNugget in badNuggetList)
                {
                    sheet.DeleteNugget(badNugget);
                }
            }

            locCache.Clear();
        }

        /// <summary>
        /// Removes both the document data and the content document for the id; unknown ids are
        /// ignored.
        /// </summary>
        public void ClearDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException(nameof(documentContainerId));
            }

            documents.Remove(documentContainerId);
            contentDocuments.Remove(documentContainerId);
        }

        public bool HasDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException(nameof(documentContainerId));
            }

            return documents.ContainsKey(documentContainerId);
        }

        /// <summary>
        /// Drops every container's state. The shared tag list and event subscribers are kept.
        /// </summary>
        public void ClearDocuments()
        {
            documents.Clear();
            contentDocuments.Clear();
        }

        /// <summary>
        /// Read from and written to the active sheet of the default identity. The getter returns
        /// false and the setter does nothing when there is no active sheet.
        /// </summary>
        public bool MyQueryDesignModeOn
        {
            get
            {
                ClientDesignSheetInfo activeSheet = GetActiveDesignSheetInfo();
                return activeSheet?.AnalyticsCrossTracksOn ?? false;
            }
            set
            {
                ClientDesignSheetInfo activeSheet = GetActiveDesignSheetInfo();
                if (activeSheet != null)
                {
                    activeSheet.AnalyticsCrossTracksOn = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as MyQueryDesignModeOn, but for the tagging flag of the active sheet.
        /// </summary>
        public bool MyTaggingDesignModeOn
        {
            get
            {
                ClientDesignSheetInfo activeSheet = GetActiveDesignSheetInfo();
                return activeSheet?.TaggingCrossTracksOn ?? false;
            }
            set
            {
                ClientDesignSheetInfo activeSheet = GetActiveDesignSheetInfo();
                if (activeSheet != null)
                {
                    activeSheet.TaggingCrossTracksOn = value;
                }
            }
        }

        /// <summary>
        /// Indicators are drawn when either design mode is on.
        /// </summary>
        private bool myDesignModeOn
        {
            get
            {
                return MyQueryDesignModeOn || MyTaggingDesignModeOn;
            }
        }

        /// <summary>
        /// Cell data wins outright. Without it, the row comes from the row data and the column from
        /// the column data: a row entry at (5,1) and a column entry at (1,3) give (5,3). If either
        /// side is missing, the result is CellAddress.Empty.
        /// </summary>
        private static CellAddress GetCellAddressFromSpreadsheetCellDatas(SpreadsheetCellData rowSSCD, SpreadsheetCellData colSSCD, SpreadsheetCellData cellSSCD)
        {
            if (cellSSCD != null)
            {
                return cellSSCD.GetCellAddressStruct();
            }
            else
            {
                if (rowSSCD != null && colSSCD != null)
                {
                    return new CellAddress(rowSSCD.GetCellAddressStruct().Row, colSSCD.GetCellAddressStruct().Column);
                }
                else
                {
                    return CellAddress.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false when neither design mode is on, or when the default identity's active
        /// sheet is missing or is not a WorksheetInfo.
        /// </summary>
        public bool TryDisplayDesignModeIndicators()
        {
            if (!myDesignModeOn)
                return false;
            WorksheetInfo designSheet = GetActiveDesignSheetInfo() as WorksheetInfo;
            if (!TryDisplayDesignModeIndicators(designSheet))
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds the full set of indicator results for the sheet. Old and new sets are compared,
        /// indicators no longer wanted are removed along with their saved original formats, the new
        /// set is applied, and both the results and the formats are stored back on the sheet for
        /// the next run.
        /// </summary>
        private bool TryDisplayDesignModeIndicators(WorksheetInfo designSheet)
        {
            if (designSheet == null)
                return false;
            if (!myDesignModeOn)
                return false;

            var resultsToAdd = new DesignModeCollections<DesignDisplayBase>();
            var origDisplayToSet = new DesignModeCollections<ExcelFormat>();
            var resultsToRemove = new DesignModeCollections<DesignDisplayBase>();
            var origDisplayToRemove = new DesignModeCollections<ExcelFormat>();

            // Nuggets are synced first, so the cell addresses read below match the sheet's current
            // layout.
            UpdateNuggetLocations(designSheet);
            // Four cases depend on which hash collections are empty. With only cell data, cells
            // are handled alone. With one axis missing, cells are matched against the other axis.
            // With both axes present, the full grid is built. If there is no cell data, the
            // single-axis branches produce nothing.
            if (designSheet.HashRowDataCollection.Count == 0 && designSheet.HashColumnDataCollection.Count == 0)
            {
                if (designSheet.HashCellDataCollection.Count > 0)
                {
                    UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, Enumerable.Empty<SpreadsheetCellData>(), resultsToAdd);
                }
            }
            else if (designSheet.HashRowDataCollection.Count == 0)
            {
                UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, designSheet.HashColumnDataCollection.Values, resultsToAdd);
            }
            else if (designSheet.HashColumnDataCollection.Count == 0)
            {
                UpdateDesignModeCellsWithIntersect(designSheet.HashCellDataCollection.Values, designSheet.HashRowDataCollection.Values, resultsToAdd);
            }
            else
            {
                // Cell data keyed by address. Two cell entries at the same address would make
                // ToDictionary throw. Each grid point that finds its cell removes it, so what
                // remains are cells outside the grid.
                var remaingCells = designSheet
                .HashCellDataCollection
                .Values
                .ToDictionary(
                    v => LocationHelper.GetCellAddress(v.Location),
                    v => v);

                // Read once, so every grid point uses the same mode even though the property
                // re-reads the active sheet on each access.
                bool queryDesignModeOn = MyQueryDesignModeOn;
                // Every row crosses every column: 2 rows and 3 columns give 6 addresses, each with
                // the matching cell data if there is one.
                foreach (var rowSSCD in designSheet.SpreadsheetRowDataList)
                {
                    var rowAddr = rowSSCD.GetCellAddressStruct();
                    foreach (var colSSCD in designSheet.SpreadsheetColumnDataList)
                    {
                        var colAddr = colSSCD.GetCellAddressStruct();
                        var addr = new CellAddress(rowAddr.Row, colAddr.Column);

                        SpreadsheetCellData cellSSCD;
                        if (remaingCells.TryGetValue(new CellAddress(rowAddr.Row, colAddr.Column), out cellSSCD))
                        {
                            remaingCells.Remove(addr);
                        }

                        var result = BuildDesignModeResult(colSSCD, rowSSCD, cellSSCD, queryDesignModeOn);

                        // Results typed None are dropped here; BuildDesignModeResult can return
                        // them.
                        if (result != null && result.MyDataType != DesignDisplayBase.DataType.None)
                        {
                            resultsToAdd.AddOrUpdateDesignModeItem(result);
                        }
                    }
                }

                // Cells not on any row/column intersection are still evaluated, on their own, with
                // an empty intersect list.
                if (remaingCells.Count > 0)
                {
                    UpdateDesignModeCellsWithIntersect(remaingCells.Values, Enumerable.Empty<SpreadsheetCellData>(), resultsToAdd);
                }
            }

            // Previous indicators missing from the new set are queued for removal, together with
            // the original format saved for their cell, so that format can be restored.
            foreach (DesignDisplayBase existingItem in designSheet.DesignModeResults.GetAllDesignModeItems())
            {
                DesignDisplayBase dummy;
                if (resultsToAdd.TryGetDesignModeItem(existingItem, out dummy))
                    continue;

                resultsToRemove.AddOrUpdateDesignModeItem(existingItem);
                ExcelFormat origFormat;
                if (designSheet.DesignModeOrigFormats.TryGetDesignModeItem(new ExcelFormat(existingItem.MyCellAddress), out origFormat))
                    origDisplayToRemove.AddOrUpdateDesignModeItem(origFormat);
            }
            // For each new indicator, any original format already saved for its cell is carried
            // over, so it is not lost when the stored formats are replaced below.
            foreach (DesignDisplayBase resultToAdd in resultsToAdd.GetAllDesignModeItems())
            {
                ExcelFormat origFormat;
                if (designSheet.DesignModeOrigFormats.TryGetDesignModeItem(new ExcelFormat(resultToAdd.MyCellAddress), out origFormat))
                    origDisplayToSet.AddOrUpdateDesignModeItem(origFormat);
            }

            // remove first, then set, in case they overlap
            if (resultsToRemove.Count > 0)
                DocumentData.MyDesignTemplate.SetDesignModeDisplay(designSheet.Name, resultsToRemove, ref origDisplayToRemove, false);
            // Runs even when resultsToAdd is empty.
            DocumentData.MyDesignTemplate.SetDesignModeDisplay(designSheet.Name, resultsToAdd, ref origDisplayToSet, true);

            // Stored for the next run's comparison.
            designSheet.DesignModeResults = resultsToAdd;
            designSheet.DesignModeOrigFormats = origDisplayToSet;
            // Query design mode keeps the state read from the active sheet. Drawing indicators
            // does not change it.
            designSheet.AnalyticsCrossTracksOn = MyQueryDesignModeOn;

            return true;
        }

        /// <summary>
        /// For each cell, the first intersect entry that shares its row or column is used. A shared
        /// column passes the entry as column data, a shared row passes it as row data, and the same
        /// address passes it as both. A cell with no match, or an empty intersect list, is
        /// evaluated alone. Items of type None are not added.
        /// </summary>
        private void UpdateDesignModeCellsWithIntersect(IEnumerable<SpreadsheetCellData> cells, IEnumerable<SpreadsheetCellData> intersect, DesignModeCollections<DesignDisplayBase> designModeResults)
        {
            if (cells == null || intersect == null)
            {
                return;
            }

            // Materialized once, because the list is scanned again for every cell.
            var intersectList = intersect.ToList();
            // Read once, so all cells in this pass use the same mode.
            var queryDesignModeOn = MyQueryDesignModeOn;

            foreach (SpreadsheetCellData cell in cells)
            {
                var point = cell.GetCellAddressStruct();
                var found = false;

                foreach (var item in intersectList)
                {
                    var itemAddress = item.GetCellAddressStruct();
                    if (point.Column == itemAddress.Column || point.Row == itemAddress.Row)
                    {
                        var designModeResult = BuildDesignModeResult(
                            point.Column == itemAddress.Column ? item : null,
                            point.Row == itemAddress.Row ? item : null,
                            cell,
                            queryDesignModeOn);

                        if (designModeResult != null && designModeResult.MyDataType != DesignDisplayBase.DataType.None)
                        {
                            designModeResults.AddOrUpdateDesignModeItem(designModeResult);
                        }

                        found = true;
                        // Only the first match counts. For a cell at (4,2) with entries (1,2) and
                        // (4,1), whichever comes first in the list decides whether it is treated
                        // as column or row data.
                        break;
                    }
                }

                if (!found)
                {
                    var designModeResult = BuildDesignModeResult(null, null, cell, queryDesignModeOn);

                    if (designModeResult != null && designModeResult.MyDataType != DesignDisplayBase.DataType.None)
                    {
                        designModeResults.AddOrUpdateDesignModeItem(designModeResult);
                    }
                }
            }
        }

        /// <summary>
        /// At both call sites the flag is MyQueryDesignModeOn. True runs the query rules; false
        /// runs the tagging rules, which only flag footnote links. Null means no indicator. A
        /// result typed None can also come back, and callers discard it.
        /// </summary>
        private static DesignDisplayBase BuildDesignModeResult(SpreadsheetCellData columnData, SpreadsheetCellData rowData, SpreadsheetCellData cellData, bool isDesignModeOn)
        {
            // The address is computed before the all-null check, so a missing input gives
            // CellAddress.Empty here. Rows or columns at or below zero are rejected just after.
            var cellAddress = GetCellAddressFromSpreadsheetCellDatas(rowData, columnData, cellData);
            DesignDisplayBase dmr = new DesignDisplayBase(cellAddress);

            if (columnData == null && rowData == null && cellData == null)
            {
                return null;
            }

            if (cellAddress.Row <= 0 || cellAddress.Column <= 0)
            {
                return null;
            }

            if (isDesignModeOn)
            {
                if (cellData != null)
                {
                    // Check Cell nugget first.
                    bool sendResult = true;
                    // A cell nugget with a recognised type returns at once. One with no recognised
                    // type also returns, with type None, so its row and column are not checked.
                    // The exception is a Data nugget: it falls through to the row and column label
                    // checks instead.
                    SetQueryDataTypeFromNuggetFolioCache(dmr, cellData.MyNuggetFolioCache);

                    if (dmr.MyDataType == DesignDisplayBase.DataType.None)
                    {
                        // if it's a data nugget that doesn't have a Query Cube, we want to do design indicators but won't show VM stuff
                        if (cellData.MyNuggetFolioCache != null && cellData.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.Data)
                        {
                            sendResult = false;
                        }
                    }

                    if (sendResult)
                    {
                        return dmr;
                    }
                }

                // If there is no cell data, check column or row sides.
                int numFound = 0;

                // Either side being a Label makes the result a Label; numFound only records
                // whether at least one side matched.
                if (columnData != null && columnData.DataType == NuggetFolioCache.DataType.Label)
                {
                    dmr.MyDataType = DesignDisplayBase.DataType.Label;
                    numFound++; // count the number of Label sides found.
                }

                if (rowData != null && rowData.DataType == NuggetFolioCache.DataType.Label)
                {
                    dmr.MyDataType = DesignDisplayBase.DataType.Label;
                    numFound++; // count the number of Label sides found.
                }

                if (numFound > 0)
                {
                    return dmr;
                }
                else
                {
                    // With no label on either side, the row nugget decides the type when both
                    // sides exist. The result is returned even if it stays None.
                    if (columnData != null && rowData != null)
                    {
                        // Default to row nugget data.
                        SetQueryDataTypeFromNuggetFolioCache(dmr, rowData.MyNuggetFolioCache);
                        return dmr;
                    }

                    return null;
                }
            }
            else
            {
                // Tagging rules: a footnote value in the cell nugget wins.
                if (cellData != null)
                {
                    // Check Cell nugget first.
                    SetTaggingDataTypeFromNuggetFolioCache(dmr, cellData.MyNuggetFolioCache);
                }

                if (dmr.MyDataType == DesignDisplayBase.DataType.None)
                {
                    // Without a cell footnote, both row and column must be footnote values. The
                    // row being one only permits the column check: the type is reset, and the
                    // column nugget then sets it again or leaves it None.
                    if (columnData != null && rowData != null)
                    {
                        SetTaggingDataTypeFromNuggetFolioCache(dmr, rowData.MyNuggetFolioCache);
                        if (dmr.MyDataType != DesignDisplayBase.DataType.None)
                        {
                            dmr.MyDataType = DesignDisplayBase.DataType.None;
                            SetTaggingDataTypeFromNuggetFolioCache(dmr, columnData.MyNuggetFolioCache);
                        }
                    }
                }

                if (dmr.MyDataType == DesignDisplayBase.DataType.None)
                {
                    return null;
                }

                return dmr;
            }
        }

        /// <summary>
        /// Order of checks: label suppression gives LabelSuppression. A Data nugget with a category
        /// container or suppression attributes gives MetaData. Value gives Value and Label gives
        /// Label. A plain Data nugget and any other type leave the current type unchanged.
        /// </summary>
        private static void SetQueryDataTypeFromNuggetFolioCache(DesignDisplayBase designObject, NuggetFolioCache nfc)
        {
            if (nfc == null)
            {
                return;
            }

            if (nfc.MyLabelSuppression != null)
            {
                designObject.MyDataType = DesignDisplayBase.DataType.LabelSuppression;
                return;
            }

            if (nfc.MyDataType == NuggetFolioCache.DataType.Data)
            {
                bool isMetaData = false;

                if (nfc.MyCategoryNuggetContainer != null)
                {
                    isMetaData = true;
                }
                else if (nfc.MySuppressionAttributes != null)
                {
                    isMetaData = true;
                }

                if (isMetaData)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.MetaData;
                    return;
                }
            }
            else
            {
                if (nfc.MyDataType == NuggetFolioCache.DataType.Value)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Value;
                    return;
                }
                else if (nfc.MyDataType == NuggetFolioCache.DataType.Label)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.Label;
                    return;
                }
            }

            return;
        }

        /// <summary>
        /// Only a Value nugget whose Excel value is a footnote sets FootNoteLink. Every other case
        /// leaves the type unchanged.
        /// </summary>
        private static void SetTaggingDataTypeFromNuggetFolioCache(DesignDisplayBase designObject, NuggetFolioCache nfc)
        {
            if (nfc == null)
            {
                return;
            }

            if (nfc.MyDataType == NuggetFolioCache.DataType.Value)
            {
                if (nfc.MyExcelValue != null && nfc.MyExcelValue.MyValueType == ValueType.FootNote)
                {
                    designObject.MyDataType = DesignDisplayBase.DataType.FootNoteLink;
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the shared tag list by default.
        /// </summary>
        public IEnumerable<IExplorerItem> GetExplorerItems(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, FilterParameterPackage filterPackage, IComparer<IExplorerItem> comparerSheet, IComparer<IExplorerItem> comparerNoteBlock)
        {
            return GetExplorerItems(documentContainerId, filterPackage, comparerSheet, comparerNoteBlock, true);
        }

        public IEnumerable<IExplorerItem> GetExplorerItems(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, FilterParameterPackage filterPackage, IComparer<IExplorerItem> comparerSheet, IComparer<IExplorerItem> comparerNoteBlock, bool rebuildData)
        {
            return GetFilteredTaggingResults(documentContainerId, filterPackage, comparerSheet, comparerNoteBlock, rebuildData);
        }

        private IEnumerable<IExplorerItem> GetFilteredTaggingResults(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, FilterParameterPackage filterPackage, IComparer<IExplorerItem> comparerSheet, IComparer<IExplorerItem> comparerNoteBlock, bool rebuildData)
        {
            // && binds tighter than ||, so an empty filter list still goes on when a predefined
            // filter type is set. A null package, null filters, or no filters and no predefined
            // type all give an empty result.
            if (filterPackage == null || filterPackage.Filters == null || filterPackage.Filters.Count == 0 && !filterPackage.PredefinedFilterType.HasValue)
            {
                return Array.Empty<IExplorerItem>();
            }

            var taggingListFilter = GetTaggingListFilter(documentContainerId, filterPackage);

            // The rebuild clears the shared list before refilling it. If the id holds no Word
            // data, the list stays empty and the result is empty.
            if (rebuildData)
            {
                taggingInfoItems.Clear();
                GetWordDocumentData(documentContainerId)?.GetAllLinkingInfos(ref taggingInfoItems, taggingListFilter);
            }


            // Filtering uses the shared list as it stands now, whether it was just rebuilt or not.
            var filteredUnsortedExplorerItems = GetFilteredUnsortedExplorerItems(filterPackage);
            return OrganizeExplorerItems(comparerSheet, comparerNoteBlock, filteredUnsortedExplorerItems);
        }

        /// <summary>
        /// Builds the filter that decides which markup blocks the tag list draws from. For a
        /// template whose document properties are not Word properties, a default TaggingListFilter
        /// is returned unchanged.
        /// </summary>
        private TaggingListFilter GetTaggingListFilter(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity documentContainerId, FilterParameterPackage filterPackage)
        {
            var taggingListFilter = new TaggingListFilter();

            if (filterPackage == null)
            {
                filterPackage = new FilterParameterPackage();
            }
            bool isWordType = DocumentData.MyDesignTemplate.GetDocumentProperties() is WordDocumentProperties;

            if (isWordType)
            {
                INoteTagger mainMarkup = null;

                // Word templates must have this noteblock. Without it the filter cannot be built
                // and an ApplicationException is thrown.
                if (!DocumentData.MyDesignTemplate.TryGetNoteblock("Document", "DocumentNoteBlock", out mainMarkup))
                {
                    throw new ApplicationException("Failed to find the Word document");
                }
                // A section filter needs a non-empty section id. Otherwise every markup id in
                // document order is used, and block-id filtering is turned off.
                if (filterPackage.IsSectionBasedFilter && !string.IsNullOrEmpty(filterPackage.SectionId))
                {
                    taggingListFilter.OrderedBlockIds = mainMarkup.GetOrderedMarkupIdsFromSection(filterPackage.SectionId);
                    taggingListFilter.SectionId = filterPackage.SectionId;
                    taggingListFilter.IsSectionBasedFilter = true;

                }
                else
                {
                    taggingListFilter.OrderedBlockIds = mainMarkup.GetOrderedMarkupIds();
                    taggingListFilter.FilterByBlockIds = false;
                    taggingListFilter.IsSectionBasedFilter = false;
                }

                // Section details are loaded only when some filter targets the Section field;
                // GetContentSections may create an empty content document for the id.
                taggingListFilter.IncludeSectionInfo = filterPackage != null && filterPackage.Filters != null && filterPackage.Filters.Any(x => x.FieldName.Equals(ReviewFilterField.Section));

                if (taggingListFilter.IncludeSectionInfo)
                {
                    taggingListFilter.ContentSetions = GetContentSections(documentContainerId);
                }

                var mainDoc = GetWordDocumentData(documentContainerId);
                var links = mainDoc?.GetReviewFilterLinkingInfo(filterPackage);

                if (links != null)
                {
                    // Narrows the ordered ids to blocks that have review-filter links. Intersect
                    // keeps the markup's order and drops duplicates: ids [a,b,c] with links to c
                    // and a become [a,c].
                    var orderedBlockIds = links.Select(li => li.DetailBlockId);
                    var intersectCollection = taggingListFilter.OrderedBlockIds
                    .Intersect(orderedBlockIds)
                    .ToList();

                    taggingListFilter.OrderedBlockIds = intersectCollection;
                }

                // All three linked predefined types restrict the list to linking data; other
                // predefined types leave the flag as it is.
                if (filterPackage.PredefinedFilterType.HasValue)
                {
                    switch (filterPackage.PredefinedFilterType.Value)
                    {
                        case PredefinedFilterType.LinkedAll:
                        case PredefinedFilterType.LinkedNarrative:
                        case PredefinedFilterType.LinkedTable:
                            {
                                taggingListFilter.IncludeLinkingOnly = true;
                            }
                            break;
                    }
                }
            }

            return taggingListFilter;
        }

        /// <summary>
        /// Gets a list of all the sheet names
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetSheetNames()
        {
            // Null when there is no design template; GetOrderedWorksheetsFromAllMarkup then falls
            // back to alphabetical order.
            return DocumentData.MyDesignTemplate?.GetSheetNames();
        }

        /// <summary>
        /// Organizes the tag data into the comparer specified and a structure so the user can see 
        ///                 where the data lives and it's relationship to the content document
        /// </summary>
        /// <param name="comparerSheet">Sheet Comparer</param>
        /// <param name="comparerNoteblock">Noteblock Comparer</param>
        /// <param name="explorerItems">List of items to sort</param>
        /// <returns>A collection of sorted explorer items Parent/Child relationship</returns>
        private List<IExplorerItem> OrganizeExplorerItems(IComparer<IExplorerItem> comparerSheet, IComparer<IExplorerItem> comparerNoteblock, IEnumerable<IExplorerItem> explorerItems)
        {
            // This query is lazy, so each FirstOrDefault below runs it again and makes fresh
            // worksheet items with new Guids. Only their labels are used, to pick leaves; the
            // worksheet items themselves are not added to the result.
            var sheetguides = explorerItems
            .GroupBy(ei => ei.RegionKey.SheetName)
            .Select(eig => new ExplorerItem
            {
                ExplorerType = ExplorerType.Worksheet,
                Label = eig.Key,
                Key = Guid.NewGuid(),
                ParentKey = null,
                RegionKey = new RegionKey((IBlockKey)null, eig.Key)
            });

            // Order sheet guides by the sheet order in the workbook.
            var orderedWorksheetNames = GetOrderedWorksheetsFromAllMarkup();
            var unsortedReviewersGuide = new List<IExplorerItem>();
            // Walks sheets in the order of the dictionary's keys. Items on sheets that are missing
            // from that dictionary are left out of the result.
            foreach (var sheet in orderedWorksheetNames.Keys)
            {
                var sg = sheetguides.FirstOrDefault(s => s.RegionKey.SheetName == sheet);
                if (sg != null)
                {
                    unsortedReviewersGuide.AddRange(BuildSortedLeafCollection(explorerItems, sg, comparerSheet, comparerNoteblock, new List<ExplorerType> { ExplorerType.Noteblock }, "Note Block"));
                }
            }

            return unsortedReviewersGuide;
        }

        /// <summary>
        /// Sheet names that appear in the tag list, alphabetical by default. When the template
        /// supplies sheet names, intersecting them with the tagged names keeps the template's order
        /// and drops sheets with no tags. Both Distinct and Intersect give unique names, so
        /// ToDictionary never sees a duplicate key.
        /// </summary>
        private Dictionary<string, string> GetOrderedWorksheetsFromAllMarkup()
        {
            IEnumerable<string> distinctSheetNames = taggingInfoItems.Select(t => t.RegionKey.SheetName).Distinct();
            IOrderedEnumerable<string> orderedSheetNames = distinctSheetNames.OrderBy(x => x);
            var worksheetNames = GetSheetNames();

            if (worksheetNames == null)
            {
                return orderedSheetNames.ToDictionary(x => x, x => x);
            }

            var intersect = worksheetNames.Intersect(orderedSheetNames);
            return intersect.ToDictionary(x => x, x => x);
        }

        /// <summary>
        /// Picks the given sheet's items of the requested types and sets a parent key on those same
        /// objects, so the caller's items are changed in place. The label argument does not affect
        /// the result.
        /// </summary>
        private List<IExplorerItem> BuildSortedLeafCollection(IEnumerable<IExplorerItem> explorerItems, ExplorerItem sg, IComparer<IExplorerItem> comparer, IComparer<IExplorerItem> noteblockComparer, List<ExplorerType> searchForTypes, string label)
        {
            var sortedList = new List<IExplorerItem>();
            var leaves = explorerItems
            .Where(ei => searchForTypes.Contains(ei.ExplorerType) && ei.RegionKey.SheetName == sg.Label);

            // A non-null comparer only turns on sorting by ExplorerComparer; the comparer that was
            // passed in is not used for the sort.
            if (comparer != null)
            {
                leaves = leaves
                .OrderBy(ei => ei, new ExplorerComparer());
            }

            if (noteblockComparer != null)
            {
                // OrderBy replaces the previous ordering rather than adding to it. Because LINQ
                // OrderBy is stable, when both comparers are given, the ExplorerComparer order
                // still breaks ties.
                leaves = leaves
                .OrderBy(ei => ei, noteblockComparer);
            }

            if (leaves.Count() > 0)
            {
                // All leaves of this sheet share one new Guid as their parent key; it differs from
                // the worksheet item's Key.
                Guid parent = Guid.NewGuid();
                foreach (var leaf in leaves)
                {
                    leaf.ParentKey = parent;
                    sortedList.Add(leaf);
                }
            }

            return sortedList;
        }

        /// <summary>
        /// Precedence: noteblock region, then dimension members without an element, then dimension
        /// members with an element, then an element id, calendar data, or precision or scale (these
        /// three give Element). A tag with dimension members and an element id is ElementDimension.
        /// Tags matching none of these are NotSet and the method returns false.
        /// </summary>
        private bool TryDetermineExplorerTypeForTags(TaggingInfo ti, out ExplorerType ep)
        {
            if (ti.RegionKey.IsNoteblockRegion)
            {
                // For noteblocks we just group them by their sheet.
                ep = ExplorerType.Noteblock;
            }
            else if (ti.DimensionMemberIds.Count() > 0 && string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.DimensionMember;
            }
            else if (ti.DimensionMemberIds.Count() > 0 && !string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.ElementDimension;
            }
            else if (!string.IsNullOrEmpty(ti.ElementId))
            {
                ep = ExplorerType.Element;
            }
            else if (!string.IsNullOrEmpty(ti.CalendarData))
            {
                ep = ExplorerType.Element;
            }
            else if (!string.IsNullOrEmpty(ti.Precision) || !string.IsNullOrEmpty(ti.Scale))
            {
                ep = ExplorerType.Element;
            }
            else
            {
                ep = ExplorerType.NotSet;
            }

            return ep != ExplorerType.NotSet;
        }

        /// <summary>
        /// Filters the master list of tags based on the filterParam passed.
        /// </summary>
        /// <param name="filterPackage">A FilterParameterPackage that holds tagging and LinkedTable filters</param>
        /// <returns>An unsorted list of filtered tags</returns>
        private List<IExplorerItem> GetFilteredUnsortedExplorerItems(FilterParameterPackage filterPackage)
        {
            var explorerGroup = new List<ExplorerGroup>();
            var resultExplorerItems = new List<IExplorerItem>();

            try
            {
                if (filterPackage == null || filterPackage.Filters == null)
                {
                    throw new ArgumentException("Filter Params are required.");
                }

                // An empty filter list means every tag with a known explorer type.
                if (!filterPackage.Filters.Any())
                {
                    // No filters have been applied, take every tag.
                    var allExplorerItems = FilterTags(null, ConditionalOperatorType.And, filterPackage);
                    return allExplorerItems.ToList();
                }

                var groupedFilters = filterPackage.Filters.GroupBy(fp => fp.GroupId).Select(g => new { GroupId = g.Key, FilterParam = g });
                if (groupedFilters.Any())
                {
                    // One or more filters have been applied.
                    foreach (var filterGroup in groupedFilters)
                    {
                        // This holds the final list of elements after this filter has been applied.
                        IEnumerable<IExplorerItem> explorerItems = new List<IExplorerItem>();

                        // This holds the conditional operator at the group level
                        ConditionalOperatorType optorGrp = ConditionalOperatorType.And;

                        // This will hold the filter elements during processing but prior to "ANDing, or Orings" to the final list.
                        List<IExplorerItem> filteredExplorerItems = new List<IExplorerItem>();

                        // Advances for every parameter, even ones whose review item is neither
                        // Both nor Tagging. So the group's list is seeded only if its first
                        // parameter is one of those two.
                        int count = 0;

                        foreach (var filterParam in filterGroup.FilterParam)
                        {

                            var reviewItem = filterParam.GetReviewItemAttribute();
                            if (reviewItem.ReviewItemField == ReviewItemTypeAttribute.ReviewItem.Both)
                            {
                                // The predicate is null, so each matching parameter contributes
                                // the full tag list. Its operator then decides how that list is
                                // joined.
                                filteredExplorerItems = FilterTags(null, filterParam.ConditionalOperator, filterPackage);
                                JoinFilteredToList(ref explorerItems, filteredExplorerItems, filterParam.ConditionalOperator, count);
                            }

                            if (reviewItem.ReviewItemField == ReviewItemTypeAttribute.ReviewItem.Tagging)
                            {
                                filteredExplorerItems = FilterTags(null, filterParam.ConditionalOperator, filterPackage);
                                JoinFilteredToList(ref explorerItems, filteredExplorerItems, filterParam.ConditionalOperator, count);
                            }

                            count++;
                        }

                        // Capture the list of explorer items filtered from this level and stash them away for processing later.
                        var filterTup = new ExplorerGroup(filterGroup.FilterParam.First().ConditionalOperator, explorerItems);
                        explorerGroup.Add(filterTup);
                    }

                    bool first = true;
                    foreach (var exworkitem in explorerGroup)
                    {
                        if (first)
                        {
                            resultExplorerItems = exworkitem.ExplorerItems.ToList();
                            first = false;
                        }
                        else
                        {
                            if (exworkitem.Operator == ConditionalOperatorType.Or)
                            {
                                // The comparer matches items by region. FilterTags gives each item
                                // a new Guid key, so items from separate calls would not otherwise
                                // match.
                                resultExplorerItems = resultExplorerItems.Union(exworkitem.ExplorerItems, new ExplorerItemRegionComparer()).ToList();
                            }
                            else if (exworkitem.Operator == ConditionalOperatorType.And)
                            {
                                resultExplorerItems = resultExplorerItems.Intersect(exworkitem.ExplorerItems, new ExplorerItemRegionComparer()).ToList();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                throw;
            }

            return resultExplorerItems.ToList();
        }
        /// <summary>
        /// Index 0 replaces the running list. After that, And intersects and Or unions by region;
        /// any other operator leaves the list unchanged. Results stay lazy until the caller calls
        /// ToList.
        /// </summary>
        private void JoinFilteredToList(ref IEnumerable<IExplorerItem> intoExplorerItems, IEnumerable<IExplorerItem> filteredExplorerItems, ConditionalOperatorType conditionalOperatorType, int filterParamIndex)
        {
            if (filterParamIndex == 0)
            {
                //if first filterParam, fill the list
                intoExplorerItems = filteredExplorerItems;
                return;
            }

            if (conditionalOperatorType == ConditionalOperatorType.And)
            {
                // Intersect the list of explorer items with the filtered items.
                intoExplorerItems = intoExplorerItems.Intersect(filteredExplorerItems, new ExplorerItemRegionComparer());
            }
            else if (conditionalOperatorType == ConditionalOperatorType.Or)
            {
                // Union the list of explorer items with the filtered items.
                intoExplorerItems = intoExplorerItems.Union(filteredExplorerItems, new ExplorerItemRegionComparer());
            }
        }

        /// <summary>
        /// Turns tags into explorer items with fresh Guid keys, skipping tags whose explorer type
        /// cannot be determined. A null predicate takes every tag in the shared list.
        /// </summary>
        private List<IExplorerItem> FilterTags(Expression<Func<TaggingInfo, bool>> predicate, ConditionalOperatorType logicalOperator, FilterParameterPackage filterPackage)
        {
            var explorerItems = new List<IExplorerItem>();

            var tiItems = predicate == null ?
          taggingInfoItems :
          taggingInfoItems.Where(predicate.Compile());


            foreach (var ti in tiItems)
            {
                var leafLabel = string.Empty;
                var elementStdLabel = string.Empty;
                // Labels are filled only for the three linked predefined filters; for any other
                // filter both labels stay empty strings.
                if (filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedAll
                    || filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedNarrative
                    || filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedTable)
                {
                    elementStdLabel = ti.ElementStandardLabel;
                    leafLabel = ti.LeafLabel;
                }

                var ep = ExplorerType.NotSet;

                if (TryDetermineExplorerTypeForTags(ti, out ep))
                {
                    explorerItems.Add(new ExplorerItem
                    {
                        Key = Guid.NewGuid(),
                        RegionKey = ti.RegionKey,
                        Label = elementStdLabel,
                        ExplorerType = ep,
                        LeafLabel = leafLabel,
                        SortIndex = ti.DocumentSortIndex
                    });
                }
            }

            return explorerItems;
        }

        /// <summary>
        /// Holds one filter group's operator and its items until all groups can be combined.
        /// </summary>
        private class ExplorerGroup
        {
            public ConditionalOperatorType Operator;

            public IEnumerable<IExplorerItem> ExplorerItems;

            public ExplorerGroup(ConditionalOperatorType condOperator, IEnumerable<IExplorerItem> explorerItems)
            {
                ExplorerItems = explorerItems;
                Operator = condOperator;
            }
        }
    }
}
#pragma warning restore 1591
