/*
 * Validates a sibling group action over the selected entities. A selection that spans several
 * parents fails first. Otherwise the selection fails if it is empty, contains a group or an
 * unselectable entity, or has no first parent.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Linq;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

  internal class ReportGroupSiblingSelectionRule : IBusinessRule
  {
    private readonly ApplyActionInput input;

    internal ReportGroupSiblingSelectionRule(ApplyActionInput input, ReportGroupApplyType groupApplyType)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (groupApplyType != ReportGroupApplyType.Siblings)
      {
        throw new ArgumentException("This rule is only applicable for ReportGroupApplyType.Siblings actions.", "groupApplyType");
      }

      this.input = input;
    }

    public RuleResult IsValid()
    {
      string toolTipText = string.Empty;

      if (this.input.MultipleParents)
      {
        toolTipText = Strings.ApplyErrorNotAllGroupElementsHaveSameParent;
      }
      else if (this.input.EntityIdentityInfoList.IsNullOrEmpty() || this.input.EntityIdentityInfoList.Any(e => e.IsGroup || !e.IsSelectable) || this.input.FirstParent == null)
      {
        // One group or unselectable entity anywhere in the list rejects the whole selection, and
        // an empty list or a missing first parent gets this same message.
        toolTipText = Strings.ApplyErrorBoldNodeNotAllowedAsSibling;
      }

      return new RuleResult { IsValid = toolTipText.IsNullOrEmpty(), ErrorMessage = toolTipText };
    }
  }
}
