/*
 * Expands one report part on a worksheet into rows or columns of child parts, as an action that
 * can be reverted. ExecuteInternal snapshots the sheet definition and the part's current
 * descendant locations, then calls the static Expand. Expand checks free space, collapses existing
 * children, inserts rows or columns, flattens the expansion tree into new locations and parts,
 * links them into hierarchies, sets indents and copies cell parts. RevertInternal deletes what was
 * inserted, reinserts space for the earlier descendants and restores the snapshot. The results
 * field carries Expand's outcome to CreatedLocations and ExceedsSheetLimits.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Common;
	using ElvaVio.OfficeConnect.DocumentModel;
	using ElvaVio.OfficeConnect.DocumentModel.Managers;
	using ElvaVio.OfficeConnect.Locations;
	using ElvaVio.OfficeConnect.Locations.Spreadsheet;
	using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
	using ElvaVio.OfficeConnect.Reporting.Common;
	using ElvaVio.Reporting.DataAdapter;

	/// <summary>
	/// Action to expand report part.
	/// </summary>
	public class ExpandReportPartAction : ReversibleAction {
		private readonly DocumentManager documentManager;
		private readonly ILocationManager locationManager;
		private readonly IWorkbookClient workbookClient;
		private readonly Document document;
		private readonly Sheet sheet;
		private readonly IWorksheetClient worksheetClient;
		private readonly DataInstance instance;
		private readonly PartExpansionInfo expansionInfo;
		private readonly Location location;
		private readonly string bookName;
		/// <summary>
		/// Set by ExecuteInternal and cleared by RevertInternal, so CreatedLocations is empty
		/// before execution and after a revert.
		/// </summary>
		private ExpandReportPartResults results;

		// The sheet's report definition and the locations of the part's descendants as they
		// were before Execute, for Revert.
		private ReportDefinitionSnapshot snapshot;
		/// <summary>
		/// Sorted so that the first entry marks where RevertInternal reinserts rows or columns for
		/// these descendants.
		/// </summary>
		private List<Location> previousDescendantLocations = new List<Location>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandReportPartAction" /> class.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="workbookClient">The book client.</param>
		/// <param name="document">The document.</param>
		/// <param name="worksheetClient">The worksheet client.</param>
		/// <param name="sheet">The sheet.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="location">The location.</param>
		/// <param name="expansionInfo">The expansion info.</param>
		/// <exception cref="ArgumentNullException">If any parameter is null.</exception>
		public ExpandReportPartAction(
			DocumentManager documentManager,
			ILocationManager locationManager,
			IWorkbookClient workbookClient,
			Document document,
			IWorksheetClient worksheetClient,
			Sheet sheet,
			DataInstance instance,
			Location location,
			PartExpansionInfo expansionInfo) {
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
			this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
			this.document = document ?? throw new ArgumentNullException(nameof(document));
			this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
			this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
			this.location = location ?? throw new ArgumentNullException(nameof(location));
			this.expansionInfo = expansionInfo ?? throw new ArgumentNullException(nameof(expansionInfo));

			// Read once here and passed to every location that Expand builds.
			this.bookName = this.workbookClient.FullName;
		}

		/// <summary>
		/// The locations that have been newly created.
		/// </summary>
		public IEnumerable<Location> CreatedLocations {
			get {
				if (this.results != null) {
					return this.results.NewLocations;
				}

				return Enumerable.Empty<Location>();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the expansion exceeds the sheet limits.
		/// </summary>
		public bool ExceedsSheetLimits {
			get { return this.results.ExceedsSheetLimits; }
		}

		/// <summary>
		/// Executes the action.
		/// </summary>
		/// <returns>The result of the action.</returns>
		protected override ActionResult ExecuteInternal() {
			var sheetDefinition = this.sheet.GetDefinition<ReportSheetDefinition>();
			this.snapshot = ReportDefinitionSnapshot.OfSheets(this.document, this.sheet);
			// Captured before Expand because Expand's collapse removes these descendants from the
			// sheet.
			this.previousDescendantLocations = sheetDefinition.GetDescendantParts(this.location).Select(p => p.Location).OrderBy(l => l).ToList();

			this.results = Expand(
				this.locationManager,
				this.document,
				this.bookName,
				this.worksheetClient,
				sheetDefinition,
				this.location,
				this.instance,
				this.expansionInfo);

			// Every early return in Expand gives an empty list, so those cases yield Failed, and
			// the sheet-changed event is raised only when locations were created.
			if (this.results?.NewLocations.Any() == true) {
				this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(this.sheet, this.document));
				return ActionResult.Success;
			}

			return ActionResult.Failed;
		}

		protected override ActionResult RevertInternal() {
			// The rows or columns that Execute inserted are deleted with their locations; those of
			// the descendants that its collapse deleted are inserted again before the definition
			// comes back.
			var newLocations = this.CreatedLocations.ToList();
			if (newLocations.Count > 0) {
				// The inserted rows or columns are deleted first, then their locations are dropped
				// from the manager.
				this.worksheetClient.Delete(newLocations.Select(l => l.LocationInfo));
				this.locationManager.RemoveLocations(newLocations);
			}

			if (this.previousDescendantLocations.Count > 0) {
				// One row or column is inserted per former descendant, starting at the lowest one,
				// before their locations are created again; the definition snapshot is restored
				// last.
				this.worksheetClient.InsertRowsOrColumns(this.previousDescendantLocations[0].LocationInfo, this.previousDescendantLocations.Count, false);
				this.locationManager.CreateLocations(this.previousDescendantLocations.Select(l => l.LocationInfo));
			}

			this.snapshot.Restore(this.documentManager, this);
			this.results = null;
			return ActionResult.Success;
		}

		/// <summary>
		/// Expands the report part.
		/// </summary>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="document">The document.</param>
		/// <param name="bookName">Name of the book.</param>
		/// <param name="worksheetClient">The worksheet client.</param>
		/// <param name="sheetDefinition">The sheet definition.</param>
		/// <param name="location">The location.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="expansionInfo">The expansion info.</param>
		/// <returns>The results of the action.</returns>
		internal static ExpandReportPartResults Expand(
			ILocationManager locationManager,
			Document document,
			string bookName,
			IWorksheetClient worksheetClient,
			ReportSheetDefinition sheetDefinition,
			Location location,
			DataInstance instance,
			PartExpansionInfo expansionInfo) {
			// Re-reads the captured location from the manager because inserting or deleting rows
			// or columns can move it; returns false when it no longer resolves to a cell address.
			bool RefreshLocation() {
				location = locationManager.GetLocation(location.LocationInfo);
				return !LocationHelper.GetCellAddress(location).IsEmpty;
			}

			Throw.IfNull(locationManager, nameof(locationManager));
			Throw.IfNull(document, nameof(document));
			Throw.IfNullOrEmpty(bookName, nameof(bookName));
			Throw.IfNull(worksheetClient, nameof(worksheetClient));
			Throw.IfNull(sheetDefinition, nameof(sheetDefinition));
			Throw.IfNull(location, nameof(location));
			Throw.IfNull(instance, nameof(instance));
			Throw.IfNull(expansionInfo, nameof(expansionInfo));

			var newDescendantsCount = expansionInfo.GetDescendantsCount();
			// Only the net growth must fit, since existing descendants are collapsed first: with 5
			// old and 12 new descendants, 7 free rows or columns are needed.
			if (!IsExpansionSizeWithinLimits(
					worksheetClient,
					sheetDefinition,
					location,
					newDescendantsCount)) {
				return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: true);
			}

			var sourcePart = sheetDefinition.GetPart(location);
			if (sourcePart == null) {
				return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
			}

			// Collapse runs before insertion and removes any existing children; if it reports a
			// change, or the hierarchy is dynamic, the location is refreshed and Expand stops if
			// it has gone.
			if (CollapseReportPartAction.Execute(locationManager, bookName, sheetDefinition, worksheetClient, location, true) ||
				expansionInfo.HierarchyOptions.IsDynamic) {
				// Location was changed because of the collapse, refresh location
				if (!RefreshLocation()) {
					return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
				}
			}

			// A dynamic hierarchy with nothing to show records only its root; no rows or columns
			// are inserted.
			if (newDescendantsCount == 0 && expansionInfo.HierarchyOptions.IsDynamic) {
				sheetDefinition.CreateDynamicHierarchyRoot(location, expansionInfo.ExpandEntities, expansionInfo.HierarchyOptions);
				return new ExpandReportPartResults(Enumerable.Empty<Location>(), false);
			}

			var cellParts = sheetDefinition.GetCellParts(location);
			var cellAddress = LocationHelper.GetCellAddress(location);

			// When children go before the part, insertion at the part pushes it down or right, so
			// the cell parts are materialized now and the address is shifted by the count: row 10
			// with 3 descendants becomes row 13.
			if (!expansionInfo.HierarchyOptions.ExpandAfter) {
				cellParts = cellParts.ToList();
				cellAddress = IncrementAddress(cellAddress, newDescendantsCount);
			}

			// InsertLocations returns false for a count of zero, so an expansion without
			// descendants ends here with empty results.
			if (!InsertLocations(
					worksheetClient,
					location.LocationInfo,
					expandAfter: expansionInfo.HierarchyOptions.ExpandAfter,
					newDescendantsCount) ||
				!RefreshLocation()) {
				return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
			}

			// Positions are generated step by step from this address, so it must be the part's
			// position after insertion.
			var partsCreationInfo = GetPartsCreationInfo(
				bookName,
				worksheetClient,
				LocationHelper.GetLocationInfo(
					bookName,
					new SheetInfo(worksheetClient.GetSheetId()),
					cellAddress,
					location.LocationInfo.Identity),
				expansionInfo);
			var hierarchyNodes = partsCreationInfo.Item1;
			var locationsToCreate = partsCreationInfo.Item2;

			if (hierarchyNodes.IsNullOrEmpty() || locationsToCreate.IsNullOrEmpty()) {
				return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
			}

			var locationLookup = new Dictionary<int, Location>();
			var index = 0;
			// Each created location is paired with hierarchyNodes by position, so the result order
			// must match locationsToCreate; a repeated correlation id would make Add throw.
			foreach (var result in locationManager.CreateLocations(locationsToCreate)) {
				var hierarchyNode = hierarchyNodes[index++];
				var newPart = sheetDefinition.AddPart(result.Location, hierarchyNode.Criteria);
				CopySelectionProperties(newPart, sourcePart);
				locationLookup.Add(hierarchyNode.CorrelationId, result.Location);
			}

			var indentAddresses = new Dictionary<int, List<CellAddress>>();

			int? parentIndent = null;
			// Indents apply only to row locations, starting from the indent of the expanded part's
			// own cell.
			if (location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity) {
				parentIndent = worksheetClient.GetIndentLevel(PartDescription.GetCellAddress(cellAddress));
			}

			//  CreateHierarchies has to be laid out below because CopyCellParts uses the hierarchy to pick the instance data for bottom-up
			//  parts.
			CreateHierarchies(sheetDefinition, location, expansionInfo, locationLookup, indentAddresses, parentIndent);

			// One call per indent level, with all cells collected for that level.
			if (parentIndent != null) {
				foreach (var keyAndCellAddresses in indentAddresses) {
					worksheetClient.SetIndentLevel(keyAndCellAddresses.Value, keyAndCellAddresses.Key);
				}
			}

			if (cellParts.Any() && locationLookup.Count > 0) {
				new CopyCellPartsHelper(
					locationManager,
					bookName).CopyCellParts(worksheetClient.GetSheetId(), sheetDefinition, locationLookup.Values, cellParts);
			}

			return new ExpandReportPartResults(locationLookup.Values, exceedsSheetLimits: false);
		}

		/// <summary>
		/// Gets the maximum allowed descendants count for sheet.
		/// </summary>
		/// <param name="worksheetClient">The worksheet client.</param>
		/// <param name="location">The location.</param>
		/// <returns>
		/// The maximum allowed descendants count for sheet.
		/// </returns>
		/// <exception cref="ArgumentNullException">On parameters are null.</exception>
		public static int GetMaximumAllowedDescendantsCountForSheet(IWorksheetClient worksheetClient, Location location) {
			if (worksheetClient == null) {
				throw new ArgumentNullException(nameof(worksheetClient));
			}

			if (location == null) {
				throw new ArgumentNullException(nameof(location));
			}

			// Column 0 marks a row location, so the room left is the number of rows below the last
			// used row: 1000 maximum rows with row 940 last used leaves 60.
			if (LocationHelper.GetCellAddress(location).Column == 0) {
				return worksheetClient.MaximumNumberOfRows - worksheetClient.LastUsedRow;
			}

			return worksheetClient.MaximumNumberOfColumns - worksheetClient.LastUsedColumn;
		}

		private static bool IsExpansionSizeWithinLimits(
			IWorksheetClient worksheetClient,
			ReportSheetDefinition sheetDefinition,
			Location location,
			int newDescendantsCount) {
			var oldDescendantsCount = sheetDefinition.GetDescendantPartsCount(location);
			var increaseInDescendants = newDescendantsCount - oldDescendantsCount;

			return increaseInDescendants <= GetMaximumAllowedDescendantsCountForSheet(
				worksheetClient,
				location);
		}

		/// <summary>
		/// Flattens the expansion tree depth first, without recursion, into two parallel lists: the
		/// hierarchy nodes in layout order and the location to create for each.
		/// </summary>
		private static (List<HierarchyNode>, List<CreateLocationArguments>) GetPartsCreationInfo(
			string bookName,
			IWorksheetClient worksheetClient,
			ILocationInfo locationInfo,
			PartExpansionInfo expansionInfo) {
			// No children gives nulls, which Expand treats as nothing to create.
			if (expansionInfo.ChildrenCount == 0) {
				return (
					null,
					null);
			}

			var criterias = new List<HierarchyNode>();
			var locationsToCreate = new List<CreateLocationArguments>();

			var sheetId = worksheetClient.GetSheetId();
			var currentLocation = locationInfo;

			// Expanding before walks children in reverse and steps backwards: with the part moved
			// from row 10 to 13, new rows are 12, 11 and 10, so the first child lands on row 10.
			var reverse = !expansionInfo.HierarchyOptions.ExpandAfter;
			var increment = reverse ? -1 : 1;

			HierarchyEnumerationInfo GetChildrenEnumerationInfo(PartExpansionInfo e) {
				return new HierarchyEnumerationInfo(
					reverse ? e.Children.Reverse().GetEnumerator() : e.Children.GetEnumerator(),
					e);
			}

			var stack = new Stack<HierarchyEnumerationInfo>();
			var enumerationInfo = GetChildrenEnumerationInfo(expansionInfo);

			while (true) {
				while (enumerationInfo.Enumerator.MoveNext()) {
					var candidate = enumerationInfo.Enumerator.Current;

					void AddItem() {
						criterias.Add(candidate);
						currentLocation = GetNextRowOrColumn(bookName, sheetId, currentLocation, increment);
						locationsToCreate.Add(new CreateLocationArguments(currentLocation));
					}

					// An expanded child pauses the current walk; if it opens in the same direction
					// it is placed before its children, otherwise a parent-only frame is pushed so
					// it is placed after them.
					if (candidate.IsExpanded && !enumerationInfo.IsParentOnly) {
						stack.Push(enumerationInfo);
						if (candidate.ExpansionInfo.HierarchyOptions.ExpandAfter == expansionInfo.HierarchyOptions.ExpandAfter) {
							AddItem();
						} else {
							stack.Push(new HierarchyEnumerationInfo(candidate));
						}

						enumerationInfo = GetChildrenEnumerationInfo(candidate.ExpansionInfo);
					} else {
						AddItem();
					}
				}

				if (stack.Count == 0) {
					break;
				}

				// The finished enumerator is disposed before the paused parent walk resumes.
				enumerationInfo.Enumerator.Dispose();
				enumerationInfo = stack.Pop();
			}

			return (criterias, locationsToCreate);
		}

		private static ILocationInfo GetNextRowOrColumn(
			string bookName,
			Guid sheetId,
			ILocationInfo location,
			int increment) {
			var currentCellAddress = LocationHelper.GetCellAddress(location);

			// A zero coordinate stays zero, so a whole-row or whole-column address keeps its shape
			// while the other coordinate moves.
			var nextCellAddress = new CellAddress(
				currentCellAddress.Row == 0 ? 0 : currentCellAddress.Row + increment,
				currentCellAddress.Column == 0 ? 0 : currentCellAddress.Column + increment);

			return LocationHelper.GetLocationInfo(
				bookName,
				new SheetInfo(sheetId),
				nextCellAddress,
				location.Identity);
		}

		private static bool InsertLocations(
			IWorksheetClient worksheetClient,
			ILocationInfo locationInfo,
			bool expandAfter,
			int count) {
			if (count == 0) {
				return false;
			}

			return expandAfter
				? worksheetClient.InsertRowsOrColumnsAfter(locationInfo, count, true)
				: worksheetClient.InsertRowsOrColumns(locationInfo, count, true);
		}

		/// <summary>
		/// Walks children in the same order used for layout, collects their locations, recurses
		/// into expanded children, then registers the hierarchy for the parent; each child's cell
		/// is filed under the indent one deeper than its parent's.
		/// </summary>
		private static void CreateHierarchies(
			ReportSheetDefinition sheetDefinition,
			Location parentLocation,
			PartExpansionInfo expansionInfo,
			Dictionary<int, Location> locationLookup,
			Dictionary<int, List<CellAddress>> indentAddresses,
			int? parentIndent = null) {
			var locations = new List<Location>();

			int? indentLevel = null;
			List<CellAddress> cellAddresses = null;
			if (parentIndent != null) {
				indentLevel = parentIndent + 1;
				// Children of different parents at the same depth share one list under the same
				// indent key.
				if (!indentAddresses.TryGetValue(parentIndent.Value + 1, out cellAddresses)) {
					cellAddresses = new List<CellAddress>();
					indentAddresses[indentLevel.Value] = cellAddresses;
				}
			}
			var children = expansionInfo.HierarchyOptions.ExpandAfter
				? expansionInfo.Children
				: expansionInfo.Children.Reverse();

			foreach (var childNode in children) {
				var childLocation = locationLookup[childNode.CorrelationId];
				locations.Add(childLocation);
				if (indentLevel != null) {
					cellAddresses?.Add(PartDescription.GetCellAddress(LocationHelper.GetCellAddress(childLocation)));
				}

				if (childNode.IsExpanded && childNode.ExpansionInfo.ChildrenCount > 0) {
					CreateHierarchies(
						sheetDefinition,
						childLocation,
						childNode.ExpansionInfo,
						locationLookup,
						indentAddresses,
						indentLevel);
				}
			}

			// A hierarchy that inherits its options is created without passing options of its own.
			if (expansionInfo.InheritsHierarchyOptions) {
				sheetDefinition.CreateHierarchy(
					parentLocation,
					expansionInfo.ExpandEntities,
					locations);
			}
			else {
				sheetDefinition.CreateHierarchy(
					parentLocation,
					expansionInfo.ExpandEntities,
					locations,
					expansionInfo.HierarchyOptions);
			}
		}

		private static void CopySelectionProperties(ReportPart target, ReportPart source) {
			// Suppression flags are copied only when the source part has selection properties.
			if (!source.Suppressions.HasSelectionProperties) {
				return;
			}

			target.Suppressions.SuppressNull = source.Suppressions.SuppressNull;
			target.Suppressions.SuppressZero = source.Suppressions.SuppressZero;
			target.Suppressions.SuppressRounding = source.Suppressions.SuppressRounding;
		}

		private static CellAddress IncrementAddress(CellAddress address, int insertCount) {
			if (address.Row == 0) {
				return new CellAddress(0, address.Column + insertCount);
			}

			return new CellAddress(address.Row + insertCount, 0);
		}

		/// <summary>
		/// One frame of the walk in GetPartsCreationInfo: an enumerator over nodes plus the
		/// expansion they belong to.
		/// </summary>
		private class HierarchyEnumerationInfo {
			public HierarchyEnumerationInfo(IEnumerator<HierarchyNode> enumerator, PartExpansionInfo parent) {
				this.Enumerator = enumerator;
				this.ParentExpansionInfo = parent;
			}

			/// <summary>
			/// A single-node frame that places an opposite-direction child after its children;
			/// IsParentOnly stops the walk from descending into it again.
			/// </summary>
			public HierarchyEnumerationInfo(HierarchyNode parentNode) {
				this.Enumerator = parentNode.SingleItemAsEnumerable().GetEnumerator();
				this.ParentExpansionInfo = parentNode.ExpansionInfo;
				this.IsParentOnly = true;
			}

			public IEnumerator<HierarchyNode> Enumerator { get; }

			public PartExpansionInfo ParentExpansionInfo { get; }

			public bool IsParentOnly { get; }
		}
	}
}
