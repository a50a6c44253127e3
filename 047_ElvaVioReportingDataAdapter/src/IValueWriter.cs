using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Allows fetching of writable coordinates and writing of new cell values by a coordinate set.
	/// </summary>
	public interface IValueWriter
	{
		/// <summary>Gets the writable coordinates for a target report and request.</summary>
		ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest request,
			CalendarResult calendarResult, CancellationToken cancellationToken);

		/// <summary>Sets the values by coordinate.</summary>
		/// <param name="dataInstance">Retrievable DataInstance.</param>
		/// <param name="request">The SetValuesRequest used to set calendar values.</param>
		/// <param name="calendarResult">System calendar results.</param>
		/// <param name="cancellationToken">The cancellation token used to cancel an asynchronous task.</param>
		/// <returns>The <see cref="SetValuesResult"/> of the calendar values that were set.</returns>
		Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request,
			CalendarResult calendarResult, CancellationToken cancellationToken);
	}
}
