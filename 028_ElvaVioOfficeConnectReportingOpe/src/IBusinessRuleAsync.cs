/*
 * Asynchronous counterpart of the business rule check, returning a task of RuleResult.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public interface IBusinessRuleAsync
    {
        Task<RuleResult> IsValidAsync();
    }
}
