using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Call CanSwitchTimeElementRelativity first. A MustPromptForBreakOrKeep result means asking
	/// the user and passing the answer to SwitchTimeElements.
	/// </summary>
	public interface ISwitchTimeElementRelativityService
	{
		/// <summary>
		/// Validates whether switching time element relativity is possible at all.		
		/// </summary>
		CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity();

		/// <summary>
		/// Switches time elements and calculates any time element rules.
		/// </summary>
		/// <param name="groupBehavior">Indicates what to do with groups</param>
		/// <returns> A structure with changed parts locations</returns>
		SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior);
	}
}
