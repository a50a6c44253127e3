namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Linq;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
  using ElvaVio.Reporting.DataAdapter;

  /// <summary>
  /// Rejects grouping when the input is not itself a time element but the first selected node has a
  /// child whose id is a calendar element or a reporting calendar element type.
  /// </summary>
  internal class ReportGroupTimeRule : IBusinessRule
  {
    private readonly ApplyActionInput input;

    internal ReportGroupTimeRule(ApplyActionInput input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      this.input = input;
    }

    public RuleResult IsValid()
    {
      string toolTipText = null;

      // A missing node or child list makes the comparison with true fail, so the rule passes, and
      // time-element input always passes.
      if (!this.input.IsTimeElement && this.input.FirstSelectedNode?.Children?.Any(child => child.Value?.Id is CalendarElementIdentity || child.Value?.Id is ReportingCalendarElementTypeIdentity) == true)
      {
        toolTipText = Strings.ApplyErrorCannotGroupTimeElements;
      }

      bool isValid = toolTipText.IsNullOrEmpty();

      return new RuleResult { IsValid = isValid, ErrorMessage = toolTipText };
    }
  }
}
