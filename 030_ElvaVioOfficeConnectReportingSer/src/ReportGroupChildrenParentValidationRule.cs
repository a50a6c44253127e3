/*
 * Validates an immediate-children group action. The selection must pass HasOnlyOneItem, and the
 * first selected node must have a child whose id can be applied as a group member. The constructor
 * rejects every other apply type, and the first check that fails sets the error message.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Linq;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
  using ElvaVio.Reporting.DataAdapter;

  internal class ReportGroupChildrenParentValidationRule : IBusinessRule
  {
    private readonly ApplyActionInput input;

    internal ReportGroupChildrenParentValidationRule(ApplyActionInput input, ReportGroupApplyType applyType)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (applyType != ReportGroupApplyType.ImmediateChildren)
      {
        throw new ArgumentException("This rule is only applicable for ReportGroupApplyType.ImmediateChildren actions.", "applyType");
      }

      this.input = input;
    }

    public RuleResult IsValid()
    {
      string message = null;

      if (!this.input.EntityIdentityInfoList.HasOnlyOneItem())
      {
        message = Strings.ApplyErrorMultipleParentElementsSelected;
      }
      else if (this.input.FirstSelectedNode?.Children?.Any(child => child.Value.Id.CanApplyAsGroupMember()) != true)
      {
        // Reached when the first selected node is missing, has no children, or has no child that
        // qualifies, because the null-conditional chain gives null, which is not equal to true.
        message = Strings.ApplyErrorNoChildrenInReportGroup;
      }

      return new RuleResult { IsValid = message.IsNullOrEmpty(), ErrorMessage = message };
    }
  }
}
