using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Outcome of one report run. Succeeded being false usually means it could not run, and
	/// Messages holds the reasons.
	/// </summary>
	public interface IReportResult
	{
		/// <summary>
		/// Indicates whether there were any invalid things in the report. For instance, messages. Most likely means the report could not run.
		/// </summary>
		bool Succeeded { get; }

		/// <summary>
		/// Returns any collection of messages created during the execution of the ReportMessage.
		/// </summary>
		IEnumerable<ReportMessage> Messages { get; }

		/// <summary>
		/// The time that the result was created.
		/// </summary>
		System.DateTime ResultTime { get; }

	}
}
