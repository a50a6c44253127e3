/*
 * Creates the system, instance and element label definition resolvers. Every call passes its
 * arguments through unchanged and returns a new instance, with nothing cached between calls.
 * Argument checks happen in each resolver's constructor, so the factory itself never throws for
 * null input.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel;
  using ElvaVio.OfficeConnect.Reporting.Controller;

  using ElvaVio.OfficeConnect.DocumentModel;

  public class LabelDefinitionResolverFactory : ILabelDefinitionResolverFactory
  {
    public ILabelDefinitionResolver CreateSystemLabelDefinitionResolver(WorkbookRuntimeInfo workbookRuntimeInfo, DateTime reportDate, Rounding rounding, DateTime lastRefreshDate, System.Globalization.DateTimeFormatInfo dateTimeFormatInfo)
    {
      return new SystemLabelDefinitionResolver(workbookRuntimeInfo, reportDate, rounding, lastRefreshDate, dateTimeFormatInfo);
    }

    public ILabelDefinitionResolver CreateInstanceLabelDefinitionResolver(IInstanceDataAccess session)
    {
      return new InstanceLabelDefinitionResolver(session);
    }

    public ILabelDefinitionResolver CreateElementLabelDefinitionResolver(ICriteriaProvider criteriaProvider, IReportElementResultProvider elementsProvider, IInstanceDataAccess session, DateTime reportDate, Sheet sheet, params ReportPart[] parts)
    {
      // The element resolver rejects null criteria provider, elements provider, session or sheet.
      // The parts array is kept as given.
      return new ElementLabelDefinitionResolver(criteriaProvider, elementsProvider, session, reportDate, sheet, parts);
    }
  }
}
