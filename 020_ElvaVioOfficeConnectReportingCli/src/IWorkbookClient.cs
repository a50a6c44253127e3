using System;
using System.Collections.Generic;
using System.Drawing;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The workbook contract in synchronous form; it extends the async contract, so an
    /// implementation also carries every async member, and two members share names with the async
    /// side (DialogClient here hides the async DialogClient with a synchronous dialog client type).
    /// </summary>
    public interface IWorkbookClient : IWorkbookClientAsync, IDocumentContainerClient, IVersionedDocument, ILocationSelectionClient
    {
        /// <summary>
        /// Provides access to the DialogClient.
        /// </summary>
        IDialogClient DialogClient { get; }

        /// <summary>
        /// Get an IExpandToLevelClient
        /// </summary>
        /// <param name="supportedFeatures"></param>
        /// <returns></returns>
        IExpandToLevelClient GetExpandToLevelClient(ProductFeatures supportedFeatures);

        /// <summary>
        /// Gets an IWorksheetClient representing the Excel worksheet with the specified goup-based unique key
        /// </summary>
        /// <param name="sheetKey"></param>
        /// <returns></returns>
        IWorksheetClient GetWorksheetClient(Guid sheetKey);

        /// <summary>
        /// Returns an IExpandClient object. 
        /// </summary>
        /// <param name="dataSession">The data session anchoring the contract for this request.</param>
        /// <param name="supportedFeatures">A set of features relevant to an authenticated session. May be derived from DataInstanceInfo.</param>
        /// <param name="viewTitle">The title of the report.</param>        
        /// <param name="reportDate">The date associated with the report. Defaults to DateTime.Now.</param>
        /// <param name="expandInput">The object containing the selected row and column entity identities and the selection mode.</param>
        /// <param name="orderedSelectedEntities">The final selected members, in order.</param>
        /// <returns></returns>
        IExpandClient GetPartElementSelectionClient(DataSession dataSession, ProductFeatures supportedFeatures, string viewTitle, DateTime reportDate, ExpandClientInput expandInput, IEnumerable<EntityIdentity> orderedSelectedEntities);

        /// <summary>
        /// Gets an IWorksheetClient representing the Excel worksheet with the specified name.
        /// </summary>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        IWorksheetClient GetWorksheetClient(string sheetName);

        /// <summary>
        /// Gets the worksheetclients.
        /// </summary>
        IEnumerable<IWorksheetClient> WorksheetClients { get; }

        /// <summary>
        /// Gets the workbook client instance for the current active clientclient.
        /// </summary>
        /// <returns></returns>
        IWorksheetClient GetActiveWorksheetClient();

        /// <summary>
        /// Determines whether the workbook is editable.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Returns whether the Workbook is protected.
        /// </summary>
        bool IsStructureProtected { get; }

        /// <summary>
        /// Determines if any of the hidden location map sheets protected.
        /// </summary>
        bool IsAnyLocationMapProtected { get; }

        /// <summary>
        /// Returns whether the dirty flag of document is set.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Gets the selected worksheet names.
        /// </summary>
        IEnumerable<string> SelectedSheetNames { get; }

        /// <summary>
        /// Gets all the selected worksheetClients.
        /// </summary>
        IEnumerable<IWorksheetClient> SelectedWorksheetClients { get; }

        /// <summary>
        /// Gets all the visible worksheet names.
        /// </summary>
        IEnumerable<string> AllVisibleWorksheetNames { get; }

        /// <summary>
        /// Gets all the visible sheet names. Returns worksheet name if its a reporting sheet otherwise formatted worksheet name.
        /// </summary>
        IEnumerable<string> AllVisibleSheetNames { get; }

        /// <summary>
        /// Gets the count of sheet(s) selected
        /// </summary>
        int CountOfSheetsSelected { get; }

        /// <summary>
        /// Returns the value of the specified property in the document.
        /// </summary>
        /// <param name="propertyName"></param>
        string GetDocumentPropertyValue(string propertyName);

        /// <summary>
        /// Determines if an XML property requested exists in the Custom Document Properties of the Excel workbook.
        /// Any errors result in a false response.
        /// </summary>
        /// <param name="propertyName"></param>
        bool ContainsXmlProperty(string propertyName);

        /// <summary>
        /// Sets the document property
        /// </summary>
        void SetDocumentProperty(string propertyName, string value);

        /// <summary>
        /// Clears the dirty flag of document i.e sets it to false.
        /// </summary>
        void ClearDirtyFlag();

        /// <summary>
        /// Select the specified location 
        /// </summary>
        /// <param name="locationInfo"></param>
        void SelectLocation(ILocationInfo locationInfo);

        /// <summary>
        /// Selects a region marked by the corners of the two coordinates specified.
        /// </summary>
        /// <param name="firstLocationInfo"></param>
        /// <param name="lastLocationInfo"></param>
        void SelectRegion(ILocationInfo firstLocationInfo, ILocationInfo lastLocationInfo);

        /// <summary>
        /// Retrieves the information about the open workbook and puts it into an object.
        /// </summary>
        WorkbookRuntimeInfo RetrieveWorkbookInfo();

        /// <summary>
        /// Gets the column name for the specified column.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        string GetColumnName(int column);

        /// <summary>
        /// Gets unique sheet name by the given suggested name
        /// Input of <see cref="UniqueStringInput"/> contains suggested name and whether NOT to include the suggested name in output.
        /// By default the goal is to link reporting sheet name to an element. 
        /// When association exist we search unique name from the given suggested element name. 
        /// When association does NOT exist we search unique name from the constant "Sheet". 
        /// </summary>        
        string GetUniqueSheetName(UniqueStringInput uniqueSheetNameInput);

        /// <summary>
        /// Should be called to create a non reporting data sheet, for user to paste data they copied from clipboard.
        /// Non reporting data sheet will be positioned after the given sheetName.
        /// </summary>
        /// <param name="afterSheetName"></param>
        /// <returns></returns>
        string CreateNonReportingSheet(string afterSheetName);

        /// <summary>
        /// Converts a physical row and column pair to an Excel address
        /// </summary>
        /// <param name="cellAddress"></param>
        string GetCellAddressString(CellAddress cellAddress);

        /// <summary>
        /// Implemented by each Client (Excel, GS) to return the maximum sheet name length that is valid.
        /// </summary>
        int MaxSheetNameLength { get; }

        /// <summary>
        /// Implemented by each client to return ReportDefaultStartColumn
        /// 0 for Google Sheets
        /// 1 for Excel
        /// </summary>
        int ReportDefaultStartColumn { get; }

        /// <summary>
        /// Implemented by each client to return ReportDefaultStartRow
        /// 0 for Google Sheets
        /// 1 for Excel
        /// </summary>
        int ReportDefaultStartRow { get; }

        /// <summary>
        /// Gets RangeFormat with color.
        /// </summary>
        RangeFormat GetFormat(Color color);

        /// <summary>
        /// Blocking form of <see cref="IWorkbookClientAsync.InitializeLocationMapAsync"/>.
        /// </summary>
        void InitializeLocationMap();

        /// <summary>
        /// Blocking form of <see cref="IWorkbookClientAsync.DeleteLocationMapAsync"/>.
        /// </summary>
        void DeleteLocationMap(LocationCategory category);

    }
}
