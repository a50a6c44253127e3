/*
 * Declares async operations that toggle or set a suppressed state, and run a Func<Task> action
 * without suppression, optionally against one asynchronous worksheet client.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IReportSuppressionOperation
	{
		Task ToggleSuppressedStateAsync();

		Task SetSuppressedStateAsync(bool isSuppressActive);

		Task ExecuteWithoutSuppressionAsync(IWorksheetClientAsync worksheetClient, Func<Task> action);

		Task ExecuteWithoutSuppressionAsync(Func<Task> action);
	}
}
