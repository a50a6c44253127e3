using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Used for turning suppression on and off if customers decide to change the setting. Keeping 
	/// the suppression on as the default provides better performance.
	/// </summary>
	public interface IReportSuppressionService
	{
		/// <summary>
		/// Method for setting suppression to on or off and marking the part values as dirty so they can be updated.
		/// </summary>
		/// <param name="isSuppressActive">If suppression should be active.</param>
		void SetSuppressedState(bool isSuppressActive);

		/// <summary>
		/// Executes an action with suppression turned off in the OfficeConnect workbook.
		/// </summary>
		/// <param name="worksheetClient">Worksheet for which this should be checked.</param>
		/// <param name="action">Action to execute.</param>
		void ExecuteWithoutSuppression(IWorksheetClient worksheetClient, Action action);

		/// <summary>
		/// Executes an action with suppression turned off in the OfficeConnect workbook.
		/// </summary>
		/// <param name="action">Action to execute.</param>
		void ExecuteWithoutSuppression(Action action); 
	}
}
