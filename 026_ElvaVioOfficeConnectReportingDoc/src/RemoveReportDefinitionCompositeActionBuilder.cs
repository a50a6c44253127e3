using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// Contains all report definition remove actions after the build command is issued the CompositeAction instance is returned to be executed.
	/// </summary>
	public class RemoveReportDefinitionCompositeActionBuilder
	{
		/// <summary>
		/// Actions run in the order they were added once Build wraps them in a CompositeAction.
		/// </summary>
		private readonly List<ReversibleAction> removeReportDefinitionActions = new List<ReversibleAction>();

		public IEnumerable<Location> RemovedContentLocations
		{
			get
			{
				// Only RemoveReportDefinitionAction instances contribute here; hierarchy and group
				// actions track no content locations. The result is a snapshot, and it is empty
				// until the built action has run.
				var removedContentLocations = new List<Location>();
				foreach (var removeReportDefinitionAction in this.removeReportDefinitionActions.OfType<RemoveReportDefinitionAction>())
				{
					removedContentLocations.AddRange(removeReportDefinitionAction.RemovedContentLocations);
				}
				return removedContentLocations;
			}
		}

		/// <summary>
		/// Add remove report definition actions.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="documentContainerClient">Document container client.</param>
		/// <param name="dataInstance">The Data Instance.</param>
		/// <param name="locations">The List of Locations from which we will remove Report Definitions.</param>
		/// <param name="contentType">Type of report part content.</param>
		/// <param name="reportElementIdentities">The Report Element Identities to remove.</param>
		/// <returns>The <see cref="RemoveReportDefinitionCompositeActionBuilder"/>.</returns>
		public RemoveReportDefinitionCompositeActionBuilder AddRemoveReportDefinitionActions(DocumentManager documentManager,
			Document document, IWorkbookClientAsync documentContainerClient, DataInstance dataInstance, IEnumerable<Location> locations, ContentType contentType, IEnumerable<ReportElementIdentity> reportElementIdentities)
		{
			// documentManager, document and locations are not checked here; the action
			// constructors validate them.
			Throw.IfNull(documentContainerClient, nameof(documentContainerClient));
			Throw.IfNull(reportElementIdentities, nameof(reportElementIdentities));
			Throw.IfNull(dataInstance, nameof(dataInstance));

			// Content types not listed add no action, and the builder is returned unchanged.
			switch (contentType)
			{
				case ContentType.ReportElement:
					removeReportDefinitionActions.Add(new RemoveReportElementAction(documentManager, document,
						documentContainerClient.LocationManagerAsync, locations, dataInstance, reportElementIdentities));
					break;
				case ContentType.ReportLabel:
					removeReportDefinitionActions.Add(new RemoveReportLabelAction(documentManager, document,
						documentContainerClient.LocationManagerAsync, locations));
					break;
				// Rounding, null suppression, zero suppression and formula settings are all
				// removed by one action type, which is told which property to clear.
				case ContentType.ReportRounding:
				case ContentType.ReportSuppressNull:
				case ContentType.ReportSuppressZero:
				case ContentType.ReportMdxFormula:
					removeReportDefinitionActions.Add(new RemoveSuppressionPropertiesAction(documentManager, document,
						documentContainerClient.LocationManagerAsync, locations, contentType));
					break;
			}
			return this;
		}

		/// <summary>
		/// Add remove report groups action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="reportGroupInfos">The List of ReportGroupInfo. The report group specifies the <see cref="SheetGrid">sheetGrid</see>, plus
		/// the <see cref="SheetArea">area</see> within the grid that the report should be associated with.
		/// The rowRange and columnRange of the SheetArea must indicate a single row and single column.
		/// <see cref="ReportGroup">A list of ReportGroup</see> is used if the user has sequentially selected multiple areas. </param>
		/// <returns>The <see cref="RemoveReportDefinitionCompositeActionBuilder"/>.</returns>
		public RemoveReportDefinitionCompositeActionBuilder AddRemoveReportGroupsAction(DocumentManager documentManager,
			Document document, IEnumerable<ReportGroupInfo> reportGroupInfos)
		{
			if (documentManager == null)
			{
				throw new ArgumentNullException(nameof(documentManager));
			}

			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (reportGroupInfos == null)
			{
				throw new ArgumentNullException(nameof(reportGroupInfos));
			}

			// The builder is returned so calls can be chained before Build.
			removeReportDefinitionActions.Add(new RemoveReportGroupsAction(documentManager, document, reportGroupInfos));
			return this;
		}

		/// <summary>
		/// Add remove hierarchy action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="sheet">The Sheet from which we will remove hierarchies.</param>
		/// <param name="locations">The List of Locations from which we will remove hierarchies.</param>
		/// <returns>The <see cref="RemoveReportDefinitionCompositeActionBuilder"/>.</returns>
		public RemoveReportDefinitionCompositeActionBuilder AddRemoveHierarchyAction(DocumentManager documentManager,
			ILocationManagerAsync locationManager, Document document, Sheet sheet, IEnumerable<Location> locations)
		{
			if (documentManager == null)
			{
				throw new ArgumentNullException(nameof(documentManager));
			}

			if (locationManager == null)
			{
				throw new ArgumentNullException(nameof(locationManager));
			}

			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			// A null location set is rejected here, and RemoveHierarchyAction rejects an empty
			// one.
			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}
			removeReportDefinitionActions.Add(new RemoveHierarchyAction(documentManager, document, sheet, locations));

			return this;
		}

		/// <summary>
		/// Builds a CompositeAction.
		/// </summary>
		/// <returns>The <see cref="CompositeAction"/>.</returns>
		public CompositeAction Build()
		{
			// The composite receives the builder's own list, so actions added after Build may also
			// reach the composite.
			return new CompositeAction(this.removeReportDefinitionActions);
		}
	}
}
