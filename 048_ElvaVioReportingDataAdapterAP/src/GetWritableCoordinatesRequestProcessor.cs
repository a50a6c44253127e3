/*
 * Answers a writable-coordinates report request by asking the planning data provider which cells
 * of a two-axis grid are locked, then reporting locked cells and unresolved coordinates as
 * read-only values. ProcessRequest calls GetLockInfoRequest, which runs the request analyzer,
 * turns each default set not placed on an axis into a filter dimension, and builds each axis's
 * coordinates as indexes into an element map. Those maps, the filter elements and the invalid
 * coordinates are kept in fields, so GetResult must run after GetLockInfoRequest on the same
 * instance. GetResult then turns the returned grid, column, row and cell lock codes back into
 * report elements.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{ 
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;
	using System.Linq;

	using ElvaVio.Common;
	using ElvaVio.Planning.Client;
	using ElvaVio.Planning.Client.Hypercube;
	using Dimension = ElvaVio.Planning.Client.Hypercube.Dimension;
	using ElvaVio.Planning.DataAccess;

	using Throw = ElvaVio.Common.Throw;

	/// <summary>
	/// Processor for <see cref="ReportRequestTypes.GetWritableCoordinates"/> request
	/// </summary>
	internal class GetWritableCoordinatesRequestProcessor
	{
		/// <summary>
		/// Bundles what GetAxisRequestCoordinates derives for one axis, so row and column results
		/// can be handled the same way.
		/// </summary>
		private class AxisInfo
		{
			/// <summary>
			/// Indexed as [dimension position][element index]; GetElements resolves coordinate
			/// position i through ElementsMap[i].
			/// </summary>
			public ReportElementIdentity[][] ElementsMap { get; set; }

			public Collection<DimensionSet> DimensionSets { get; set; }

			public Collection<LockRequestCoordinate> Coordinates { get; set; }

			/// <summary>
			/// Axis coordinates that could not be placed in the grid; GetResult reports each of
			/// them as read-only.
			/// </summary>
			public Collection<CoordinateElements<string>> InvalidCoordinates { get; set; }
		}
		
		/// <summary>
		/// Folder name under which DebugHelper writes the request and response dumps.
		/// </summary>
		private const string DebugOutputSubdirectory = "WritableCoordinates";

		private readonly IPlanningDataProvider dataProvider;
		private readonly ReportRequest request;
		private readonly AdapterSettings adapterSettings;
		private readonly ReportRequestAnalyzer requestAnalyzer;
		private readonly DefaultsData defaults;
		private readonly ReportCoordinateResultBuilder resultBuilder;

		/// <summary>
		/// Filled by GetLockInfoRequest. Every value GetResult adds starts with these filter
		/// elements, followed by the axis elements.
		/// </summary>
		private List<ReportElementIdentity> filterElements;
		private ReportElementIdentity[][] rowElementsMap;
		private ReportElementIdentity[][] columnElementsMap;
		private Collection<CoordinateElements<string>> invalidRowCoordinates;
		private Collection<CoordinateElements<string>> invalidColumnCoordinates;

		/// <summary>
		/// Creates new processor for working with <see cref="ReportRequest"/> request
		/// </summary>
		/// <param name="dataProvider">Data provider</param>
		/// <param name="typeFactory">Factory for creating unknown element instances</param>
		/// <param name="request">Request to process</param>
		/// <param name="adapterSettings"><see cref="AdapterSettings"/></param>
		public GetWritableCoordinatesRequestProcessor(IPlanningDataProvider dataProvider,
			ReportRequest request, IPlanningElementTypeFactory typeFactory, AdapterSettings adapterSettings)
		{
			this.dataProvider = Throw.IfNull(dataProvider, "dataProvider");
			this.request = Throw.IfNull(request, "request");
			this.adapterSettings = Throw.IfNull(adapterSettings, "adapterSettings");
			// The defaults and the result builder are shared with the analyzer, so
			// GetLockInfoRequest and GetResult work on the same defaults and the same result.
			this.defaults = new DefaultsData(request);
			resultBuilder = new ReportCoordinateResultBuilder(request.RequestProperties);
			requestAnalyzer = new ReportRequestAnalyzer(request, defaults, typeFactory, resultBuilder);
		}

		/// <summary>
		/// Processes current <see cref="ReportRequest"/>
		/// </summary>
		public ReportCoordinateResult ProcessRequest()
		{
			var lockInfoRequest = GetLockInfoRequest();
			// Null means analysis failed, the request lacks exactly two axes, an axis is null, or
			// axis coordinates could not be built; the result is then only marked failed.
			if (lockInfoRequest is null)
			{
				resultBuilder.SetRequestFailed();
				return resultBuilder.Result;
			}

			// With an empty axis there are no cells to ask about, so the result is built locally
			// and counts as successful, without calling the provider.
			if (lockInfoRequest.Grid.HasEmptyAxis)
			{
				return GetResult(new GridLockInfo(lockInfoRequest.Grid), true);
			}

			// One id links the request dump and the response dump.
			string requestId = Guid.NewGuid().ToStringShort();
			DebugHelper.SerializeJson(
				requestId,
				lockInfoRequest,
				DebugOutputSubdirectory,
				lockInfoRequest.JsonSerializerOptions,
				adapterSettings);

			var response = dataProvider.Submit(lockInfoRequest);

			DebugHelper.SerializeJson(
				requestId,
				response,
				DebugOutputSubdirectory,
				lockInfoRequest.JsonSerializerOptions,
				adapterSettings);

			// The lock data is translated even when the provider reports failure; GetResult flags
			// the failure only after adding values.
			return GetResult(response.GridLockInfo, response.Success);
		}

		private LockInfoRequest GetLockInfoRequest()
		{
			var defaultTypes = request.Filters.Concat(request.GlobalDefaults).ToLookup(e => e.ElementType);
			var processedTypes = new HashSet<ReportElementType>();
			// Analyze request to extract elements and fill defaults
			if (!requestAnalyzer.Analyze())
			{
				return null;
			}

			var dimensionSets = new Collection<DimensionSet>(new List<DimensionSet>(defaults.DefaultSets.Count));
			filterElements = new List<ReportElementIdentity>();
			// A type that sits on an axis is registered to that axis and skipped here, so it
			// becomes part of the axis coordinates and not a filter dimension.
			foreach (var set in defaults.DefaultSets)
			{
				ReportAxis axis = requestAnalyzer.GetAxisForType(set.Key);
				if (axis != null)
				{
					defaults.RegisterAxisType(axis.Id, set.Key);
					continue;
				}

				// Only planning element type ids can become hypercube dimensions; anything else
				// stops processing with an exception.
				if (!(set.Key.Id is PlanningElementTypeIdentity pid))
				{
					throw new InvalidOperationException("Type id is null or not of the expected type.");
				}
				var dimension = new DimensionSet(
						new Dimension
						{
							Id = pid.EntityId,
							ElementType = EnumExtensions.GetElementType(pid.EntityType),
						},
						new Collection<DimensionMember>(set.Select(ToDimensionMember).ToList()));
				dimensionSets.Add(dimension);
				// Filter elements are appended set by set, in the same order as their dimension
				// sets.
				filterElements.AddRange(set);
			}

			var axes = request.Axes.ToArray();
			if (axes.Length != 2)
			{
				// We do not support writing into multiple blocks
				return null;
			}
			// Axes are picked by fixed index constants, so the order of request.Axes decides which
			// axis is rows and which is columns.
			ReportAxis rowAxis = axes[ReportAxes.RowAxisIndex];
			ReportAxis columnAxis = axes[ReportAxes.ColumnAxisIndex];
			if (rowAxis is null || columnAxis is null)
			{
				return null;
			}

			AxisInfo rowCoordinates = GetAxisRequestCoordinates(rowAxis);
			if (rowCoordinates is null)
			{
				return null;
			}
			AxisInfo columnCoordinates = GetAxisRequestCoordinates(columnAxis);
			if (columnCoordinates is null)
			{
				return null;
			}
			// Kept for GetResult, which maps the provider's indexed coordinates back to report
			// elements.
			this.rowElementsMap = rowCoordinates.ElementsMap;
			this.columnElementsMap = columnCoordinates.ElementsMap;
			this.invalidRowCoordinates = rowCoordinates.InvalidCoordinates;
			this.invalidColumnCoordinates = columnCoordinates.InvalidCoordinates;
			// The filter dimensions form the grid's third group of dimension sets, next to the row
			// and column dimensions.
			var grid = new HyperCubeGrid(
				rowCoordinates.DimensionSets,
				columnCoordinates.DimensionSets,
				dimensionSets,
				rowCoordinates.Coordinates,
				columnCoordinates.Coordinates);

			return new LockInfoRequest(grid);
		}

		/// <summary>
		/// Each lock becomes a read-only CoordinateInfo whose description comes from the lock
		/// mapping with the same code; unknown codes give a null description.
		/// </summary>
		private ReportCoordinateResult GetResult(GridLockInfo gridLockInfo, bool success)
		{
			var grid = gridLockInfo.Grid;
			// One slot per row or column index, filled lazily by GetCoordinateElements, so each
			// coordinate is resolved once however many cells reuse it.
			var columnElementsCache = new IEnumerable<ReportElementIdentity>[grid.Columns.Count];
			var rowElementsCache = new IEnumerable<ReportElementIdentity>[grid.Rows.Count];

			// Lock codes are resolved through LockMappings keyed by Code, and ToDictionary throws
			// on a duplicate code. Without mappings, only invalid coordinates are reported.
			if (gridLockInfo.LockMappings?.Count > 0)
			{
				var lockDetails = gridLockInfo.LockMappings.ToDictionary(l => l.Code);
				// A grid-level lock marks every row and column pair; for example 3 rows and 4
				// columns add 12 values.
				if (!string.IsNullOrEmpty(gridLockInfo.LockCode) &&
					lockDetails.TryGetValue(gridLockInfo.LockCode, out LockDetails gridLockDetails))
				{
					for (int i = 0; i < grid.Rows.Count; i++)
					{
						IEnumerable<ReportElementIdentity> rowElements = GetCoordinateElements(grid.Rows, i, rowElementsCache, rowElementsMap);
						for (int ji = 0; ji < grid.Columns.Count; ji++)
						{
							IEnumerable<ReportElementIdentity> columnElements = GetCoordinateElements(grid.Columns, ji, columnElementsCache, columnElementsMap);
							var cellLockInfo = new CoordinateInfo(isReadOnly: true, gridLockDetails?.Description);
							resultBuilder.AddValue(cellLockInfo, filterElements.Concat(columnElements).Concat(rowElements));
						}
					}
				}

				if (gridLockInfo.ColumnLockInfo != null)
				{
					// A column lock covers that column in every valid row.
					foreach (var columnLockInfo in gridLockInfo.ColumnLockInfo.Where(c => !string.IsNullOrEmpty(c.LockCode)))
					{
						var columnElements = GetElements(columnElementsMap, columnLockInfo.Coordinate);
						lockDetails.TryGetValue(columnLockInfo.LockCode, out LockDetails details);
						var lockInfo = new CoordinateInfo(isReadOnly: true, details?.Description);
						for (int i = 0; i < grid.Rows.Count; i++)
						{
							var rowElements = GetCoordinateElements(grid.Rows, i, rowElementsCache, rowElementsMap);
							resultBuilder.AddValue(lockInfo, filterElements.Concat(columnElements).Concat(rowElements));
						}
					}
				}

				if (gridLockInfo.RowLockInfo != null)
				{
					foreach (var rowLockInfo in gridLockInfo.RowLockInfo)
					{
						// Materialized once, because the same row elements are reused for every
						// column and every cell lock below.
						var rowElements = GetElements(rowElementsMap, rowLockInfo.Coordinate).ToArray();
						if (!string.IsNullOrEmpty(rowLockInfo.LockCode))
						{
							lockDetails.TryGetValue(rowLockInfo.LockCode, out LockDetails details);
							var rowLock = new CoordinateInfo(true, details?.Description);
							// Row axes element combinations overlap, add lock values on one by one basis
							for (int j = 0; j < grid.Columns.Count; j++)
							{
								var columnElements = GetCoordinateElements(grid.Columns, j, columnElementsCache, columnElementsMap);
								resultBuilder.AddValue(rowLock, filterElements.Concat(rowElements).Concat(columnElements));
							}
						}
						// Cell locks name only a column coordinate; the row comes from the
						// enclosing row lock entry.
						if (rowLockInfo.CellsLockInfo != null)
						{
							foreach (var cellLockInfo in rowLockInfo.CellsLockInfo.Where(c => !string.IsNullOrEmpty(c.LockCode)))
							{
								lockDetails.TryGetValue(cellLockInfo.LockCode, out LockDetails details);
								var cellLock = new CoordinateInfo(isReadOnly: true, details?.Description);
								resultBuilder.AddValue(cellLock, filterElements
									.Concat(rowElements)
									.Concat(GetElements(columnElementsMap, cellLockInfo.Coordinate)));
							}
						}
					}
				}
			}

			// Each invalid column is paired with every valid row and then every invalid row; with
			// 2 valid rows and 1 invalid row, each invalid column adds 3 values. The coordinate's
			// string becomes the description.
			if (invalidColumnCoordinates != null)
			{
				foreach (var coordinate in invalidColumnCoordinates)
				{
					foreach (var rowElements in GetAxisCoordinateElements(grid.Rows, invalidRowCoordinates, rowElementsCache, rowElementsMap))
					{
						resultBuilder.AddValue(
							new CoordinateInfo(true, coordinate.Coordinate),
							filterElements.Concat(rowElements).Concat(coordinate.Elements));
					}
				}
			}
			// The same is done for invalid rows against valid and then invalid columns.
			if (invalidRowCoordinates != null)
			{
				foreach (var coordinate in invalidRowCoordinates)
				{
					foreach (var columnElements in GetAxisCoordinateElements(grid.Columns, invalidColumnCoordinates, columnElementsCache, columnElementsMap))
					{
						resultBuilder.AddValue(
							new CoordinateInfo(true, coordinate.Coordinate),
							filterElements.Concat(coordinate.Elements).Concat(columnElements));
					}
				}
			}

			// Failure is set after the values are added, so any lock data that came back is still
			// part of the result.
			if (!success)
			{
				resultBuilder.SetRequestFailed();
			}
			return resultBuilder.Result;
		}

		/// <summary>
		/// Returns the cached elements for the coordinate at index, resolving them through the map
		/// and storing them on first use.
		/// </summary>
		private static IEnumerable<ReportElementIdentity> GetCoordinateElements(
			Collection<LockRequestCoordinate> coordinates,
			int index,
			IEnumerable<ReportElementIdentity>[] cache,
			ReportElementIdentity[][] map)
		{
			var coordinate = coordinates[index];
			var elements = cache[index];
			if (elements is null)
			{
				elements = GetElements(map, coordinate.Coordinate).ToArray();
				cache[index] = elements;
			}

			return elements;
		}

		/// <summary>
		/// Yields the elements of every valid coordinate in index order, then those of each invalid
		/// coordinate.
		/// </summary>
		private static IEnumerable<IEnumerable<ReportElementIdentity>> GetAxisCoordinateElements(
			Collection<LockRequestCoordinate> coordinates,
			IEnumerable<CoordinateElements<string>> invalidCoordinates,
			IEnumerable<ReportElementIdentity>[] cache,
			ReportElementIdentity[][] map)
		{
			for (var i = 0; i < coordinates.Count; i++)
			{
				yield return GetCoordinateElements(coordinates, i, cache, map);
			}

			foreach (var coordinate in invalidCoordinates)
			{
				yield return coordinate.Elements;
			}
		}

		private AxisInfo GetAxisRequestCoordinates(ReportAxis axis)
		{
			// Pairs each type used on this axis with its default elements; CoordinateSetData uses
			// them to build the dimension sets, the per-coordinate element indexes and the invalid
			// coordinates.
			var axisTypeDefaults = defaults.GetTypesUsedOnAxis(axis.Id)
				.Select(t => new CoordinateTypeDefaults(t, defaults.GetDefaultsOfType(t)));

			var coordinatesData = new CoordinateSetData<ReportCoordinate>(
				axis.Coordinates.Select(c => new CoordinateElements<ReportCoordinate>(c.Criteria.ElementIdentities, c)),
				axisTypeDefaults);
			var requestCoordinates = new Collection<LockRequestCoordinate>(new List<LockRequestCoordinate>(
				coordinatesData.CoordinatesData.Count));
			foreach (var item in coordinatesData.CoordinatesData)
			{
				// One index per dimension set, in DimensionSets order, matching the position
				// layout that GetElements expects in ElementsMap.
				var indexedCoordinate = new IndexedCoordinate(new List<int>(item.ElementCount));
				for (int i = 0; i < coordinatesData.DimensionSets.Count; i++)
				{
					indexedCoordinate.Add(item.GetElementIndex(i));
				}

				requestCoordinates.Add(new LockRequestCoordinate(indexedCoordinate));
			}

			return new AxisInfo
			{
				ElementsMap = coordinatesData.GetElementsMap(),
				DimensionSets = coordinatesData.DimensionSets,
				Coordinates = requestCoordinates,
				InvalidCoordinates = coordinatesData.InvalidCoordinates,
			};
		}

		/// <summary>
		/// The element is cast via Throw.IfNotOfType. IsRollUp is false for uncategorized elements
		/// and left null otherwise.
		/// </summary>
		private static DimensionMember ToDimensionMember(ReportElementIdentity element)
		{
			var id = Throw.IfNotOfType<IPlanningElementIdentity>(element, "element");
			return new DimensionMember
			{
				Id = id.Id,
				IsRollUp = id.IsUncategorized ? false : (bool?)null,
			};
		}

		/// <summary>
		/// An index of -1 means the coordinate has no element for that dimension and is skipped;
		/// for example [2, -1, 0] yields map[0][2] and map[2][0].
		/// </summary>
		private static IEnumerable<ReportElementIdentity> GetElements(ReportElementIdentity[][] elementsMap, IndexedCoordinate coordinate)
		{
			for (int i = 0; i < coordinate.Count; ++i)
			{
				int index = coordinate[i];
				if (index != -1)
				{
					yield return elementsMap[i][index];
				}
			}
		}
	}
}
