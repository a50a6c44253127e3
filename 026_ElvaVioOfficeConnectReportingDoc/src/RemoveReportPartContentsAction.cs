using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// This action is used to remove all of the RePortPart contents (i.e. BorderDefinition, CellDefinition,
	/// etc.) at the specified Locations. In cases where a Range is referenced, any notes associated with
	/// cells in the range will be removed along with all descendants of that Range.
	/// </summary>
	public class RemoveReportPartContentsAction : RemoveReportDefinitionAction
	{
		/// <summary>
		/// Constructor that sets up a remove report part contents action.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="locations">The List of Locations from which we will remove Report Definitions.</param>
		public RemoveReportPartContentsAction(DocumentManager documentManager, Document document, ILocationManager locationManager, IEnumerable<Location> locations)
			: base(documentManager, document, locationManager, locations)
		{
		}

		/// <summary>
		/// Removes contents for the specified Report Part.
		/// </summary>
		/// <param name="part">A <see cref="ReportPart"/> instance.</param>
		/// <param name="location">The <see cref="Location"/> where to remove the parts content.</param>
		/// <returns>True if the appropriate Report Part content was removed; otherwise, false.</returns>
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

			// A part that already has no content reports false, so it is not recorded as changed.
			if (part.Content == null)
			{
				return Task.FromResult(false);
			}

			part.Content = null;
			return Task.FromResult(true);
		}
	}
}
