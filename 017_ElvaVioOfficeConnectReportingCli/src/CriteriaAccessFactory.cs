/*
 * Builds a criteria provider for a report book from the data instance's element access, its
 * calendar services and the document's report settings. It gathers the default elements together
 * with restricted ones, the element hierarchy and any element result into a ReportContext. That
 * context is then combined with a calendar resolver in a CriteriaHelper. The
 * includeRestrictedDefaults flag changes which restricted elements count as defaults and switches
 * the context to explicit fetching.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class CriteriaAccessFactory : ICriteriaAccessFactory
  {
    private readonly ILocationManagerAsync locationManager;
    private readonly IDataAccessClient dataAccessClient;

    public CriteriaAccessFactory( ILocationManagerAsync locationManager, IDataAccessClient dataAccessClient)
    {
      this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
      this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
    }

    public async Task<ICriteriaProvider> CreateCriteriaProviderAsync(DataInstance instance, string bookName, Reporting.DocumentModel.ReportDocumentDefinition documentDefinition)
    {
      return await CreateCriteriaProviderAsync(instance, bookName, documentDefinition, false).ConfigureAwait(false);
    }

    public async Task<ICriteriaProvider> CreateCriteriaProviderAsync(DataInstance instance, string bookName, Reporting.DocumentModel.ReportDocumentDefinition documentDefinition, bool includeRestrictedDefaults)
    {
      // A null instance or document definition, or a null or empty book name, throws before any
      // data access is created.
      Throw.IfNull(instance, nameof(instance));
      Throw.IfNullOrEmpty(bookName, nameof(bookName));
      Throw.IfNull(documentDefinition, nameof(documentDefinition));

      // Instance-specific settings
      IReportElementAccess elementAccess = await dataAccessClient.CreateElementAccessAsync().ConfigureAwait(false);
      ICalendarElementAccessAsync calendarElementAccess = await dataAccessClient.CreateCalendarElementAccessAsync().ConfigureAwait(false);
      ICalendarInfoProviderAsync calendarInfoProvider = await dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);

      // Get the default elements from the DataAdapter
      IEnumerable<ReportElement> defaults = await elementAccess.GetDefaultsAsync().ConfigureAwait(false);

      // Restricted root elements are added below only without includeRestrictedDefaults.
      IEnumerable<ReportElement> restrictedElements = await elementAccess.GetRestrictedRootElementsAsync().ConfigureAwait(false);
      IEnumerable<ReportElement> endpointElements = defaults;

      if (includeRestrictedDefaults)
      {
        // With the flag set, the restricted element types are listed and every restricted element
        // of those types is added, not just the restricted root elements. This path relies on the
        // element access also implementing IReportElementTypeAccess.
        IEnumerable<ReportElementType> types = await (elementAccess as IReportElementTypeAccess).GetRestrictedTypesAsync().ConfigureAwait(false);
        endpointElements = endpointElements.Concat(await elementAccess.GetRestrictedElementsAsync(types).ConfigureAwait(false));
      }
      else
      {
        endpointElements = endpointElements.Concat(restrictedElements);
      }

      // Only the identities are kept. Select and Concat are lazy, so the combined sequences are
      // enumerated when the context reads them, not here.
      IEnumerable<ReportElementIdentity> defaultElements = endpointElements.Select(d => d.Id);

      // Hierarchy
      IHierarchyResult hierarchyResult = await elementAccess.GetHierarchyResultAsync().ConfigureAwait(false);

      // Report context
      ReportElementResult elementResult = elementAccess.ReportElementResult;
      // An element result, when present, is wrapped in a provider for the context; otherwise the
      // context is built from the defaults and the hierarchy alone.
      ReportContext reportContext = elementResult == null
                                          ? new ReportContext(instance, defaultElements, hierarchyResult)
                                          : new ReportContext(instance, new ReportElementResultProvider(elementResult), defaultElements, hierarchyResult);

      if (includeRestrictedDefaults)
      {
        reportContext.CriteriaProviderOptions = CriteriaProviderOptions.ExplicitlyFetch;
      }

      // Calendar element resolver
      var calendarResolver = new CalendarElementResolver(calendarInfoProvider, calendarElementAccess);

      // Report settings
      IReportSettings reportSettings = documentDefinition.GetOrAddReportSettings(instance);

      // Criteria helper
      var helper = new CriteriaHelper(reportContext, calendarResolver, reportSettings != null && !reportSettings.UseLevelCurrency);

      // Build criteria provider
      return new CriteriaProvider(bookName, documentDefinition, locationManager, helper, reportContext);
    }
  }
}
