/*
 * Declares a check and a switch for time element relativity; the switch takes a
 * BreakGroupPromptResponse as groupBehavior and returns its own result type.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface ISwitchTimeElementRelativityService
	{
		CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity();

		SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior);
	}
}
