/*
 * Declares a synchronous rule check that reports its outcome as a RuleResult.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public interface IBusinessRule
    {
        RuleResult IsValid();
    }
}
