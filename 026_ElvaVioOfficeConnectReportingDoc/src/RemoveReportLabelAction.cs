using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// This action is used to remove Report Labels from the specified Report Parts.
	/// </summary>
	public class RemoveReportLabelAction : RemoveReportDefinitionAction
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="documentManager">The document manager.</param>
		/// <param name="locationManager">The location manager.</param>
		/// <param name="document">The Document containing the sheet from which content will be removed.</param>
		/// <param name="locations">Locations of ReportParts from which contents will be removed.</param>
		public RemoveReportLabelAction(DocumentManager documentManager, ElvaVio.OfficeConnect.DocumentModel.Document document, ILocationManagerAsync locationManager, IEnumerable<Location> locations)
			: base(documentManager, document, locationManager, locations)
		{
		}

		/// <summary>
		/// Executes the remove operation.
		/// </summary>
		/// <param name="part">Report part to remove.</param>
		/// <param name="location">Part location.</param>
		/// <returns>True if report part was removed.</returns>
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

			// Only label content is cleared; any other content type is left as it is and reported
			// as not removed.
			if (part.Content is ReportLabel)
			{
				part.Content = null;
				return Task.FromResult(true);
			}
			return Task.FromResult(false);
		}
	}
}
