/*
 * Checks whether any of the given locations already belongs to a group on one report sheet of a
 * document, and returns the supplied message if one does. The rule passes with an empty message
 * when there is no document, no sheet definition or no locations.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using ElvaVio.Common;
  using ElvaVio.OfficeConnect.DocumentModel;
  using ElvaVio.OfficeConnect.Locations;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

  internal class LocationsInReportGroupRule : IBusinessRule
  {
    private readonly Document document;

    private readonly Guid sheetKey;

    private readonly IEnumerable<Location> locations;

    private readonly string message;

    public LocationsInReportGroupRule(Document document, Guid sheetKey, IEnumerable<Location> locations, string message)
    {
      if (locations == null)
      {
        throw new ArgumentNullException("locations");
      }

      this.locations = locations;
      this.document =  document;
      this.sheetKey = sheetKey;
      this.message = message;
    }

    public RuleResult IsValid()
    {
      string toolTipText = string.Empty;

      if (this.document == null)
      {
        return new RuleResult { IsValid = true, ErrorMessage = toolTipText };
      }

      var sheetDefinition = this.document.GetReportSheetDefinition(this.sheetKey);

      foreach (var location in this.locations)
      {
        // Stops at the first grouped location. Validity comes from whether the message was set, so
        // a null or empty message makes the rule pass even when a group is found.
        if (sheetDefinition != null && sheetDefinition.GetGroup(location) != null)
        {
          toolTipText = this.message;
          break;
        }
      }

      return new RuleResult { IsValid = toolTipText.IsNullOrEmpty(), ErrorMessage = toolTipText };
    }
  }
}
