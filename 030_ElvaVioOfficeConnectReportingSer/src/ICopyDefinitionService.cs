using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Copies or cuts report definitions, meaning the report sheet together with its parts. The cut
	/// flag passed to CanCopy and Validate selects the rules for a cut rather than a copy. Validate
	/// expects unique locations, as produced by GetSelectionUniqueLocations.
	/// </summary>
	public interface ICopyDefinitionService
	{
		/// <summary>
		/// Copy the report definitions (report sheet and the parts).
		/// </summary>
		void Copy();
		
		/// <summary>
		/// Cut the report definitions (report sheet and the parts).
		/// </summary>
		void Cut();

		/// <summary>
		/// Copies report definition(s).
		/// </summary>
		/// <param name="isCutOperation">Determines if the copy operation is a cut operation in agreement with the implications of the 'cut' operation.</param>
		void Copy(bool isCutOperation);

		/// <summary>
		/// Determines if the selecting pats can be 'copied' to another location/sheet.
		/// </summary>
		/// <param name="locations">Location(s), whose report definitions are selected.</param>
		/// <param name="isCutOperation">Determines if the copy operation is a cut operation</param>
		bool CanCopy(IEnumerable<ILocationInfo> locations, bool isCutOperation);


		/// <summary> Validates to see if the data is valid prior to run the copy operation</summary>
		/// <param name="locations">Locations of the data that is to be validated and operated against.  Locations will be UniqueLocations, because they come from the results of GetSelectionUniqueLocations.</param>
		/// <param name="isCutOperation">Determines if the copy operation is a cut operation</param>
		/// <returns>rule success is returned if the data is valid. Otherwise, error type object is returned that provides
		/// the fault reason.</returns>
		RuleResult Validate(IEnumerable<ILocationInfo> locations, bool isCutOperation);
	}
}
