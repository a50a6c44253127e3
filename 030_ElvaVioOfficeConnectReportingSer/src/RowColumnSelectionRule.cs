namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using ElvaVio.OfficeConnect.Locations;
  using ElvaVio.OfficeConnect.Locations.Spreadsheet;
  using ElvaVio.OfficeConnect.Reporting.Common;

  /// <summary>
  /// Passes only when LocationHelper.IsRowOrColumn accepts every given location, so an empty list
  /// passes.
  /// </summary>
  internal class RowColumnSelectionRule : IBusinessRule
  {
    private readonly IEnumerable<ILocationInfo> locationInfos;

    public RowColumnSelectionRule(IEnumerable<ILocationInfo> locationInfos)
    {
      if (locationInfos == null)
      {
        throw new ArgumentNullException("locationInfos");
      }

      this.locationInfos = locationInfos;
    }

    public RuleResult IsValid()
    {
      string toolTipText = string.Empty;
      bool isValid = true;

      // The loop does not stop at the first failure, so the whole sequence is enumerated, and
      // every failing location sets the same error text.
      foreach (var locationInfo in this.locationInfos)
      {
        if (!LocationHelper.IsRowOrColumn(locationInfo))
        {
          isValid = false;
          toolTipText = Strings.CreateGroupsNoncontiguousRowsOrColumnsError;
        }
      }

      return new RuleResult { IsValid = isValid, ErrorMessage = toolTipText };
    }
  }
}
