using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Answer to a prompt about content that is already present; None is zero, so it is the value
    /// of an unset field or a default instance.
    /// </summary>
    public enum ReplacePromptResponse
    {
        None = 0,
        Append,
        Replace,
        Cancel,
        ApplyToAll,
        MultipleApplyIteration,
        NoPrompting = ApplyToAll,
        AcceptAll = ApplyToAll,
        NotReplacing = Append,
        AppendToExistingElement = Append,
        ReplaceExistingElement = Replace,
        YesReplace = Replace,
        NoToAll = Replace,
        DoNothing = Cancel
    }

    /// <summary>
    /// Async workbook contract, covering the sheet, selection, location map and stored data
    /// operations. The synchronous IWorkbookClient builds on this interface, so any member added
    /// here must also be met by every synchronous implementation.
    /// </summary>
    public interface IWorkbookClientAsync : IVersionedDocumentAsync, IDocumentContainerClientAsync, ILocationSelectionClientAsync
    {
        /// <summary>
        /// Provides access to the DialogClient.
        /// </summary>
        IDialogClientAsync DialogClient { get;  }

        /// <summary>
        /// Location categories known to the workbook; DeleteLocationMapAsync takes one of these to
        /// choose which map to remove.
        /// </summary>
        IEnumerable<LocationCategory> LocationCategories { get; }

        /// <summary>
        /// Creates a new Workbook with a worksheet with default Name.
        /// </summary>
        Task<string> CreateSheetAsync();

        /// <summary>
        /// Creates a new worksheet with given name after the given sheet
        /// </summary>
        /// <returns></returns>
        Task<string> CreateSheetAfterAsync(string afterSheetName);

        /// <summary>
        /// Gets the workbook client instance for the current active clientclient.
        /// </summary>
        /// <returns></returns>
        Task<IWorksheetClientAsync> GetActiveWorksheetClientAsync();

        /// <summary>
        /// Returns a boolean indicating if the current active worksheet has been marked as a Reporting worksheet.
        /// </summary>
        Task<bool> IsActiveReportingWorksheetAsync();

        /// <summary>
        /// Gets an IWorksheetClient representing the Excel worksheet with the specified goup-based unique key
        /// </summary>
        /// <param name="sheetKey"></param>
        Task<IWorksheetClientAsync> GetWorksheetClientAsync(Guid sheetKey);

        /// <summary>
        /// Gets an IWorksheetClient representing the Excel worksheet with the specified name.
        /// </summary>
        /// <param name="sheetName"></param>
        Task<IWorksheetClientAsync> GetWorksheetClientAsync(string sheetName);

        /// <summary>
        /// Returns whether the Workbook is protected.
        /// </summary>
        Task<bool> IsStructureProtectedAsync();

        /// <summary>
        /// Gets the worksheetclients.
        /// </summary>
        Task<IEnumerable<IWorksheetClientAsync>> GetWorksheetClientsAsync();

        /// <summary>
        /// Determines if any of the hidden location map sheets protected.
        /// </summary>
        Task<bool> IsAnyLocationMapProtectedAsync();

        /// <summary>
        /// Determines whether the workbook is editable.
        /// </summary>
        Task<bool> IsEditableAsync();

        /// <summary>
        /// Creates LocationMap objects on their respective location sheets.
        /// </summary>
        Task CreateLocationMapsAsync();

        /// <summary>
        /// Initializes the workbook for loading reporting worksheets. Must be called before calling the GetDataStoreClient method.
        /// </summary>
        void InitializeForContentLoading();

        /// <summary>
        /// Returns the DataStoreClient for the specified worksheet.
        /// </summary>
        /// <typeparam name="T">The type of object to be stored in the Custom Xml Part</typeparam>
        /// <param name="sheetKey"></param>
        Task<IDataStoreClient<T>> GetDataStoreClientAsync<T>(Guid sheetKey) where T : class, IXmlSerializable, new();

        /// <summary>
        /// Returns the DataStoreClient for the specified worksheet.
        /// </summary>
        /// <param name="sheetKey"></param>
        /// <param name="sheetIdentifierCache"></param>
        IDataStoreClient<T> GetDataStoreClient<T>(Guid sheetKey, ISheetIdentifierCache sheetIdentifierCache) where T : class, IXmlSerializable, new();

        /// <summary>
        /// Returns the DataStoreClient for the specified worksheet.
        /// </summary>
        IDataStoreClient<T> GetDataStoreClient<T>() where T : class, IXmlSerializable, new();

        /// <summary>
        /// Removes the document content.
        /// </summary>
        Task RemoveDocumentContentAsync(Document document);

        /// <summary>
        /// Deletes the location maps from sheet.
        /// </summary>
        /// <param name="category"></param>
        Task DeleteLocationMapAsync(LocationCategory category);

        /// <summary>
        /// Removes reporting document properties from the wokrbook, this happens in load replace cases.
        /// </summary>
        Task RemoveReportingDocumentPropertiesAsync();

        /// <summary>
        /// Gets the selected ranges address alone.
        /// </summary>
        Task<string> GetSelectedRangesAddressAsync();

        /// <summary>
        /// Gets the selected range info out of which RowColumnRangeClient can be built. This is added only because of open api style calls.
        /// </summary>
        Task<IEnumerable<RangeInfoResult>> GetSelectedRangeInfoResults();

        /// <summary>
        /// Gets the sheet Ids across all the worksheets in the active workbook. 
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Guid>> GetSheetIdsAsync();

        /// <summary>
        /// Determines if the document loaded is legacy serialization version.
        /// </summary>
        Task<bool> IsLegacyDocumentAsync();

        /// <summary>
        /// Removes the legacy document content.
        /// This is done by deleting the reporting sheets one by one.
        /// </summary>
        Task RemoveLegacyDocumentContentAsync();

        /// <summary>
        /// Initializes the location map for both rows and columns.
        /// </summary>
        Task InitializeLocationMapAsync();

        /// <summary>
        /// Determines whether specified sheetGroupingKey belongs to any sheets in workbook by comparing all the sheet's istId document property.
        /// </summary>
        Task<bool> ContainsWorksheetAsync(Guid sheetKey);

        /// <summary>
        /// When the workbook client is instantiated from an Open API document, because the constructor is synchronous but some of 
        /// the initialization is asynchronous, there is an Activate method that should be called in the background to finish lazy init.
        /// </summary>
        void Activate();
        
        /// <summary>
        /// Gets the count of selected sheets across all workbooks.
        /// </summary>
        Task<int> GetCountOfSheetsSelectedAsync();

        /// <summary>
        /// Gets an identifier result for each sheet in the workbook, built from the same sheet name
        /// and index data that GetSheetIdentifier gives for a single worksheet.
        /// </summary>
        Task<IEnumerable<SheetIdentifierResult>> GetSheetIdentifiersAsync();

        /// <summary>
        /// Gets a cache of sheet identifiers, which can then be passed to the synchronous
        /// GetDataStoreClient overload that takes one.
        /// </summary>
        Task<ISheetIdentifierCache> GetSheetIdentifierCache();

        /// <summary>
        /// Synchronous lookup by an identifier string of the kind
        /// IWorksheetClientAsync.GetSheetIdentifier returns. Because that identifier carries the
        /// sheet's name and index, renaming or moving a sheet changes it, so a stored identifier
        /// can go stale.
        /// </summary>
        IWorksheetClientAsync GetWorksheetClientByIdentifier(string sheetIdentifier);
    }
}
