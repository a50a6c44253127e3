/*
 * Declares a contract over report hierarchies: rule checks and actions for expanding and
 * collapsing them at locations on a report sheet, presence tests at workbook, sheet-id and
 * location level, removal from a document sheet, bulk updates, and creation of a hierarchy scope.
 * The check methods take the same session, refresh runner, workbook client, report sheet and
 * locations that Expand and Collapse take, so one set of arguments serves both. Every
 * UpdateHierarchies overload takes a CancellationToken and returns an UpdateHierarchiesResult.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.Common;
using Document = ElvaVio.OfficeConnect.DocumentModel.Document;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IReportHierarchyService
	{
		/// <summary>
		/// Unlike Expand, it takes no document, worksheet client, features or options, so it can be
		/// evaluated from the workbook client and report sheet definition alone.
		/// </summary>
		RuleResult CanExpand(
			DataSession session,
			IRefreshRunner refreshRunner,
			IWorkbookClient workbookClient,
			ReportSheetDefinition reportSheet,
			IEnumerable<ILocationInfo> locationsInfo);

		RuleResult CanCollapse(
			DataSession session,
			IRefreshRunner refreshRunner,
			IWorkbookClient workbookClient,
			ReportSheetDefinition reportSheet,
			IEnumerable<ILocationInfo> locationsInfo);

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
		/// Same eleven parameters in the same order as the overload above, plus alwaysPrompt, so
		/// the shorter form can forward to this one with a fixed flag.
		/// </summary>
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
		/// Takes neither ProductFeatures nor HierarchyOptions, unlike Expand, so collapsing has no
		/// depth or option choices.
		/// </summary>
		void Collapse(
			DataSession session,
			IRefreshRunner refreshRunner,
			IWorkbookClient workbookClient,
			Document document,
			IWorksheetClient worksheetClient,
			ReportSheetDefinition reportSheet,
			IEnumerable<ILocationInfo> locationsInfo);

		bool ContainsHierarchy(
			IWorkbookClient workbookClient,
			ExpansionHierarchyType hierarchyType);

		/// <summary>
		/// Adds a sequence of sheet Guids to the workbook-wide query above.
		/// </summary>
		bool ContainsHierarchy(
			IWorkbookClient workbookClient,
			IEnumerable<Guid> sheetIds,
			ExpansionHierarchyType hierarchyType);

		bool ContainsHierarchy(
			ReportSheetDefinition reportSheet,
			IEnumerable<ILocationInfo> locationsInfo);

		/// <summary>
		/// Differs from the previous overload only in taking Location values instead of
		/// ILocationInfo.
		/// </summary>
		bool ContainsHierarchy(
			ReportSheetDefinition reportSheet,
			IEnumerable<Location> locations);

		/// <summary>
		/// Works on the document-model sheet and plain Location values, with no session or client
		/// arguments.
		/// </summary>
		void RemoveHierarchy(
			Document document,
			OfficeConnect.DocumentModel.Sheet sheet,
			IEnumerable<Location>  locations);

		UpdateHierarchiesResult UpdateHierarchies(
			DataSession session,
			IWorkbookClient workbookClient,
			ExpansionHierarchyType hierarchyType,
			System.Threading.CancellationToken cancellationToken);

		UpdateHierarchiesResult UpdateHierarchies(
			DataSession session,
			IWorkbookClient workbookClient,
			IEnumerable<IWorksheetClient> worksheetClients,
			ExpansionHierarchyType hierarchyType,
			System.Threading.CancellationToken cancellationToken);

		/// <summary>
		/// Takes one worksheet client, a ReportScope and a ReportHierarchyScope, the type that
		/// CreateHierarchyScope returns.
		/// </summary>
		UpdateHierarchiesResult UpdateHierarchies(
			DataSession session,
			IWorkbookClient workbookClient,
			IWorksheetClient worksheetClient,
			ReportScope reportScope,
			ExpansionHierarchyType hierarchyType,
			ReportHierarchyScope hierarchyScope,
			System.Threading.CancellationToken cancellationToken);

		/// <summary>
		/// Builds the ReportHierarchyScope for the single-sheet UpdateHierarchies overload from a
		/// document sheet, its book name and a SheetScope.
		/// </summary>
		ReportHierarchyScope CreateHierarchyScope(
			DataSession session,
			Document document,
			string bookName,
			OfficeConnect.DocumentModel.Sheet sheet,
			SheetScope sheetScope,
			ExpansionHierarchyType hierarchyType);
	}
}
