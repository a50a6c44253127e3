using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// This action is used to remove all or a subset of report element instances from the specified report
	/// parts.
	/// </summary>
	public class RemoveReportElementAction : RemoveReportDefinitionAction
	{
		private readonly DataInstance dataInstance;
		private readonly IEnumerable<ReportElementIdentity> elementsToRemove;
		private readonly Document document;
		/// <summary>
		/// Locations are collected here when elements could not be removed because their part
		/// belongs to a hierarchy.
		/// </summary>
		private readonly List<Location> hierachyLocations = new List<Location>();

		/// <summary>
		/// Number of Report Parts that will be affected by the Remove Criteria.
		/// </summary>
		public int AffectedReportPartsCount { get; private set; }

		/// <summary>
		/// Gets the list of replace result and its corresponding sheet location.
		/// </summary>
		public IEnumerable<ReportPartReplaceResult> ElementRemoveResults
		{
			get
			{
				// Locations where hierarchy protection blocked removal are returned false by
				// RemoveInternalAsync, so they never reach RemovedElementLocations and each
				// location appears only once across both result kinds.
				return this.RemovedElementLocations.Select(location => new ReportPartReplaceResult(ReplaceResult.Removed, location))
					.Concat(this.hierachyLocations.Select(l => new ReportPartReplaceResult(ReplaceResult.HierarchyRemoved, l)));
			}
		}

		/// <summary>
		/// Constructor that sets up a remove report Element instance action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">The List of Locations from which we will remove Report Definitions.</param>
		/// <param name="dataInstance">The Data Instance.</param>
		/// <param name="elementsToRemove">The Report Element Identities to remove.</param>
		public RemoveReportElementAction(DocumentManager documentManager, Document document,
			ILocationManagerAsync locationManager, IEnumerable<Location> locations, DataInstance dataInstance, IEnumerable<ReportElementIdentity> elementsToRemove)
			: base(documentManager, document, locationManager, locations)
		{
			this.dataInstance = dataInstance ?? throw new System.ArgumentNullException(nameof(dataInstance));
			if (elementsToRemove.IsNullOrEmpty())
			{
				throw new System.ArgumentException("Value can't be null or empty.", nameof(elementsToRemove));
			}
			this.elementsToRemove = elementsToRemove;
			this.document = document;
		}

		/// <summary>
		/// Removes <see cref="ReportElement"/> instances based on the value of <see cref="ReportElementIdentity"/> instances.
		/// </summary>
		/// <param name="part">A <see cref="ReportPart"/> instance.</param>
		/// <param name="location">Part location.</param>
		/// <returns>A value indicating whether the <see cref="ReportElement"/> instance was removed.</returns>
		protected override async Task<bool> RemoveInternalAsync(ReportPart part, Location location)
		{
			TimingEventSource.Log.EventStarted(EventType.RemoveReportElement, string.Empty);
			if (part == null)
			{
				throw new System.ArgumentNullException(nameof(part));
			}

			if (location == null)
			{
				throw new System.ArgumentNullException(nameof(location));
			}

			// A part without criteria has nothing to remove and is reported as unchanged.
			if (!part.HasCriteria)
			{
				return false;
			}

			// The sheet is looked up again by the location's key to check hierarchy membership.
			var sheet = await this.document.GetSheetAsync(LocationHelper.GetSheetInfo(location).SheetKey).ConfigureAwait(false);
			var reportSheet = sheet.GetDefinition<ReportSheetDefinition>();

			// Don't remove the elements that are part of a 3x3 Hierarchy
			if (reportSheet.HasHierarchies && reportSheet.IsPartInHierarchy(location) && part.Criteria.GetElementIdentities(dataInstance)
				    .Any(e => this.elementsToRemove.Contains(e)))
			{
				this.hierachyLocations.Add(location);
				return false;
			}

			// Every identity is tried against the part until the criteria run out of element sets.
			var removed = false;
			foreach (var identity in this.elementsToRemove)
			{
				if (part.Criteria.RemoveElementIdentity(dataInstance, identity))
				{
					removed = true;
					this.AffectedReportPartsCount++;
					// If false, report part is emptied so remove content.
					if (!part.Criteria.HasElementSets)
					{
						part.Content = null;
						// Once no element sets remain, the content is cleared and the loop stops,
						// so the base action sees content go to null and counts the location as
						// removed content.
						break;
					}
				}
			}
			// The completion event is logged only on this path, not on the early returns above.
			TimingEventSource.Log.EventCompleted(EventType.RemoveReportElement, string.Empty);
			return removed;
		}
	}
}
