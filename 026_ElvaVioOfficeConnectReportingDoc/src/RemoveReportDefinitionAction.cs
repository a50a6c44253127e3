using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// Base class for actions that remove report definitions.
	/// </summary>
	public abstract class RemoveReportDefinitionAction : ReversibleAsyncAction
	{
		// Keep track of the locations where the ReportPart's content was removed.
		private readonly Dictionary<Guid, List<Location>> removedContentLocations = new Dictionary<Guid, List<Location>>();

		/// <summary>
		/// All collaborators are required and are validated in both constructors; the location
		/// sequence is stored as given and enumerated on each execution.
		/// </summary>
		private readonly DocumentManager documentManager;
		private readonly Document document;
		private readonly ILocationManagerAsync locationManager;
		private readonly IEnumerable<Location> locations;

		// Keep track of the locations where report elements were removed.
		private readonly List<Location> elementRemovedLocations = new List<Location>();

		/// <summary>
		/// A single shared empty sequence is returned for sheets with no removed content, which
		/// avoids allocating a new one per lookup.
		/// </summary>
		private static readonly IEnumerable<Location> emptyLocations = Enumerable.Empty<Location>();

		// The report definitions of the sheets as they were before Execute, and the locations of
		// the parts it removed, for Revert.
		private readonly List<ReportDefinitionSnapshot> snapshots = new List<ReportDefinitionSnapshot>();
		private readonly List<Location> releasedLocations = new List<Location>();

		/// <summary>
		/// Gets all locations, across all sheets, where content was removed by this action.
		/// </summary>
		public IEnumerable<Location> RemovedContentLocations => this.removedContentLocations.Values.SelectMany(l => l);

		/// <summary>
		/// Gets the list of affected sheet ids.
		/// </summary>
		public IEnumerable<Guid> AffectedSheets => this.removedContentLocations.Keys;

		/// <summary>
		/// Gets all of the locations where Report Elements were removed.
		/// </summary>
		public IEnumerable<Location> RemovedElementLocations => this.elementRemovedLocations;

		/// <summary>
		/// Specifies whether or not, sheet changed events are raised.
		/// </summary>
		/// <remarks>Set to true when sheetchangedevents will raised by the underlying document.removesheetAsync method call.</remarks>
		protected bool SheetChangedEventsAreSuppressed { get; }

		/// <summary>
		/// Given a Sheet ID, returns all locations and sheets affected by this action.
		/// </summary>
		/// <param name="sheetId">The id of the sheet.</param>
		/// <returns>Locations for Sheet that had report elements removed.</returns>
		public IEnumerable<Location> GetRemovedLocations(Guid sheetId)
		{
			List<Location> locations;
			// An unknown sheet id yields an empty sequence, never null.
			if (!this.removedContentLocations.TryGetValue(sheetId, out locations))
			{
				return RemoveReportDefinitionAction.emptyLocations;
			}

			// A read-only wrapper is returned so callers cannot change the list this action keeps
			// for the sheet.
			return locations.AsReadOnly();
		}

		/// <summary>
		/// Base class for an action that removes report definition (report element/label etc).
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">Locations of ReportParts from which contents will be removed.</param>
		protected RemoveReportDefinitionAction(DocumentManager documentManager, Document document, ILocationManagerAsync locationManager, IEnumerable<Location> locations)
		{
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.document = document ?? throw new ArgumentNullException(nameof(document));
			this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
			// Null or empty location sets are rejected, so every instance has at least one
			// location to process.
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(locations));
			}
			this.locations = locations;
		}

		/// <summary>
		/// Base class for an action that removes report definition (report element/label etc).
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">Locations of ReportParts from which contents will be removed.</param>
		/// <param name="suppressSheetChangedEvents">Set to true when sheetchangedevents will raised by the removesheetAsync method call.</param>
		protected RemoveReportDefinitionAction(DocumentManager documentManager, Document document, ILocationManagerAsync locationManager, IEnumerable<Location> locations, bool suppressSheetChangedEvents)
		{
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.document = document ?? throw new ArgumentNullException(nameof(document));
			this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(locations));
			}
			this.locations = locations;
			// When true, the base execution never raises sheet-changed notifications itself.
			SheetChangedEventsAreSuppressed = suppressSheetChangedEvents;
		}

		/// <summary>
		/// Execute the underlying ReversibleAsyncAction for this command.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override async Task<ActionResult> ExecuteInternalAsync()
		{
			TimingEventSource.Log.EventStarted(EventType.RemoveReportDefinition, string.Empty);
			var hasChanges = false;
			var removedLocations = new List<Location>();
			// Locations are grouped by sheet key so that each sheet is fetched once and gets one
			// notification. For example, five locations spread over two sheets cause two sheet
			// lookups.
			foreach (var sheetGroup in locations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey))
			{
				var sheet = await this.document.GetSheetAsync(sheetGroup.Key).ConfigureAwait(false);
				// A missing sheet or a sheet without a report definition is skipped silently
				// rather than failing the action.
				var reportSheet = sheet?.GetDefinition<ReportSheetDefinition>();
				if (reportSheet == null)
				{
					continue;
				}

				this.snapshots.Add(ReportDefinitionSnapshot.OfSheets(this.document, sheet));

				foreach (var location in sheetGroup)
				{
					var reportPart = reportSheet.GetPart(location);
					if (reportPart == null)
					{
						continue;
					}
					// Whether the part had content is captured before the derived removal runs,
					// because the removal may set the content to null.
					var hadContent = reportPart.Content != null;
					var removed = await RemoveInternalAsync(reportPart, location).ConfigureAwait(false);
					if (!removed)
					{
						continue;
					}

					// Any location where the derived removal reported success is recorded, whether
					// or not the content itself became null.
					this.elementRemovedLocations.Add(location);
					hasChanges = true;
					// A location counts as removed content only when content went from present to
					// null during this call. A part that was already empty does not count.
					if (hadContent && reportPart.Content == null)
					{
						List<Location> sheetRemovedContentLocations;
						if (this.removedContentLocations.TryGetValue(sheet.Id, out sheetRemovedContentLocations))
						{
							sheetRemovedContentLocations.Add(location);
						}
						else
						{
							sheetRemovedContentLocations = new List<Location>();
							sheetRemovedContentLocations.Add(location);
							this.removedContentLocations.Add(sheet.Id, sheetRemovedContentLocations);
						}
					}

					// If hierarchies were merged and then the user deleted Report Element criteria from one of the column
					// headers in one of the 3x3 panes the column header content will get removed, but the antecedent column header
					// ancestor(s) may still exist in the 3x3 pane so removing all empty parts here prevents that occurrence.

					// Also, when a Report Label is deleted, and it has no criteria it should be removed, others types of content such as report descriptions has this characteristic
					// also, but at this time it should not be removed.
					if (!reportPart.IsEmpty || !reportSheet.RemovePart(location))
					{
						continue;
					}

					removedLocations.Add(location);
				}

				// hasChanges and removedLocations are declared outside the sheet loop, so once any
				// sheet changes, every later sheet also gets a notification. The location list
				// passed along accumulates locations from earlier sheets.
				if (hasChanges && !this.SheetChangedEventsAreSuppressed)
				{
					documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Delete, removedLocations));
				}
			}

			// remove any locations that are no longer in use
			if (removedLocations.Count > 0)
			{
				// Locations are released only after all sheets are processed, and only those of
				// removed parts, so locations of parts that still exist stay registered.
				await this.locationManager.RemoveLocationsAsync(removedLocations).ConfigureAwait(false);
				this.releasedLocations.AddRange(removedLocations);
			}

			TimingEventSource.Log.EventCompleted(EventType.RemoveReportDefinition, string.Empty);
			// Success is returned even when nothing was removed; callers can inspect the
			// removed-location properties to find out what changed.
			return ActionResult.Success;
		}

		/// <summary>
		/// Puts back the report definitions of the sheets and the locations that Execute removed.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override async Task<ActionResult> RevertInternalAsync()
		{
			if (this.releasedLocations.Count > 0)
			{
				await this.locationManager.CreateLocationsAsync(this.releasedLocations.Select(l => l.LocationInfo)).ConfigureAwait(false);
			}

			foreach (var snapshot in this.snapshots)
			{
				snapshot.Restore(this.SheetChangedEventsAreSuppressed ? null : this.documentManager, this);
			}

			this.snapshots.Clear();
			this.releasedLocations.Clear();
			this.removedContentLocations.Clear();
			this.elementRemovedLocations.Clear();
			return ActionResult.Success;
		}

		/// <summary>
		/// This will simply find the report part and remove it. When an action derives from this one it should also
		/// find the report part and figure out if it needs to be removed before an attempt to remove it is made.
		/// </summary>
		/// <param name="part">Report part to remove.</param>
		/// <param name="location">Part location.</param>
		/// <returns>True if report part was removed.</returns>
		protected abstract Task<bool> RemoveInternalAsync(ReportPart part, Location location);
	}
}
