/*
 * A rule that checks its own condition and reports the outcome as a RuleResult.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public interface IBusinessRule
	{
		RuleResult IsValid();
	}
}
