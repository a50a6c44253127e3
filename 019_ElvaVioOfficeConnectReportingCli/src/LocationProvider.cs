/*
 * Supplies the base location provider with the locations selected on Excel's active sheet and with
 * a cache key that describes the current selection. Both methods do their work synchronously and
 * wrap the result in an already completed task. The key combines the workbook's full name, the
 * sheet id and name, the selection's local A1 address and the maximum count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.Common.Windows;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto {
	/// <summary>
	/// Provides the currently selected ElementLocation from Excel.
	/// </summary>
	public class LocationProvider : BaseLocationProvider {
		private readonly Microsoft.Office.Interop.Excel.Application application;

		public LocationProvider(Microsoft.Office.Interop.Excel.Application application)
			: base() {
			if (application == null) {
				throw new ArgumentNullException("application");
			}

			this.application = application;
		}

		/// <summary>
		/// The key argument is not used; the active sheet is read directly. Take is deferred, so
		/// the cap applies as the caller enumerates: three selected locations with a maximum of 2
		/// yield the first two.
		/// </summary>
		protected override Task<IEnumerable<ILocationInfo>> GetSelectedLocationInfos(LocationRangeCacheKey key, int maximumCount) {
			Worksheet worksheet = (Worksheet)application.ActiveSheet;
			var results = ExcelLocationHelper.GetSelectedLocations(worksheet).Take(maximumCount);
			return Task.FromResult(results);
		}

		protected override Task<LocationRangeCacheKey> GetCacheKey(int maximumCount) {
			var rangeSelection = application.Selection as Range;
			// When the selection is not a cell range, for example a shape, a null key is returned.
			if (rangeSelection == null) {
				return Task.FromResult<LocationRangeCacheKey>(null);
			}
			Workbook workbook = application.ActiveWorkbook;
			var workbookFullName = workbook.FullName;
			WorksheetClient worksheet = new WorksheetClient(workbook.ActiveSheet);
			var workSheetId = worksheet.GetSheetId();
			var workSheetName = worksheet.SheetName;
			// The local A1-style address of the whole selection identifies which cells the cached
			// locations belong to.
			var selectionLink = rangeSelection.get_AddressLocal(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
			var cacheKey = new LocationRangeCacheKey(workbookFullName, workSheetId, workSheetName, selectionLink, maximumCount);
			return Task.FromResult(cacheKey);
		}
	}
}
