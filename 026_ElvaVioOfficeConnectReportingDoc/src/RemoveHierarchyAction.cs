using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// The RemoveHierarchyAction removes a specific hierarchy from a report.
	/// </summary>
	public class RemoveHierarchyAction : ReversibleAction
	{
		/// <summary>
		/// Collaborators are fixed at construction and the stored location sequence is enumerated
		/// again on each execution.
		/// </summary>
		private readonly DocumentManager documentManager;
		private readonly Document document;
		private readonly Sheet sheet;
		private readonly IEnumerable<Location> locations;

		// The sheet's report definition as it was before Execute, for Revert.
		private ReportDefinitionSnapshot snapshot;

		/// <summary>
		/// Constructor for a Remove Hierarchy Action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="sheet">The Sheet from which we will remove hierarchies.</param>
		/// <param name="locations">The locations identifying the ReportParts from which hierarchies will be removed.</param>
		public RemoveHierarchyAction(DocumentManager documentManager, Document document, Sheet sheet, IEnumerable<Location> locations)
		{
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.document = document ?? throw new ArgumentNullException(nameof(document));
			this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			// An empty location set is rejected here, so an action that could never remove
			// anything is never created; the static Execute below accepts an empty set and returns
			// false.
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(locations));
			}
			this.locations = locations;
		}

		/// <summary>
		/// Execute the underlying ActionBase for this command.
		/// </summary>
		/// <param name="sheet">Sheet from which to remove the hierarchies.</param>
		/// <param name="locations">The locations identifying the ReportParts from which hierarchies will be removed.</param>
		/// <returns>A value indicating whether the action succeeded.</returns>
		public static bool Execute(Sheet sheet, IEnumerable<Location> locations)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}
			// A sheet without a report definition is treated as a caller error rather than a
			// no-op, unlike the content-removal actions, which skip such sheets.
			var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null)
			{
				throw new InvalidOperationException("A hierarchy can't be removed from a sheet that doesn't contain a report definition.");
			}
			// Only the result of the last location that resolved to a root part is kept, so an
			// earlier successful removal followed by a failed one still reports false. Locations
			// with no root part leave the value unchanged.
			var removedHierarchy = false;
			foreach (var location in locations)
			{
				var reportPart = sheetDefinition.GetRoot(location);
				if (reportPart != null)
				{
					// The hierarchy is removed by the root part's location, not the given
					// location, so any location inside the same hierarchy reaches the same root.
					removedHierarchy = sheetDefinition.RemoveHierarchy(reportPart.Location);
				}
			}
			return removedHierarchy;
		}

		/// <summary>
		/// Execute the underlying ActionBase for this command.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override ActionResult ExecuteInternal()
		{
			snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);
			// The sheet-changed notification is raised only when Execute reports success, so a
			// failed removal leaves listeners undisturbed.
			if (Execute(sheet, locations))
			{
				documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
				return ActionResult.Success;
			}
			return ActionResult.Failed;
		}

		protected override ActionResult RevertInternal()
		{
			snapshot.Restore(documentManager, this);
			return ActionResult.Success;
		}
	}
}
