using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Service for applying a report part's content.
	/// </summary>
	/// <typeparam name="T">type of data to apply </typeparam>
	public interface IApplyReportPartContent<T> where T : class
	{
		/// <summary>
		/// Whether part content can be applied.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 
		/// <param name="dataToApply">data to be applied</param> 
		/// <returns>whether part content can be applied</returns>
		bool CanApply(IEnumerable<ILocationInfo> locations, T dataToApply);


		/// <summary>
		/// Whether part content can be applied.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 				
		/// <returns>whether part content can be applied</returns>
		bool CanApply(IEnumerable<ILocationInfo> locations);

		/// <summary>
		/// Whether part applications are allowed.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 
		/// <param name="dataToApply">data to be applied</param> 
		/// <returns>whether part content can be applied</returns>
		bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, T dataToApply);
	

		/// <summary>
		/// Validates to see if the part content can be applied.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 
		/// <param name="dataToApply">data to be applied</param> 
		/// <returns>rule result</returns>
		RuleResult Validate(IEnumerable<ILocationInfo> locations, T dataToApply);
	
		/// <summary>
		/// Validates to see if the part content can be applied.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 				
		/// <returns>rule result</returns>
		RuleResult Validate(IEnumerable<ILocationInfo> locations);

		/// <summary>
		/// Applies the part content.
		/// </summary>
		/// <param name="locations">where apply is expected to take place</param> 
		/// <param name="dataToApply">data to be applied</param> 
		/// <returns>true if applied, otherwise false</returns>
		bool Apply(IEnumerable<ILocationInfo> locations, T dataToApply);
	}
}
