using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Interface for report hierarchy service class.
    /// </summary>
    public interface IReportHierarchyService
    {
        /// <summary>
        /// Check whether Expand can be performed.
        /// </summary>		
        /// <param name="session">Session for the current sheet.</param>		
        /// <param name="refreshRunner">Run the refresh sequence, refresh managers and tasks.</param>		
        /// <param name="workbookClient">Provides access to the workbook.</param>		
        /// <param name="reportSheet">Current report sheet.</param>		
        /// <param name="locationsInfo">current location.</param>		
        /// <returns>True iff Expand is possible.</returns>
        RuleResult CanExpand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Check whether Collapse can be performed.
        /// </summary>		
        /// <param name="session">Session for the current sheet.</param>		
        /// <param name="refreshRunner">Run the refresh sequence, refresh managers and tasks.</param>		
        /// <param name="workbookClient">Provides access to the workbook.</param>		
        /// <param name="reportSheet">Current report sheet.</param>		
        /// <param name="locationsInfo">current location.</param>		
        /// <returns>True iff Collapse is possible.</returns>
        RuleResult CanCollapse(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Expand a collapsed hierarchy, based on root node.
        /// </summary>		
        /// <param name="session">Session for the current sheet.</param>		
        /// <param name="supportedFeatures">Supported Features.</param>		
        /// <param name="refreshRunner">Run the refresh sequence, refresh managers and tasks.</param>		
        /// <param name="workbookClient">Provides access to the workbook.</param>		
        /// <param name="document">The current document.</param>		
        /// <param name="worksheetClient">Provides access to the current worksheet.</param>		
        /// <param name="reportSheetDefinition">Current report sheet.</param>		
        /// <param name="locationsInfo">current location.</param>		
        /// <param name="options">Options for the hierarchy report query.</param>		
        /// <param name="allowDepthSelection">Should prompt for options.</param>		
        /// <param name="isDescendant">Is this a descendant query.</param>		
        void Expand(
            DataSession session,
            ProductFeatures supportedFeatures,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            IEnumerable<ILocationInfo> locationsInfo,
            HierarchyOptions options,
            bool allowDepthSelection,
            bool isDescendant);

        /// <summary>
        /// Expand a collapsed hierarchy, based on root node.
        /// </summary>		
        /// <param name="session">Session for the current sheet.</param>		
        /// <param name="supportedFeatures">Supported feature.</param>		
        /// <param name="refreshRunner">Run the refresh sequence, refresh managers and tasks.</param>		
        /// <param name="workbookClient">Provides access to the workbook.</param>		
        /// <param name="document">The current document.</param>		
        /// <param name="worksheetClient">Provides access to the current worksheet.</param>		
        /// <param name="reportSheetDefinition">Current report sheet.</param>		
        /// <param name="locationsInfo">current location.</param>		
        /// <param name="options">Options for the hierarchy report query.</param>		
        /// <param name="allowDepthSelection">Should prompt for options.</param>		
        /// <param name="isDescendant">Is this a descendant query.</param>		
        /// <param name="alwaysPrompt">Should prompt regardless of type of operation. </param>		
        void Expand(
            DataSession session,
            ProductFeatures supportedFeatures,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            IEnumerable<ILocationInfo> locationsInfo,
            HierarchyOptions options,
            bool allowDepthSelection,
            bool isDescendant,
            bool alwaysPrompt);

        /// <summary>
        /// Collapse a collapsed hierarchy, based on root node.
        /// </summary>		
        /// <param name="session">Session for the current sheet.</param>		
        /// <param name="refreshRunner">Run the refresh sequence, refresh managers and tasks.</param>		
        /// <param name="workbookClient">Provides access to the workbook.</param>		
        /// <param name="document">The current document.</param>		
        /// <param name="worksheetClient">Provides access to the current worksheet.</param>		
        /// <param name="reportSheet">Current report sheet.</param>		
        /// <param name="locationsInfo">current location.</param>		
        void Collapse(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheet,
            IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Check whether the book contains a hierarchy part of the given type.
        /// </summary>
        /// <param name="workbookClient">workbookclient for the open book.</param>
        /// <param name="hierarchyType">hierarchyType for the hierarchy part to look for.</param>
        /// <returns>True iff the book contains a hierarchy part of the given type.</returns>
        bool ContainsHierarchy(IWorkbookClient workbookClient, ExpansionHierarchyType hierarchyType);

        /// <summary>
        /// Check whether the book contains a hierarchy part of the given type on the given sheets.
        /// </summary>
        /// <param name="workbookClient">workbookclient for the open book.</param>
        /// <param name="sheetIds">The sheet ids to be checked.</param>
        /// <param name="hierarchyType">hierarchyType for the hierarchy part to look for.</param>
        /// <returns>True iff the book contains a hierarchy part of the given type.</returns>
        bool ContainsHierarchy(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds, ExpansionHierarchyType hierarchyType);

        /// <summary>
        /// Check whether the locations of the report sheet contains a hierarchy part.
        /// </summary>
        /// <param name="reportSheet">report sheet.</param>
        /// <param name="locationsInfo">All locations for the report sheet.</param>
        /// <returns>True iff the locations contains a hierarchy part.</returns>
        bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Check whether the locations of the report sheet contains a hierarchy part.
        /// </summary>
        /// <param name="reportSheet">report sheet.</param>
        /// <param name="locations">All locations for the report sheet.</param>
        /// <returns>True iff the locations contains a hierarchy part.</returns>
        bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<Location> locations);

        /// <summary>
        /// Removes any expanded hierarchy on the sheet, regardless of whether it is associated to the report sheet.
        /// </summary>
        /// <param name="document">Document model for the sheet.</param> 
        /// <param name="sheet">sheet to remove hierarchies from.</param> 
        /// <param name="locationsInfo">Location info for report parts - used to determine which cells to remove.</param> 
        void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Removes any expanded hierarchy on the sheet, regardless of whether it is associated to the report sheet.
        /// </summary>
        /// <param name="document">Document model for the sheet.</param> 
        /// <param name="sheet">sheet to remove hierarchies from.</param> 
        /// <param name="locations">Location info for report parts - used to determine which cells to remove.</param> 
        void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<Location> locations);

        /// <summary>
        /// Updates all the expanded hierarchies in the workbook.
        /// </summary>
        /// <param name="session">Session for the current sheet.</param> 
        /// <param name="workbookClient">Provides access to the workbook.</param>
        /// <param name="hierarchyType">What type of hierarchies the action shall go to.</param> 
        /// <param name="cancellationToken">Token for cancelling</param>
        /// <returns>Used to signal whether the hierarchies could all be updated</returns>
        UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, ExpansionHierarchyType hierarchyType, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the expanded hierarchies on selected sheets.
        /// </summary>
        /// <param name="session">Session for the current sheet.</param> 
        /// <param name="workbookClient">Provides access to the workbook.</param>
        /// <param name="worksheetClients">Provides access to the current worksheet.</param>
        /// <param name="hierarchyType">What type of hierarchies the action shall go to.</param> 
        /// <param name="cancellationToken">Token for cancelling</param>
        /// <returns>Used to signal whether the hierarchies could all be updated</returns>
        UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients, ExpansionHierarchyType hierarchyType, CancellationToken cancellationToken);

        /// <summary>
        /// Updates all the expanded hierarchies in the worksheet.
        /// </summary>
        /// <param name="session">Session for the current sheet.</param> 
        /// <param name="workbookClient">Provides access to the workbook.</param>
        /// <param name="worksheetClient">Provides access to the current worksheet.</param>
        /// <param name="reportScope">ReportScope for the current sheet.</param> 
        /// <param name="hierarchyType">What type of hierarchies the action shall go to.</param> 
        /// <param name="hierarchyScope">HierarchyScope for the current sheet.</param> 
        /// <param name="cancellationToken">Token for cancelling</param>
        /// <returns>Used to signal whether the hierarchies could all be updated</returns>
        /// <remarks>Note that this method does not check whether the current criteria is valid for hierarchies, so we get the information from the server.
        /// However, it will return NoOp if the report does not contain any hierarchies of the specified type, which also means that the validation
        /// if hierarchies are valid for the current criteria will not be checked.</remarks>
        UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IWorksheetClient worksheetClient, ReportScope reportScope, ExpansionHierarchyType hierarchyType, ReportHierarchyScope hierarchyScope, CancellationToken cancellationToken);

		/// <summary>
		/// Creates hierarchy scope for the current context. This can either be acquired from a full refresh or retrieved from the document
		/// cache of the current base hierarchy.
		/// </summary>
		/// <param name="session">Current data session for this host.</param>
		/// <param name="document">Document model for this host.</param>
		/// <param name="bookName">Book name.</param>
		/// <param name="sheet">Sheet name.</param>
		/// <param name="sheetScope">Current sheet scope, providing us with the information needed to acquire the report hierarchy scope.</param>
		/// <param name="hierarchyType">Type of hierarchy.</param>
		/// <returns>Report hierarchy scope.</returns>
		/// <remarks>Note that this method can make a server call depending on the current state of the hierarchy. If there is a full refresh,
		/// that will create the cached information, which will then be used.</remarks>
		ReportHierarchyScope CreateHierarchyScope(DataSession session, Document document, string bookName, Sheet sheet, SheetScope sheetScope, ExpansionHierarchyType hierarchyType);
    }
}
