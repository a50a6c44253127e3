namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.Locations;
  using ElvaVio.OfficeConnect.Locations.Spreadsheet;
  using ElvaVio.OfficeConnect.Reporting.Common;

  /// <summary>
  /// Passes only when the locations pass HasOnlyOneItem and that location is a row or column.
  /// </summary>
  internal class SingleRowOrColumnSelectionRule : IBusinessRule
  {
    private readonly IEnumerable<ILocationInfo> locationInfos;

    public SingleRowOrColumnSelectionRule(IEnumerable<ILocationInfo> locationInfos)
    {
      if (locationInfos == null)
      {
        throw new ArgumentNullException("locationInfos");
      }

      this.locationInfos = locationInfos;
    }

    public RuleResult IsValid()
    {
      // Because && short-circuits, IsRowOrColumn is consulted only after the count check succeeds.
      // Two whole rows, for example, fail on the count alone.
      bool isValid = this.locationInfos.HasOnlyOneItem() && this.locationInfos.Any(LocationHelper.IsRowOrColumn);

      return new RuleResult
      {
        IsValid = isValid,
        ErrorMessage = isValid ? string.Empty : Strings.ApplyErrorCanOnlyApplyGroupToSingleLocation
      };
    }
  }
}
