/*
 * Immutable outcome of Expand: the locations created, empty on any early exit, and whether the
 * sheet lacked enough rows or columns.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions {
	using System.Collections.Generic;
	using ElvaVio.OfficeConnect.Locations;

	internal class ExpandReportPartResults {
		public ExpandReportPartResults(IEnumerable<Location> newLocations, bool exceedsSheetLimits) {
			this.NewLocations = newLocations;
			this.ExceedsSheetLimits = exceedsSheetLimits;
		}

		public IEnumerable<Location> NewLocations { get; }

		public bool ExceedsSheetLimits { get; }
	}
}
