using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// This action is used to remove all of the RePortParts at the specified Locations.
	/// </summary>
	public class RemoveReportPartsAction : RemoveReportDefinitionAction
	{
		/// <summary>
		/// Constructor that sets up a remove report parts action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">The List of Locations from which we will remove Report Definitions.</param>
		public RemoveReportPartsAction(DocumentManager documentManager, Document document, ILocationManagerAsync locationManager, IEnumerable<Location> locations)
			: base(documentManager, document, locationManager, locations)
		{
		}

		/// <summary>
		/// Constructor that sets up a remove report parts action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">The List of Locations from which we will remove Report Definitions.</param>
		/// <param name="suppressSheetChangedEvents">True for sheetchange event suppression, false otherwise.</param>
		public RemoveReportPartsAction(DocumentManager documentManager, Document document, ILocationManagerAsync locationManager, IEnumerable<Location> locations, bool suppressSheetChangedEvents)
			: base(documentManager, document, locationManager, locations, suppressSheetChangedEvents)
		{
		}

		/// <summary>
		/// Removes report part at the specified location.
		/// </summary>
		/// <param name="part">A <see cref="ReportPart"/> instance.</param>
		/// <param name="location">The <see cref="Location"/> where to remove the part.</param>
		/// <returns>A value indicating whether the ReportPart was removed.</returns>
		protected override Task<bool> RemoveInternalAsync(ReportPart part, Location location)
		{
			if (part == null)
			{
				throw new ArgumentNullException(nameof(part));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// Suppression locations and settings are cleared together with the content so the part
			// becomes empty; the base action then removes the part and releases its location.
			part.Suppressions.ClearSuppressionLocations();
			part.Suppressions.SuppressNull = null;
			part.Suppressions.SuppressRounding = null;
			part.Suppressions.SuppressZero = null;
			part.Content = null;

			// True is always returned, so every part found is recorded as changed even if it was
			// already empty.
			return Task.FromResult(true);
		}
	}
}
