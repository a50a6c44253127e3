/*
 * Keeps a worksheet's report design as three dictionaries of SpreadsheetCellData keyed by Location
 * (row headers, column headers and single cells) plus one sheet-level nugget. Lookups, adds and
 * deletes pick the dictionary from the cell address: row 0 means a column entry, column 0 means a
 * row entry, anything else is a cell. The three array properties expose the dictionaries to the
 * XML serializer, and assigning one rebuilds that dictionary. A lazily built list of every entry
 * sorted by location backs GetSortedNuggets. Methods that change entries reset that list so it is
 * rebuilt on next use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Data.Document
{
	/// <summary>
	/// Serialized under the root element name ClientDesignSheetInfo rather than under this class
	/// name.
	/// </summary>
	[XmlRoot("ClientDesignSheetInfo")]
	public class WorksheetInfo : ClientDesignSheetInfo
	{
		#region Static
		/// <summary>
		/// Orders entries by Location through LocationComparer. The same reference compares equal,
		/// and a null entry sorts before any non-null one.
		/// </summary>
		private static readonly Comparer<SpreadsheetCellData> spreadSheetCellDataLocationComparer = Comparer<SpreadsheetCellData>.Create((x, y) =>
			ReferenceEquals(x, y) ? 0 : x == null ? -1 : y == null ? 1 :
			LocationComparer.Instance.Compare(x.Location, y.Location));
		#endregion

		#region Ctors

		/// <summary>
		/// Empty construction.
		/// </summary>
		public WorksheetInfo()
		{
			// The sheet-level nugget sits at the empty cell address of this sheet's key, which is
			// the base's sheetKey field as it stands when this body runs.
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(LocationManager.Instance, null,
				sheetKey, CellAddress.Empty));
		}

		public WorksheetInfo(DesignSheetInfo serverSheet)
			: base(serverSheet)
		{
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(LocationManager.Instance, null,
				sheetKey, CellAddress.Empty));
		}

		public WorksheetInfo(string name)
			: base(name)
		{
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(LocationManager.Instance, null,
				sheetKey, CellAddress.Empty));
		}

		public WorksheetInfo(Guid sheetKey)
			: base(sheetKey)
		{
			// The parameter shadows the field, so this.sheetKey reads the value as it stands after
			// the base constructor has run.
			SheetLevelNuggetFolioCache = new NuggetFolioCache(LocationHelper.GetLocation(LocationManager.Instance, null,
				this.sheetKey, CellAddress.Empty));
		}
		#endregion

		#region External Properties

		/// <summary>
		/// Spreadsheet cell data.
		/// </summary>
		[XmlElement("SCDL")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public SpreadsheetCellData[] SpreadsheetCellDataList
		{
			// Returns a new array on each get, in dictionary order, so changing the array does not
			// change the sheet.
			get
			{
				return HashCellDataCollection.Values.ToArray();
			}

			set
			{
				// Replaces the whole dictionary instead of merging into it; a null array gives an
				// empty dictionary.
				HashCellDataCollection = InitializeLookup(value);
			}
		}

		[XmlElement("SRDL")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public SpreadsheetCellData[] SpreadsheetRowDataList
		{
			get
			{
				return HashRowDataCollection.Values.ToArray();
			}

			set
			{
				HashRowDataCollection = InitializeLookup(value);
			}
		}

		[XmlElement("SCODL")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public SpreadsheetCellData[] SpreadsheetColumnDataList
		{
			get
			{
				return HashColumnDataCollection.Values.ToArray();
			}

			set
			{
				HashColumnDataCollection = InitializeLookup(value);
			}
		}

		/// <summary>
		/// Holds the nugget returned for sheet-identity locations, outside the three dictionaries.
		/// </summary>
		public NuggetFolioCache SheetLevelNuggetFolioCache { get; set; }
		#endregion

		#region Internal Properties
		/// <summary>
		/// Holds the cell entries and is the real store behind SpreadsheetCellDataList; it is not
		/// serialized itself.
		/// </summary>
		[XmlIgnore]
		public Dictionary<Location, SpreadsheetCellData> HashCellDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();

		[XmlIgnore]
		public Dictionary<Location, SpreadsheetCellData> HashRowDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();

		[XmlIgnore]
		public Dictionary<Location, SpreadsheetCellData> HashColumnDataCollection { get; private set; } = new Dictionary<Location, SpreadsheetCellData>();
		#endregion

		#region Extenral Methods

		/// <summary>
		/// The parameter is used. This overrides the base and pushes the flag to every row, column
		/// and cell entry, and to the sheet-level nugget.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "isDirty")]
		protected override void SetDirtyStatus(bool isDirty)
		{
			// The sheet-level nugget is updated first, then row, column and cell entries in that
			// order.
			if (SheetLevelNuggetFolioCache != null)
			{
				SheetLevelNuggetFolioCache.IsDesignDirty = isDirty;
			}
			foreach (SpreadsheetCellData value in HashRowDataCollection.Values)
			{
				value.IsDesignDirty = isDirty;
			}
			foreach (SpreadsheetCellData value in HashColumnDataCollection.Values)
			{
				value.IsDesignDirty = isDirty;
			}
			foreach (SpreadsheetCellData value in HashCellDataCollection.Values)
			{
				value.IsDesignDirty = isDirty;
			}
		}

		private static Dictionary<Location, SpreadsheetCellData> InitializeLookup(IEnumerable<SpreadsheetCellData> values)
		{
			// A null array, such as an element missing from the XML, yields an empty dictionary
			// rather than null.
			if (values == null)
			{
				return new Dictionary<Location, SpreadsheetCellData>();
			}

			// ToDictionary throws ArgumentException if two entries share a Location, so each array
			// must hold distinct locations.
			return values.ToDictionary((d) => d.Location);
		}

		internal WorksheetInfo Copy(SheetInfo newSheetInfo)
		{
			// The copy takes its key and name from newSheetInfo and keeps NodeLabelColumn and
			// TaggingCrossTracksOn. Its timestamp is reset to DateTime.MinValue and it is marked
			// folio-dirty. It starts with empty dictionaries and a new sheet-level nugget.
			return new WorksheetInfo(newSheetInfo.SheetKey)
			{
				Name = newSheetInfo.SheetName,
				NodeLabelColumn = NodeLabelColumn,
				QueryDataTimeStamp = DateTime.MinValue,
				TaggingCrossTracksOn = TaggingCrossTracksOn,
				IsFolioLevelDirty = true
			};
		}
		protected override bool HasChanges()
		{
			// Returns at the first dirty item found, checking the sheet-level nugget, then rows,
			// columns and cells.
			if (SheetLevelNuggetFolioCache != null && SheetLevelNuggetFolioCache.IsDesignDirty)
			{
				return true;
			}

			foreach (SpreadsheetCellData value in HashRowDataCollection.Values)
			{
				if (value.IsDesignDirty)
				{
					return true;
				}
			}

			foreach (SpreadsheetCellData value in HashColumnDataCollection.Values)
			{
				if (value.IsDesignDirty)
				{
					return true;
				}
			}

			foreach (SpreadsheetCellData value in HashCellDataCollection.Values)
			{
				if (value.IsDesignDirty)
				{
					return true;
				}
			}
			return false;
		}

		public override NuggetFolioCache GetNugget(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// Sheet-identity locations bypass the dictionaries and always get the sheet-level
			// nugget.
			if (location.LocationInfo.Identity == LocationInfo.SheetLocationInfoIdentity)
			{
				return SheetLevelNuggetFolioCache;
			}

			// Null when no entry exists at the location.
			return GetSpreadsheetCellData(location)?.MyNuggetFolioCache;
		}

		/// <summary>
		/// True whenever any row entry exists, whatever its nugget's data type.
		/// </summary>
		public bool HasRowMetaData() => HashRowDataCollection != null && HashRowDataCollection.Count > 0 ? true : false;

		public bool HasColumnMetaData() => HashColumnDataCollection != null && HashColumnDataCollection.Count > 0 ? true : false;

		public SpreadsheetCellData GetSpreadsheetCellData(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			SpreadsheetCellData cellData = null;

			// The target identity picks the dictionary to search. An unrecognised or null identity
			// leaves cellData null.
			Identity targetIdentity = LocationHelper.GetTargetLocationInfoIdentity(location);
			if (!ReferenceEquals(targetIdentity, null))
			{
				if (targetIdentity == (Identity)LocationInfo.RowLocationInfoIdentity)
				{
					HashRowDataCollection.TryGetValue(location, out cellData);
				}
				else if (targetIdentity == (Identity)LocationInfo.ColumnLocationInfoIdentity)
				{
					HashColumnDataCollection.TryGetValue(location, out cellData);
				}
				else if (targetIdentity == (Identity)LocationInfo.CellLocationInfoIdentity)
				{
					HashCellDataCollection.TryGetValue(location, out cellData);
				}
			}

			return cellData;
		}

		/// <summary>
		/// Gets the largest row and column that have wrapper data.
		/// </summary>
		/// <param name="row"> Largest row with wrapper data found witin boundaries. </param>
		/// <param name="col"> Largest column with wrapper data found within boundaries. </param>
		private void GetBoundary(ref int row, ref int col)
		{
			// Only raises row and col, so the caller's starting values act as a floor. Entries
			// without a nugget are skipped. Example: starting at 0,0 with a cell at (5,3) and a
			// row entry at row 8 gives row 8, col 3.
			foreach (var cellData in HashCellDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				var address = LocationHelper.GetCellAddress(cellData.Location);
				row = Math.Max(row, address.Row);
				col = Math.Max(col, address.Column);
			}

			foreach (var cellData in HashRowDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				row = Math.Max(row, LocationHelper.GetCellAddress(cellData.Location).Row);
			}

			foreach (var cellData in HashColumnDataCollection.Values.Where(a => a.MyNuggetFolioCache != null))
			{
				col = Math.Max(col, LocationHelper.GetCellAddress(cellData.Location).Column);
			}
		}

		public IEnumerable<Location> DeleteSpreadsheetData(IEnumerable<Location> locations)
		{
			// The filter deletes as it runs: ToList forces DeleteNugget for each location. Because
			// of the short-circuit, a location with no nugget is left alone. A location still
			// named by a label suppression is removed from its dictionary but left out of the
			// result and not released from LocationManager.
			var removedLocations = locations.Where(location =>
			{
				var cellData = GetSpreadsheetCellData(location);
				var n = cellData?.MyNuggetFolioCache;
				return n != null && DeleteNugget(n) && !IsLocationUsedInLabelSuppression(location);
			}).ToList();
			if (removedLocations.Count > 0)
			{
				LocationManager.Instance.RemoveLocations(removedLocations);
			}

			// Resets the sorted list even when nothing was removed.
			InvalidateSortedDataCache();
			return removedLocations;
		}

		public void DeleteLabelSuppression(Location location)
		{
			var cellData = GetSpreadsheetCellData(location);
			var nfc = cellData?.MyNuggetFolioCache;
			DeleteLabelSuppression(nfc);
		}

		public void DeleteLabelSuppression(NuggetFolioCache nugget)
		{
			if (nugget?.HasLabelSuppression == true)
			{
				// Dependent rows that are still keys in the row dictionary stay registered. The
				// query is lazy and runs again for Any and RemoveLocations.
				var toBeRemoved = nugget.MyLabelSuppression.DependentRows.Where(c => !IsLocationUsedInReportDefinition(c));
				if (toBeRemoved.Any())
				{
					LocationManager.Instance.RemoveLocations(toBeRemoved);
				}
				// The suppression is detached from the nugget whether or not any rows were
				// released.
				nugget.MyLabelSuppression = null;
			}
		}

		private bool IsLocationUsedInLabelSuppression(Location location)
		{
			// Scans every nugget of the sheet on each call.
			return Nuggets.Any(n => n.HasLabelSuppression && n.MyLabelSuppression.ContainsDependentRow(location));
		}

		private bool IsLocationUsedInReportDefinition(Location location)
		{
			return HashRowDataCollection.ContainsKey(location);
		}

		public override int GetFirstRowWithMetaData()
		{
			// Takes the first matching entry in each dictionary's enumeration order. A default
			// KeyValuePair has a null Key when nothing matches.
			var locationWithMetaDataForRow = HashRowDataCollection.FirstOrDefault(p => p.Value.MyNuggetFolioCache != null && p.Value.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.MetaData).Key;
			var locationWithMetaDataForCell = HashCellDataCollection.FirstOrDefault(p => p.Value.MyNuggetFolioCache != null && p.Value.MyNuggetFolioCache.MyDataType == NuggetFolioCache.DataType.MetaData).Key;

			if (locationWithMetaDataForRow == null && locationWithMetaDataForCell == null)
			{
				// -1 means neither rows nor cells hold a MetaData nugget.
				return -1;
			}

			if (locationWithMetaDataForRow == null)
			{
				return LocationHelper.GetCellAddress(locationWithMetaDataForCell).Row;
			}

			if (locationWithMetaDataForCell == null)
			{
				return LocationHelper.GetCellAddress(locationWithMetaDataForRow).Row;
			}

			// Example: a MetaData row entry at row 4 and a MetaData cell at row 2 gives 2.
			return Math.Min(LocationHelper.GetCellAddress(locationWithMetaDataForCell).Row, LocationHelper.GetCellAddress(locationWithMetaDataForRow).Row);
		}

		public bool DeleteSpreadsheetData(CellAddress cellAddress)
		{
			// The address is turned into this sheet's Location, so row 0 or column 0 reaches a
			// column or row entry.
			return DeleteSpreadsheetData(LocationHelper.GetLocation(LocationManager.Instance, null, SheetKey, cellAddress));
		}

		public bool DeleteSpreadsheetData(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			var locations = DeleteSpreadsheetData(new Location[] { location });

			// True only when the single location was both removed and released, so it came back in
			// the result.
			return locations?.FirstOrDefault() == location;
		}

		public IEnumerable<ILocationInfo> DeleteSpreadsheetData(IEnumerable<ILocationInfo> locations)
		{
			// An empty sequence also throws ArgumentNullException.
			if (locations.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(locations));
			}

			// Returns the LocationInfo of each location that was actually removed.
			return DeleteSpreadsheetData(LocationManager.Instance.GetLocations(locations)).Select(l => l.LocationInfo);
		}

		public IEnumerable<SpreadsheetCellData> GetSpreadsheetCells(IEnumerable<int> rows, IEnumerable<int> columns)
		{
			// An empty or null rows or columns argument means that dimension matches nothing.
			var columnsSet = !columns.IsNullOrEmpty() ? new HashSet<int>(columns) : null;
			var rowsSet = !rows.IsNullOrEmpty() ? new HashSet<int>(rows) : null;
			if (columnsSet == null && rowsSet == null)
			{
				// With both empty the iterator yields nothing.
				yield break;
			}

			foreach (var spreadsheetData in HashCellDataCollection.Values)
			{
				var cellAddress = LocationHelper.GetCellAddress(spreadsheetData.Location);
				// Rows and columns combine as a union. Example: rows {2}, columns {5} yields cells
				// (2,7) and (3,5) but not (3,7).
				if (columnsSet?.Contains(cellAddress.Column) != true && rowsSet?.Contains(cellAddress.Row) != true)
				{
					continue;
				}

				yield return spreadsheetData;
			}
		}

		public IEnumerable<SpreadsheetCellData> GetSpreadsheetRowsAndColumns(IEnumerable<CellAddress> cells)
		{
			// Iterator method, so this check only runs when enumeration starts.
			if (cells == null)
			{
				throw new ArgumentNullException(nameof(cells));
			}

			var columnsSet = new HashSet<int>();
			var rowsSet = new HashSet<int>();

			foreach (var cell in cells)
			{
				columnsSet.Add(cell.Column);
				rowsSet.Add(cell.Row);
			}

			// All matching row entries are yielded before any column entries.
			if (rowsSet.Count > 0)
			{
				foreach (var r in HashRowDataCollection.Values.Where(r => rowsSet.Contains(LocationHelper.GetCellAddress(r.Location).Row)))
				{
					yield return r;
				}
			}

			if (columnsSet.Count > 0)
			{
				foreach (var c in HashColumnDataCollection.Values.Where(c => columnsSet.Contains(LocationHelper.GetCellAddress(c.Location).Column)))
				{
					yield return c;
				}
			}
		}

		public void SetSpreadSheetData(SpreadsheetCellData cellData)
		{
			var address = LocationHelper.GetCellAddress(cellData.Location);
			// Example: an address of (0,4) is stored as column 4's entry, and (7,0) as row 7's. An
			// entry at the same location is replaced.
			if (address.Row == 0)
			{
				SetColumnData(cellData);
			}
			else if (address.Column == 0)
			{
				SetRowData(cellData);
			}
			else
			{
				SetCellData(cellData);
			}
			InvalidateSortedDataCache();
		}

		public DesignSheetInfo GetServerDesignSheetInfo()
		{
			DesignSheetInfo designSheetInfo = new DesignSheetInfo();
			designSheetInfo.SheetKey = sheetKey;
			designSheetInfo.SavedName = savedName;
			designSheetInfo.NodeId = NodeId;
			designSheetInfo.QueryDataTimeStamp = QueryDataTimeStamp;

			bool isSummaryrowOnBottom = true;
			// The first call fills the row summary position, starting from true.
			DesignTemplate.GetSummaryRowPosInfo(designSheetInfo.SavedName, true, ref isSummaryrowOnBottom);
			designSheetInfo.IsSummaryRowOnBottom = isSummaryrowOnBottom;

			// The second call reuses the same variable, so it starts from the row result rather
			// than true.
			DesignTemplate.GetSummaryRowPosInfo(designSheetInfo.SavedName, false, ref isSummaryrowOnBottom);
			designSheetInfo.IsSummaryColOnRight = isSummaryrowOnBottom;

			// The hide lists and criteria are cloned, but the sheet-level nugget and the nuggets
			// added below are passed by reference.
			designSheetInfo.RowsToHide = Utilities.CloneArray(rowsToHide, typeof(int)) as int[];
			designSheetInfo.ColsToHide = Utilities.CloneArray(colsToHide, typeof(int)) as int[];
			designSheetInfo.NodeLabelColumn = nodeLabelColumn;

			designSheetInfo.Criteria = Criteria?.DeepClone() as ReportCriteria;

			designSheetInfo.SheetLevelNuggetFolioCache = SheetLevelNuggetFolioCache;

			// Nuggets are added as rows, then columns, then cells.
			foreach (SpreadsheetCellData nfc in HashRowDataCollection.Values)
			{
				NuggetFolioCache fc = nfc.MyNuggetFolioCache;
				designSheetInfo.AddRowNugget(fc);
			}

			foreach (SpreadsheetCellData nfc in HashColumnDataCollection.Values)
			{
				NuggetFolioCache fc = nfc.MyNuggetFolioCache;
				designSheetInfo.AddColumnNugget(fc);
			}

			foreach (SpreadsheetCellData nfc in HashCellDataCollection.Values)
			{
				NuggetFolioCache fc = nfc.MyNuggetFolioCache;
				designSheetInfo.AddCellNugget(fc);
			}

			return designSheetInfo;
		}

		public override NuggetFolioCache GetColumnNugget(int column)
		{
			return GetSpreadSheetColumn(column)?.MyNuggetFolioCache;
		}

		public override IEnumerable<NuggetFolioCache> Nuggets
		{
			get
			{
				// Yields each entry's MyNuggetFolioCache as stored, rows first, then columns, then
				// cells, and does not include the sheet-level nugget.
				if (HashRowDataCollection != null)
				{
					foreach (SpreadsheetCellData nfc in HashRowDataCollection.Values)
					{
						yield return nfc.MyNuggetFolioCache;
					}
				}

				if (HashColumnDataCollection != null)
				{
					foreach (SpreadsheetCellData nfc in HashColumnDataCollection.Values)
					{
						yield return nfc.MyNuggetFolioCache;
					}
				}

				if (HashCellDataCollection != null)
				{
					foreach (SpreadsheetCellData nfc in HashCellDataCollection.Values)
					{
						yield return nfc.MyNuggetFolioCache;
					}
				}
			}
		}

		public override void Invalidate()
		{
			InvalidateSortedDataCache();
		}

		public override void ClearParts()
		{
			ClearAllNuggets();
		}

		public void ClearAllNuggets()
		{
			// The sheet-level nugget is kept.
			HashRowDataCollection.Clear();
			HashColumnDataCollection.Clear();
			HashCellDataCollection.Clear();
		}

		/// <summary>
		/// Yields the sheet-level nugget when one is set, otherwise nothing.
		/// </summary>
		public override IEnumerable<NuggetFolioCache> SheetNuggets
		{
			get
			{
				if (SheetLevelNuggetFolioCache != null)
				{
					yield return SheetLevelNuggetFolioCache;
				}
			}
		}

		public bool TryGetSpreadsheetData(int row, int column, out SpreadsheetCellData cellData)
		{
			// Goes through the address overload, so row 0 or column 0 finds a column or row entry
			// rather than a cell.
			cellData = GetSpreadsheetCellData(new CellAddress(row, column));
			return cellData != null;
		}

		public bool TryGetSpreadsheetData(SelectionInfo si, out SpreadsheetCellData cellData)
		{
			cellData = GetSpreadsheetCellData(si.Address);
			return cellData != null;
		}

		public bool TryGetSpreadsheetData(out List<SpreadsheetCellData> retList)
		{
			// ToList never returns null, so this always reports true, even for an empty list.
			retList = HashCellDataCollection.Values.ToList();
			return retList != null;
		}

		public bool TryGetCellData(CellAddress cellAddress, out SpreadsheetCellData cellData)
		{
			cellData = GetSpreadSheetCell(cellAddress);
			return cellData != null;
		}

		public bool TryGetRowData(int row, out SpreadsheetCellData rowData)
		{
			rowData = GetSpreadSheetRow(row);
			return rowData != null;
		}

		public bool TryGetColumnData(int col, out SpreadsheetCellData colData)
		{
			colData = GetSpreadSheetColumn(col);
			return colData != null;
		}

		public bool HasMetaData(int row, int col, NuggetFolioCache.DataType dataType)
		{
			if (!TryGetSpreadsheetData(row, col, out SpreadsheetCellData data))
			{
				return false;
			}
			var nfc = data.MyNuggetFolioCache;
			// False both when the entry has no nugget and when its type differs.
			if (nfc == null || nfc.MyDataType != dataType)
			{
				return false;
			}
			return true;
		}

		public override Boolean TryGetNFC(IRegionKey key, out NuggetFolioCache nfc)
		{
			nfc = null;
			SpreadsheetCellData diskSD = null;
			// The region key is resolved through its cell address only.
			if (TryGetSpreadsheetData(key.MyCellAddress.Row, key.MyCellAddress.Column, out diskSD))
			{
				nfc = diskSD.MyNuggetFolioCache;
			}
			return (nfc != null);
		}
		#endregion

		#region Interface Methods

		public override void AddPart(IReportPart reportPart)
		{
			if (reportPart == null)
			{
				throw new ArgumentNullException(nameof(reportPart));
			}
			// Only NuggetFolioCache parts can be stored; each is wrapped in a new
			// SpreadsheetCellData at its own location.
			var fc = reportPart as NuggetFolioCache;
			if (fc == null)
			{
				throw new ArgumentException("Invalid report part type.", nameof(reportPart));
			}

			SetSpreadSheetData(new SpreadsheetCellData(fc));
		}

		#endregion
		#region Internal
		public override IEnumerable<NuggetFolioCache> GetSortedNuggets()
		{
			// The result covers rows, columns and cells together, ordered by location.
			var spreadsheetData = GetSortedSpreadsheetCellData();
			if (spreadsheetData == null)
			{
				return null;
			}

			return spreadsheetData.Select(s => s.MyNuggetFolioCache);
		}

		public override bool DeleteNugget(NuggetFolioCache nugget)
		{
			if (nugget == null)
			{
				throw new ArgumentNullException(nameof(nugget));
			}

			// Column 0 is checked first, so an address with column 0 always goes to the row
			// dictionary. This does not reset the sorted list; DeleteSpreadsheetData does that
			// afterwards.
			var address = LocationHelper.GetCellAddress(nugget.Location);

			if (address.Column == 0)
			{
				return HashRowDataCollection.Remove(nugget.Location);
			}
			else if (address.Row == 0)
			{
				return HashColumnDataCollection.Remove(nugget.Location);
			}
			else
			{
				return HashCellDataCollection.Remove(nugget.Location);
			}
		}

		public override NuggetFolioCache GetRowNugget(int row)
		{
			return GetSpreadSheetRow(row)?.MyNuggetFolioCache;
		}

		public override NuggetFolioCache GetCellNugget(CellAddress cell)
		{
			return GetSpreadsheetCellData(cell)?.MyNuggetFolioCache;
		}

		public IEnumerable<NuggetFolioCache> GetCellNuggets(IEnumerable<int> rows, IEnumerable<int> columns)
		{
			var cells = GetSpreadsheetCells(rows, columns);
			return cells?.Select(d => d.MyNuggetFolioCache);
		}

		private SpreadsheetCellData GetSpreadsheetCellData(CellAddress cell)
		{
			// Row 0 is tested first, so (0,0) resolves as column 0.
			return cell.Row == 0 ? GetSpreadSheetColumn(cell.Column) : cell.Column == 0 ? GetSpreadSheetRow(cell.Row) : GetSpreadSheetCell(cell);
		}

		private void InvalidateSortedDataCache()
		{
			// A new, unfilled Lazy makes GetSortedSpreadsheetCellData rebuild the list on its next
			// call.
			sortedData = new Lazy<List<SpreadsheetCellData>>();
		}

		private Lazy<List<SpreadsheetCellData>> sortedData = new Lazy<List<SpreadsheetCellData>>();
		private List<SpreadsheetCellData> GetSortedSpreadsheetCellData()
		{
			// On first access the Lazy creates an empty list, which is then filled from all three
			// dictionaries and sorted once.
			if (!sortedData.IsValueCreated)
			{
				sortedData.Value.AddRange(SpreadsheetRowDataList);
				sortedData.Value.AddRange(SpreadsheetColumnDataList);
				sortedData.Value.AddRange(SpreadsheetCellDataList);
				sortedData.Value.Sort(spreadSheetCellDataLocationComparer);
			}
			return sortedData.Value;
		}

		private void MaintainSortedNuggets(IEnumerable<SpreadsheetCellData> sheetData, bool isInsert)
		{
			// While the list has not been built there is nothing to keep in step.
			if (!sortedData.IsValueCreated)
			{
				return;
			}

			foreach (var deletedCell in sheetData)
			{
				var index = sortedData.Value.BinarySearch(deletedCell, spreadSheetCellDataLocationComparer);

				if (isInsert)
				{
					if (index < 0)
					{
						// BinarySearch returns the complement of the insertion point when no match
						// exists. Example: for locations [A, C], searching B returns ~1, so B is
						// inserted at 1.
						index = ~index;
					}

					sortedData.Value.Insert(index, deletedCell);
				}
				else
				{
					sortedData.Value.RemoveAt(index);
				}
			}
		}

		private SpreadsheetCellData GetSpreadSheetCell(CellAddress cellAddress)
		{
			Location l = LocationHelper.GetLocation(LocationManager.Instance, null, SheetKey, cellAddress);
			SpreadsheetCellData cell;
			HashCellDataCollection.TryGetValue(l, out cell);
			return cell;
		}

		private SpreadsheetCellData GetSpreadSheetColumn(int column)
		{
			// Column entries are keyed at row 0 of the column.
			Location l = LocationHelper.GetLocation(LocationManager.Instance, null, SheetKey, 0, column);
			SpreadsheetCellData checkNuggetFolio;
			HashColumnDataCollection.TryGetValue(l, out checkNuggetFolio);
			return checkNuggetFolio;
		}

		private SpreadsheetCellData GetSpreadSheetRow(int row)
		{
			// Row entries are keyed at column 0 of the row.
			Location l = LocationHelper.GetLocation(LocationManager.Instance, null, SheetKey, row, 0);
			SpreadsheetCellData checkNuggetFolio;
			HashRowDataCollection.TryGetValue(l, out checkNuggetFolio);
			return checkNuggetFolio;
		}

		private void SetCellData(SpreadsheetCellData cellData)
		{
			// Locks the current dictionary instance, and the indexer overwrites any entry already
			// at the location.
			lock (HashCellDataCollection)
			{
				HashCellDataCollection[cellData.Location] = cellData;
			}
		}

		private void SetRowData(SpreadsheetCellData rowData)
		{
			lock (HashRowDataCollection)
			{
				HashRowDataCollection[rowData.Location] = rowData;
			}
		}

		private void SetColumnData(SpreadsheetCellData colData)
		{
			lock (HashColumnDataCollection)
			{
				HashColumnDataCollection[colData.Location] = colData;
			}
		}
		#endregion
	}
}
