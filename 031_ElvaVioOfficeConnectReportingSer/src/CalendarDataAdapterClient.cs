/*
 * Fetches the calendars of a data instance by wrapping a CalendarDataAdapterService call in the
 * base class's Execute. Execute resolves the adapter from the instance's DataAdapterId and hands
 * the credential to the wrapped call.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	internal sealed class CalendarDataAdapterClient : DataAdapterClientBase, ICalendarDataAdapterClient
	{
		#region Fields

		private readonly CalendarDataAdapterService service;

		#endregion

		#region Constructors

		public CalendarDataAdapterClient
		(
			IDataAdapterAccessor adapterAccessor,
			IDataAdapterActionExecuter actionExecuter)
			:
			base(adapterAccessor, actionExecuter)
		{
			// The service is built from the same accessor and executer that were passed to the
			// base class.
			service = new CalendarDataAdapterService(adapterAccessor, actionExecuter);
		}

		#endregion

		#region ICalendarDataAdapterClient Members

		public async Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance, ConnectionInfo connectionInfo)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// The lambda parameter c is the credential that Execute supplies; the service itself
			// never obtains one.
			var calendarResult = await Execute(c => service.GetCalendarsAsync(dataInstance, connectionInfo, c), dataInstance, connectionInfo)
				.ConfigureAwait(false);

			return calendarResult;
		}

		#endregion
	} // CalendarDataAdapterClient

	#endregion
}
