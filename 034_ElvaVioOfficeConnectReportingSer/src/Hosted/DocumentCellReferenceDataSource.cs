namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using ElvaVio.Common;
	using ElvaVio.OfficeConnect.Common;
	using Locations;
	using Locations.Spreadsheet;

	/// <summary>
	/// Cell reference data for reports when in a document
	/// </summary>
	internal sealed class DocumentCellReferenceDataSource : ICellReferenceInfoDataSource
	{
		/// <summary>
		/// The counter is static, so every instance of this data source in the process draws keys
		/// from the same sequence; a key handed out by one sheet's source is never reused by
		/// another in the same process.
		/// </summary>
		private static int nextLocationId = 1;
		private readonly HashSet<CellReferenceLocationInfo> cellReferenceLocationInfo = new HashSet<CellReferenceLocationInfo>();

		/// <summary>
		/// CellReference data has been changed
		/// </summary>
		public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged
		{
			// Subscriptions are accepted and dropped, so handlers attached here never run.
			add { }
			remove { }
		}

		public DocumentCellReferenceDataSource(OfficeConnect.DocumentModel.Sheet sheet)
		{
			var sheetDef = sheet.GetDefinition<OfficeConnect.Reporting.DocumentModel.ReportSheetDefinition>();

			if (sheetDef != null)
			{
				foreach (var part in sheetDef.GetParts())
				{
					if (part.Location.LocationInfo is CellReferenceLocationInfo locationInfo)
					{
						// Each loaded reference is rebuilt against this sheet's Id and the fixed
						// book name "book", keeping only its key and cell address from the stored
						// definition.
						this.cellReferenceLocationInfo.Add(new CellReferenceLocationInfo(locationInfo.Key, LocationHelper.GetTargetLocationInfo("book", new SheetInfo(sheet.Id), locationInfo.CellLocationInfo.CellAddress)));
						// The counter moves past every loaded key, so a later add never hands out a
						// key that is already in use.
						if (DocumentCellReferenceDataSource.nextLocationId <= locationInfo.Key)
						{
							DocumentCellReferenceDataSource.nextLocationId = locationInfo.Key + 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a Task containing the CellReferenceLocationInfo collection
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">Sheet specifying which cell reference locations are returned</param>
		/// <returns>A Task containing the CellReferenceLocationInfo collection</returns>
		public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo)
		{
			// This blocks on the async version; since it returns an already finished task, it does
			// not wait.
			return this.GetLocationInfoCollectionAsync(bookName, sheetInfo).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Add a row of data to our item collection
		/// </summary>
		/// <param name="locationInfo">The location info for the sheet</param>
		public CellReferenceLocationInfo AddLocation(CellReferenceLocationInfo locationInfo)
		{
			// The key on the argument is ignored; the counter always assigns a new one, and only
			// the cell location is kept.
			CellReferenceLocationInfo cellReferenceInfo = new CellReferenceLocationInfo(nextLocationId++, locationInfo.CellLocationInfo);
			this.cellReferenceLocationInfo.Add(cellReferenceInfo);
			return cellReferenceInfo;
		}

		/// <summary>
		/// Add a set of rows to our item collection
		/// </summary>
		/// <param name="locationInfo">The list of rows to add to the database</param>
		public IEnumerable<CellReferenceLocationInfo> AddLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
		{
			// ToList forces the Select to run once, here. Without it each enumeration by the
			// caller would draw fresh keys from the counter and build new objects that differ from
			// those in the set.
			IEnumerable<CellReferenceLocationInfo> createCellReferenceArguments = locationInfo.Select(l => new CellReferenceLocationInfo(nextLocationId++, l.CellLocationInfo)).ToList();
			foreach (var item in createCellReferenceArguments)
			{
				this.cellReferenceLocationInfo.Add(item);
			}

			return createCellReferenceArguments;
		}

		public IEnumerable<CreateCellReferenceArguments<T>> AddLocations<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
		{
			// Each result keeps the caller's CorrelationId beside the newly keyed location, so the
			// caller can match created references to its requests. ToList is needed for the same
			// reason as in the non-generic overload.
			IEnumerable<CreateCellReferenceArguments<T>> createdCellReferences = locationInfo.Select(l => new CreateCellReferenceArguments<T>(l.CorrelationId, new CellReferenceLocationInfo(nextLocationId++, l.LocationInfo.CellLocationInfo))).ToList();
			foreach (var item in createdCellReferences)
			{
				this.cellReferenceLocationInfo.Add(item.LocationInfo);
			}

			return createdCellReferences;
		}

		/// <summary>
		/// Deletes a location from our collection
		/// </summary>
		/// <param name="locationInfo">The location to delete</param>
		public void DeleteLocation(CellReferenceLocationInfo locationInfo)
		{
			// Removing an entry that is not in the set does nothing.
			this.cellReferenceLocationInfo.Remove(locationInfo);
		}

		/// <summary>
		/// Deletes a set of locations from our collection
		/// </summary>
		/// <param name="locationInfo">The locations to delete</param>
		public void DeleteLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
		{
			foreach (var location in locationInfo)
			{
				this.cellReferenceLocationInfo.Remove(location);
			}
		}

		/// <summary>
		/// Adds a location; the work is synchronous and the returned task is already complete.
		/// </summary>
		/// <param name="locationInfo">The location info for the sheet</param>
		public Task<CellReferenceLocationInfo> AddLocationAsync(CellReferenceLocationInfo locationInfo)
		{
			return Task.FromResult(this.AddLocation(locationInfo));
		}

		/// <summary>
		/// Adds a set of locations; the returned task is already complete.
		/// </summary>
		/// <param name="locationInfo">The list of rows to add to the database</param>
		public Task<IEnumerable<CellReferenceLocationInfo>> AddLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
		{
			return Task.FromResult(this.AddLocations(locationInfo));
		}

		public Task<IEnumerable<CreateCellReferenceArguments<T>>> AddLocationsAsync<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
		{
			return Task.FromResult(this.AddLocations(locationInfo));
		}

		/// <summary>
		/// Deletes a location; the returned task is already complete.
		/// </summary>
		/// <param name="locationInfo">The location to delete</param>
		public Task DeleteLocationAsync(CellReferenceLocationInfo locationInfo)
		{
			this.DeleteLocation(locationInfo);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Deletes a set of locations; the returned task is already complete.
		/// </summary>
		/// <param name="locationInfo">The locations to delete</param>
		public Task DeleteLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
		{
			this.DeleteLocations(locationInfo);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a cell address.
		/// This version returns the cell reference location synchronously
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell at the cell address exists</param>
		/// <param name="cellAddress">The address of the cell</param>
		/// <returns>The cell reference location for the cell</returns>
		public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			return this.GetLocationAsync(bookName, sheetInfo, cellAddress).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a key.
		/// This version returns the cell reference location synchronously
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell reference exists</param>
		/// <param name="key">Cell reference key for the cell</param>
		/// <returns>The cell reference location for the cell</returns>
		public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key)
		{
			return this.GetLocationAsync(bookName, sheetInfo, key).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Determines whether or not a cell reference location is contained in this data source.
		/// This version returns a bool containing the answer synchronously
		/// </summary>
		/// <param name="locationInfo">The cell reference location to search for</param>
		/// <returns>A value indicating whether or not this data source contains the location</returns>
		public bool ContainsLocation(CellReferenceLocationInfo locationInfo)
		{
			return this.ContainsLocationAsync(locationInfo).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns a Task containing the CellReferenceLocationInfo collection
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">Sheet specifying which cell reference locations are returned</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>A Task containing the CellReferenceLocationInfo collection</returns>
		public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
		{
			// The category is not used; the result is the same as the overload without it.
			return this.GetLocationInfoCollectionAsync(bookName, sheetInfo).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a cell address.
		/// This version returns the cell reference location synchronously
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell at the cell address exists</param>
		/// <param name="cellAddress">The address of the cell</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>The cell reference location for the cell</returns>
		public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
		{
			return this.GetLocation(bookName, sheetInfo, cellAddress);
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a key.
		/// This version returns the cell reference location synchronously
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell reference exists</param>
		/// <param name="key">Cell reference key for the cell</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>The cell reference location for the cell</returns>
		public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
		{
			return this.GetLocation(bookName, sheetInfo, key);
		}

		/// <summary>
		/// Returns a Task containing the CellReferenceLocationInfo collection
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">Sheet specifying which cell reference locations are returned</param>
		/// <returns>A Task containing the CellReferenceLocationInfo collection</returns>
		public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo)
		{
			// The book name is not used; only entries whose sheet compares equal to the given
			// sheet are returned.
			return Task.FromResult(new CellReferenceLocationInfoCollection(this.cellReferenceLocationInfo.Where(li => LocationHelper.GetSheetInfo(li) == sheetInfo)));
		}

		/// <summary>
		/// Returns a Task containing the CellReferenceLocationInfo collection
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">Sheet specifying which cell reference locations are returned</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>A Task containing the CellReferenceLocationInfo collection</returns>
		public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
		{
			return this.GetLocationInfoCollectionAsync(bookName, sheetInfo);
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a cell address.
		/// This version returns a task to await upon
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell at the cell address exists</param>
		/// <param name="cellAddress">The address of the cell</param>
		/// <returns>The cell reference location for the cell</returns>
		public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			// Matching is on sheet key and address only; the book name is not used. Null is
			// returned when nothing matches.
			return Task.FromResult(this.cellReferenceLocationInfo.FirstOrDefault(c => c.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey == sheetInfo.SheetKey
				&& c.CellLocationInfo.CellAddress.Equals(cellAddress)));
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a key.
		/// This version returns a task to await upon
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell reference exists</param>
		/// <param name="key">Cell reference key for the cell</param>
		/// <returns>The cell reference location for the cell</returns>
		public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key)
		{
			// Null is returned when no entry on the sheet has this key.
			return Task.FromResult(this.cellReferenceLocationInfo.FirstOrDefault(c => c.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey == sheetInfo.SheetKey
				&& c.Key.Equals(key)));
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a cell address.
		/// This version returns a task to await upon
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell at the cell address exists</param>
		/// <param name="cellAddress">The address of the cell</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>The cell reference location for the cell</returns>
		public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
		{
			return this.GetLocationAsync(bookName, sheetInfo, cellAddress);
		}

		/// <summary>
		/// Returns a cell reference location matching an Excel sheet name and a key.
		/// This version returns a task to await upon
		/// </summary>
		/// <param name="bookName">The name of the workbook</param>
		/// <param name="sheetInfo">The Excel sheet wherein the cell reference exists</param>
		/// <param name="key">Cell reference key for the cell</param>
		/// <param name="cellCategory">The type of cell that the Cell Reference should be linked to</param>
		/// <returns>The cell reference location for the cell</returns>
		public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
		{
			return this.GetLocationAsync(bookName, sheetInfo, key);
		}

		/// <summary>
		/// Determines whether or not a cell reference location is contained in this data source.
		/// This version returns a task to await upon containing a bool with the answer.
		/// </summary>
		/// <param name="locationInfo">The cell reference location to search for</param>
		/// <returns>A task containing a value indicating whether or not this data source contains the location</returns>
		public Task<bool> ContainsLocationAsync(CellReferenceLocationInfo locationInfo)
		{
			Throw.IfNull(locationInfo, nameof(locationInfo));

			// Get the CellAddress from the provided CellReferenceLocationInfo
			CellAddress cellAddress = locationInfo.CellLocationInfo.CellAddress;

			// Determine if we have a match based on various criteria

			foreach (var existingCellReferenceLocationInfo in this.cellReferenceLocationInfo)
			{
				// Get the CellAddress from the existing CellReferenceLocationInfo
				CellAddress existingCellAddress = existingCellReferenceLocationInfo.CellLocationInfo.CellAddress;

				// Check for an exact match
				if (existingCellAddress.Equals(cellAddress))
				{
					return Task.FromResult(true);
				}

				// Check for a match on column only
				if ((existingCellAddress.Row == 0) && (existingCellAddress.Column == cellAddress.Column))
				{
					return Task.FromResult(true);
				}

				// Check for a match on row only
				if ((existingCellAddress.Column == 0) && (existingCellAddress.Row == cellAddress.Row))
				{
					return Task.FromResult(true);
				}
			}

			// No match was found
			return Task.FromResult(false);
		}

		/// <summary>
		/// Cleans up the offline snapshot by removing any non-intersection cell references that are outside of the end of the sheet
		/// </summary>
		/// <param name="bookName">Name of the book</param>
		/// <returns>Task for sequential execution</returns>
		public Task CleanUpAsync(string bookName)
		{
			// There is nothing to clean up; the returned task is already complete.
			return Task.CompletedTask;
		}
	}
}
