namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	using ElvaVio.Common;
	using DocumentModel;
	using Locations;
	using Locations.Spreadsheet;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class ReportScopeBuilder
	{
		public static ReportScope CreateReportScope(IEnumerable<ILocationInfo> locations)
		{
			Throw.IfNull(locations, nameof(locations));

			var sheetIds = new HashSet<Guid>();
			var rows = new HashSet<int>();
			var columns = new HashSet<int>();

			foreach (var locationInfo in locations)
			{
				var sheetInfo = locationInfo.GetSheetInfo();
				var sheetId = sheetInfo.SheetKey;
				// Locations without a sheet key add no sheet to the scope.
				if (!sheetId.IsEmpty())
				{
					sheetIds.Add(sheetId);
				}

				var cellAddress = locationInfo.GetCellAddress();
				if (cellAddress.IsRow)
				{
					rows.Add(cellAddress.Row);
				}
				else if (cellAddress.IsColumn)
				{
					columns.Add(cellAddress.Column);
				}
			}

			// Cannot have scope set if there are multiple intersections
			if (sheetIds.Count == 1)
			{
				if (rows.Count > 0)
				{
					// attempt to scope to all of the sheet ids for the rows
					return new ReportScope(sheetIds.Single(), rows, true);
				}
				if (columns.Count > 0)
				{
					// attempt to scope to all of the sheet ids for the columns
					return new ReportScope(sheetIds.Single(), columns, false);
				}
			}

			// cannot scope any collection of intersections
			return new ReportScope(sheetIds);
		}

		
		public static ReportScope CreateReportScope(IEnumerable<Location> locations)
		{
			return CreateReportScope(locations.Select(location => location.LocationInfo));
		}

		
		public static ReportScope CreateReportScope(IEnumerable<Guid> sheetIds)
		{
			return new ReportScope(sheetIds);
		}
	}
}
