using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// <para>
	/// Copy/Moves one or multiple sheets to the target document.
	/// </para>
	/// <para>
	/// CopyMoveSheetInfo defines the mapping from the original sheet name to the target sheet name.
	/// The order of elements in the list is maintained when copying the sheets to the target document.
	/// </para>
	/// <para>
	/// If the instances defined for each sheet dont match, CopyMoveSheetAction will attempt to update the
	/// instances defined for each individual sheet.
	/// </para>
	/// </summary>
	public class CopyMoveSheetAction : ReversibleAction
	{
		private readonly DocumentManager documentManager;
		private readonly ISpreadsheetApplicationClient applicationClient;
		private readonly ILocationManager locationManager;
		private readonly IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo;
		private readonly Document sourceDocument;
		private readonly Document targetDocument;
		private readonly bool createCopy;
		private readonly Identity targetInstance;
		private readonly Identity sourceInstance;
		private readonly bool markSheetsAsDirty;

		// What Execute changed, for Revert: the sheets it added to the target document, the
		// locations it created, and the moved sheets' report definitions as they were before.
		private List<Sheet> addedSheets = new List<Sheet>();
		private readonly List<Location> createdLocations = new List<Location>();
		private ReportDefinitionSnapshot sourceSnapshot;

		public CopyMoveSheetAction(ISpreadsheetApplicationClient applicationClient,
			DocumentManager documentManager,
			ILocationManager locationManager,
			IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo,
			Document sourceDocument,
			Document targetDocument,
			bool createCopy)
			: this(applicationClient, documentManager, locationManager, copyMoveSheetInfo, sourceDocument, targetDocument, createCopy, null, null, false)
		{
		}

		/// <summary>
		/// This Constructor should be used when the source document and the target document are different.
		/// </summary>
		public CopyMoveSheetAction(ISpreadsheetApplicationClient applicationClient,
			DocumentManager documentManager,
			ILocationManager locationManager,
			IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo,
			Document sourceDocument,
			Document targetDocument,
			bool createCopy,
			Identity sourceInstance,
			Identity targetInstance,
			bool markSheetsAsDirty)
		{
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
			this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
			if (copyMoveSheetInfo.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(copyMoveSheetInfo));
			}
			this.copyMoveSheetInfo = copyMoveSheetInfo;
			this.sourceDocument = sourceDocument ?? throw new ArgumentNullException(nameof(sourceDocument));
			this.targetDocument = targetDocument ?? throw new ArgumentNullException(nameof(targetDocument));
			this.createCopy = createCopy;
			// A null source instance falls back to the first data instance of the source document,
			// so ChangeInstance always has something to compare the target against.
			this.sourceInstance = sourceInstance ?? this.sourceDocument.GetFirstDataInstanceIdentity();
			this.targetInstance = targetInstance;
			this.markSheetsAsDirty = markSheetsAsDirty;
		}

		protected override ActionResult ExecuteInternal()
		{
			// Copying is allowed within the same document; a move onto the same document does
			// nothing, since the sheet is already there.
			if (createCopy)
			{
				Copy();
			}
			else if (!object.ReferenceEquals(sourceDocument, targetDocument))
			{
				Move();
			}

			return ActionResult.Success;
		}

		protected override ActionResult RevertInternal()
		{
			// The sheets that Execute added to the target document are removed with the locations
			// created for them; a moved sheet goes back to the source document with its report
			// definition as it was.
			this.locationManager.RemoveLocations(this.createdLocations);
			this.createdLocations.Clear();

			foreach (Sheet sheet in this.addedSheets)
			{
				this.targetDocument.RemoveSheet(sheet);
			}

			if (this.addedSheets.Count > 0)
			{
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.targetDocument, this.addedSheets, DocumentChangeType.SheetRemoved));
			}

			if (!createCopy && this.sourceSnapshot != null)
			{
				var restoredSheets = this.copyMoveSheetInfo.Select(i => i.SourceSheet).ToList();
				foreach (Sheet sheet in restoredSheets)
				{
					this.sourceDocument.AddSheet(sheet);
				}

				this.sourceSnapshot.Restore(this.documentManager, this);
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.sourceDocument, restoredSheets, DocumentChangeType.SheetChange));
			}

			this.addedSheets = new List<Sheet>();
			return ActionResult.Success;
		}

		/// <summary>
		/// Creates deep copy of the source sheets and attaches the new
		/// sheets to the target document.
		/// </summary>
		private void Copy()
		{
			// Retrieve book name
			IWorkbookClient targetClient = this.applicationClient.GetContainerClient(this.targetDocument.Id);
			string targetBookFullName = targetClient.FullName;

			var newSheets = new List<Sheet>();
			this.addedSheets = newSheets;
			foreach (CopyMoveSheetInfo info in this.copyMoveSheetInfo)
			{
				// The single-argument CopyMoveSheetInfo constructor leaves the target name null,
				// which is only usable for a move; a copy needs a distinct name.
				if (info.TargetSheetName == null)
				{
					throw new InvalidOperationException("Target sheet name can't be null when copying a sheet.");
				}

				// A deep clone is needed because the copy must not share parts or definitions with
				// the source sheet, which stays in its document.
				Sheet sheet = info.SourceSheet.DeepClone();
				sheet.Name = info.TargetSheetName;

				this.targetDocument.AddSheet(sheet);
				// The worksheet is looked up by the new name, so the name must be set and the
				// sheet added before its id is written to the workbook.
				targetClient.GetWorksheetClient(sheet.Name).SetSheetId(sheet.Id);

				// Generate new parts for copied sheet so we don't target the old source sheet with our actions
				this.UpdatePartLocations(sheet, targetBookFullName);

				// Update target instance
				ChangeInstance(sheet);

				// Mark copied definition as "dirty" so it is refreshed after the copy.
				this.SetDirtyState(sheet);

				// Don't allow the user to highlight the copied report
				DisableReportHighlighting(sheet);

				newSheets.Add(sheet);
			}

			if (newSheets.Count > 0)
			{
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.targetDocument, newSheets, DocumentChangeType.SheetChange));
			}
		}

		/// <summary>
		/// Creates shallow copy of the source sheets and attaches the new
		/// sheets to the target document as well as removing
		/// the original sheets from the original document.
		/// </summary>
		private void Move()
		{
			// Retrieve book name
			IWorkbookClient targetClient = this.applicationClient.GetContainerClient(this.targetDocument.Id);
			string targetBookFullName = targetClient.FullName;

			var newSheets = new List<Sheet>();
			var removedSheets = new List<Sheet>();
			this.addedSheets = newSheets;
			this.sourceSnapshot = ReportDefinitionSnapshot.OfSheets(this.sourceDocument, this.copyMoveSheetInfo.Select(i => i.SourceSheet).ToArray());
			foreach (CopyMoveSheetInfo info in this.copyMoveSheetInfo)
			{
				// A shallow clone is enough here because the source sheet is removed below, so
				// nothing is left sharing its state.
				Sheet sheet = info.SourceSheet.ShallowClone();
				sheet.Name = info.TargetSheetName ?? info.SourceSheet.Name;
				// The sheet id is written before AddSheet, unlike in Copy; both orders use the
				// already assigned name.
				targetClient.GetWorksheetClient(sheet.Name).SetSheetId(sheet.Id);

				this.targetDocument.AddSheet(sheet);
				newSheets.Add(sheet);
				this.sourceDocument.RemoveSheet(info.SourceSheet);
				removedSheets.Add(info.SourceSheet);

				// Set the correct locations for the new sheet
				this.UpdatePartLocations(sheet, targetBookFullName);

				ChangeInstance(sheet);

				// Mark copied definition as "dirty" so it is refreshed after the move.
				this.SetDirtyState(sheet);
			}

			// Removal is announced before addition so listeners drop the old sheets before they
			// see the new ones.
			if (removedSheets.Count > 0)
			{
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.sourceDocument, removedSheets, DocumentChangeType.SheetRemoved));
			}

			if (newSheets.Count > 0)
			{
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.targetDocument, newSheets, DocumentChangeType.SheetChange));
			}
		}

		/// <summary>
		/// Creates new guids and corresponding locations so that operations on the new report do not affect the parts on the cloned report.
		/// </summary>
		/// <param name="bookName"></param>
		/// <param name="sheet"></param>
		private void UpdatePartLocations(Sheet sheet, string bookName)
		{
			ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null || !sheetDefinition.HasParts)
			{
				return;
			}

			// First clone all locations in the new sheet and map the ids of the old locations to the new locations

			// Map from the old cell address to the guid of the cloned location
			var locationMap = new Dictionary<CellAddress, Guid>();

			// Create clone locations args
			var args = new List<CreateLocationArguments>();

			var partsToUpdate = new List<ReportPart>();

			// Parts with an empty cell address are left out of partsToUpdate and are therefore
			// dropped from the definition by RemoveAllParts below.
			IEnumerable<ReportPart> partsToClone = sheetDefinition.GetParts();
			foreach (ReportPart part in partsToClone)
			{
				CellAddress oldAddress = part.Location.GetCellAddress();
				if (oldAddress.IsEmpty)
				{
					Logger.WriteWarning("A part with an empty address skipped during copy/move sheet.");
					continue;
				}

				partsToUpdate.Add(part);
				// The part id is reused as the correlation id, so the cloned location keeps the
				// identity the part already has.
				AddMapEntry(oldAddress, part.Id);

				// Do the same for suppresions, which don't have a guid yet
				foreach (Location suppressionLocation in part.Suppressions.SuppressionLocations)
				{
					oldAddress = suppressionLocation.GetCellAddress();
					if (oldAddress.IsEmpty)
					{
						Logger.WriteWarning("A suppression location with an empty address skipped during copy/move sheet.");
						continue;
					}

					// Suppressions get a fresh guid; if a suppression shares a cell with a part,
					// the part's guid already in the map is reused and no second location is
					// created.
					AddMapEntry(oldAddress, null);
				}
			}

			IEnumerable<CreateLocationResult> cloneResults = this.locationManager.CreateLocations(args);
			// ToDictionary throws on a duplicate correlation id; the map keyed by cell address
			// keeps each id unique.
			var resultLookup = cloneResults.ToDictionary(r => r.CorrelationId, r => r.Location);
			this.createdLocations.AddRange(resultLookup.Values);
			// Parts are removed and re-added so the definition indexes them again under their new
			// locations.
			sheetDefinition.RemoveAllParts();

			foreach (ReportPart part in partsToUpdate)
			{
				// If no new location was found, null is passed on to UpdateLocation.
				part.UpdateLocation(LookupLocation(part.Location));

				foreach (Location suppressionLocation in part.Suppressions.SuppressionLocations)
				{
					Location newSuppressionLocation = LookupLocation(suppressionLocation);
					if (newSuppressionLocation != null)
					{
						// A suppression without a new location keeps its old one, which still
						// points at the source sheet.
						suppressionLocation.Update(newSuppressionLocation.LocationInfo);
					}
				}

				sheetDefinition.AddPart(part);
			}

			// Finally, sync up the groups with the new parts
			sheetDefinition.SyncGroups();

			// Only the first occurrence of an address creates a location; later parts at the same
			// cell share it. For example, two parts at B2 give one entry and one
			// CreateLocationArguments.
			void AddMapEntry(CellAddress address, Guid? guid = null)
			{
				// If the old part location doesn't already exist in the map, add a unique guid to the cloned locations
				if (!locationMap.ContainsKey(address))
				{
					// IF the caller provided a guid, use it. This is key for working with suppression locations, because they don't have a guid associated with the cloned parts
					guid = guid ?? Guid.NewGuid();

					locationMap.Add(address, guid.Value);
					args.Add(new CreateLocationArguments(LocationHelper.GetLocationInfo(bookName, sheet.Id, address), guid.Value));
				}
			};

			// Returns the new location associated with the old part
			Location LookupLocation(Location location)
			{
				// Cell address of the part to find the updated clone location for
				CellAddress address = location.GetCellAddress();

				if (!locationMap.TryGetValue(address, out Guid newId))
				{
					return null;
				}

				if (!resultLookup.TryGetValue(newId, out Location newLocation))
				{
					return null;
				}

				return newLocation;
			}
		}

		/// <summary>
		/// Changes the instances of the sheet to the target instances identity.
		/// </summary>
		/// <param name="sheet"></param>
		private void ChangeInstance(Sheet sheet)
		{
			// If the user didn't request an instance change don't attempt to do it.
			if (this.targetInstance == null) {
				return;
			}

			// Both instances were not null:
			if (this.targetInstance.Equals(this.sourceInstance)) {
				return;
			}

			// If we come this far the instances are different and need to be updated.
			sheet.UpdateDataInstanceIdentity(this.targetInstance);
		}

		/// <summary>
		/// Marks the copied definition as the "dirty".
		/// </summary>
		/// <param name="sheet"></param>
		private void SetDirtyState(Sheet sheet)
		{
			// If the user didn't request to make the sheet dirty, don't attempt to do it.
			if (!this.markSheetsAsDirty) {
				return;
			}

			ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null)
			{
				return;
			}

			sheetDefinition.HasChanges = true;
			// Resetting the refresh time to DateTime.MinValue makes the sheet read as never
			// refreshed.
			sheetDefinition.LastRefreshTime = default(DateTime);
		}

		/// <summary>
		/// Removes Highlighting on the new report
		/// </summary>
		/// <param name="sheet"></param>
		private static void DisableReportHighlighting(Sheet sheet)
		{
			ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null)
			{
				return;
			}
			sheetDefinition.ShowContentIntersections = false;
		}
	}
}
