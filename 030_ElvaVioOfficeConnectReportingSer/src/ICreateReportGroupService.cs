using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Creates a report group in two steps: Validate the target locations first, then Execute,
	/// which takes no arguments.
	/// </summary>
	public interface ICreateReportGroupService
	{
		/// <summary>
		/// Validates the report group which has not yet been created
		/// Validates the createGroup message information against the selected elements
		/// and shared settings
		/// </summary>
		/// <param name="locationInfos">Where the group will be created</param>
		/// <returns>rule result</returns>
		RuleResult Validate(IEnumerable<ILocationInfo> locationInfos); 


		/// <summary>
		/// Executes the request to create the report group
		/// </summary>
		void Execute();
	}
}
