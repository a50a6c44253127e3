/*
 * Resolves label text for element label definitions by searching criteria from the most specific
 * level to the least: part coordinates, then sheet, book and user defaults. Each definition stops
 * being searched at lower levels once an earlier level marks it resolved. Element identities whose
 * type matches the definition are turned into report elements, and their label values are joined
 * into one string. Calendar identities are first narrowed against the report date through a
 * CalendarElementResolver. That resolver is built once from the session's calendar provider, and
 * both are then kept in fields for later calls.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using ElvaVio.Common;
  using ElvaVio.Reporting.DataAdapter;
  using ElvaVio.OfficeConnect.DocumentModel;
  using ElvaVio.OfficeConnect.Reporting.Common;
  using ElvaVio.OfficeConnect.Reporting.Controller;
  using ElvaVio.OfficeConnect.Reporting.DocumentModel;
  using ElvaVio.OfficeConnect.Reporting.Services.Common;

  public class ElementLabelDefinitionResolver : ILabelDefinitionResolver
  {
    private readonly ICriteriaProvider criteriaProvider;
    private readonly IReportElementResultProvider elementsProvider;
    private readonly IInstanceDataAccess session;
    private readonly DateTime reportDate;
    private readonly Sheet sheet;
    /// <summary>
    /// Null entries are skipped when part criteria are gathered.
    /// </summary>
    private readonly ReportPart[] parts;
    /// <summary>
    /// Both this field and calendarElementResolver stay null until the first ResolveElementLabels
    /// call fills them.
    /// </summary>
    private ICalendarProvider calendarProvider;
    private CalendarElementResolver calendarElementResolver;

    public ElementLabelDefinitionResolver(ICriteriaProvider criteriaProvider, IReportElementResultProvider elementsProvider, IInstanceDataAccess session, DateTime reportDate, Sheet sheet, params ReportPart[] parts)
    {
      this.criteriaProvider = criteriaProvider ?? throw new ArgumentNullException(nameof(criteriaProvider));
      this.elementsProvider = elementsProvider ?? throw new ArgumentNullException(nameof(elementsProvider));
      this.session = session ?? throw new ArgumentNullException(nameof(session));
      this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
      this.reportDate = reportDate;
      this.parts = parts;
    }

    // Resolves actual LabelDefinition values. This function takes into account the priority of each criteria type, searching in the following order:
    //----------------------------------------------
    // Loop through parts on sheet, provided in parts param as IEnumerable
    //  1. part coordiantes
    // 2. Workbooks Sheet level
    // 3. Book level criteria
    // 4. Finally User Default criteria for all element type in label definitions
    public async Task<ResolvedLabelDefinitionResult> ResolveAsync(IEnumerable<ElvaVio.Reporting.Common.LabelDefinition> labelDefinitions)
    {
      // filter to distinct ElementLabelDefinitons
      List<ElementLabelResult> labelResults = new HashSet<ReportElementLabelDefinition>(labelDefinitions.OfType<ReportElementLabelDefinition>()).Select(l => new ElementLabelResult
      {
        LabelDefinition = l
      }).ToList();

      // All parts are searched in one pass, so a definition matched by two parts collects labels
      // from both. A part with no coordinate properties gives a null criteria, which
      // ResolveElementLabels skips.
      await ResolveElementLabels(labelResults, parts.Where(n => n != null).Select(part => criteriaProvider.GetCoordinateProperties(sheet, part.Location)?.Criteria)).ConfigureAwait(false);
      await ResolveElementLabels(labelResults, new[] { criteriaProvider.GetSheetCriteria(sheet) }).ConfigureAwait(false);
      await ResolveElementLabels(labelResults, new[] { criteriaProvider.BookCriteria }).ConfigureAwait(false);

      // Runs after the other three levels, so default criteria only fill definitions that are
      // still unresolved.
      ReportCriteria defaultCriteria = criteriaProvider.GetUserDefaultCriteriaWithRestrictedTypeElements(elementsProvider);
      await ResolveElementLabels(labelResults, new[] { defaultCriteria }).ConfigureAwait(false);

      ResolvedLabelDefinitionResult result = new ResolvedLabelDefinitionResult();

      // for any LabelDefinitions that are still not resolved, just leave default value in.
      foreach(var e in labelResults)
      {
        // Unresolved definitions, and resolved ones whose elements could not be found, get an
        // empty string. Two found labels "A" and "B" give "A", the separator, then "B".
        result.AddLabelDefinitionValue(e.LabelDefinition, string.Join(Strings.LabelValueSeparator, e.Values ?? Enumerable.Empty<string>()));
      }

      return result;
    }

    private sealed class ElementLabelResult
    {
      public ReportElementLabelDefinition LabelDefinition { get; set; }

      /// <summary>
      /// Set on the first matching identity, even when no element is found for it.
      /// </summary>
      public bool IsResolved { get; set; }

      public List<string> Values { get; } = new List<string>();
    }

    /// <summary>
    /// The resolved flag is checked only before the criteria loop, so every criteria in one call
    /// adds to the same definition's values.
    /// </summary>
    private async Task ResolveElementLabels(IEnumerable<ElementLabelResult> labelResults, IEnumerable<ReportCriteria> reportCriteria)
    {
      // The provider is fetched once, on the first call, and reused afterwards.
      if (calendarProvider == null)
      {
        using (await new AsyncLock().LockAsync().ConfigureAwait(false))
        {
          ICalendarProvider provider = await session.GetCalendarProviderAsync().ConfigureAwait(false);
          calendarProvider = provider;
          calendarElementResolver = new CalendarElementResolver(calendarProvider, calendarProvider);
        }
      }

      foreach (ElementLabelResult result in labelResults)
      {
        if (result.IsResolved)
        {
          continue;
        }

        foreach (var criteria in reportCriteria)
        {
          IEnumerable<ReportElementIdentity> identities = criteria?.GetElementIdentities(session.DataInstance);
          if (!identities.IsNullOrEmpty())
          {
            // An identity matches if its type equals the element type looked up for the
            // definition, or if it is a wrapped type whose wrapped id equals the definition's type
            // id.
            var matchingIdentites = identities.Where(identity => identity.ElementType.Equals(elementsProvider.GetElementType(result.LabelDefinition.ElementTypeId)) ||
            ((identity.ElementType as WrappedReportElementType)?.WrappedTypeId.Equals(result.LabelDefinition.ElementTypeId) ?? false));

            var calendarIdentities = matchingIdentites.OfType<CalendarElementIdentity>();

            if (calendarIdentities.Any())
            {
              IEnumerable<CalendarElementIdentity> calendarMatchingIdentities = await calendarElementResolver.ResolveCalendarIdentitiesAsync(calendarIdentities, reportDate).ConfigureAwait(false);
              // When calendar resolution returns anything, it replaces all matching identities,
              // non-calendar ones included. When it returns nothing, the unfiltered matches are
              // used.
              var identitiesToSearch = calendarMatchingIdentities.Any() ? calendarMatchingIdentities : matchingIdentites;
              AddElementsToResult(identitiesToSearch, result);
            }
            else
            {
              AddElementsToResult(matchingIdentites, result);
            }
          }
        }
      }
    }

    private void AddElementsToResult(IEnumerable<ReportElementIdentity> reportElementIdentities, ElementLabelResult result)
    {
      foreach (ReportElementIdentity matchingIdentity in reportElementIdentities)
      {
        // A calendar identity missing from the element tree is looked up through the calendar
        // provider for the report date.
        ReportElement element = elementsProvider.GetNode(matchingIdentity)?.Value as ReportElement;
        if (element == null && matchingIdentity is CalendarElementIdentity calendarElementIdentity)
        {
          element = calendarProvider.GetElement(calendarElementIdentity, reportDate);
        }

        if (element != null)
        {
          result.Values.Add(element.GetLabelValue(result.LabelDefinition.Id));
        }

        // This is what makes ResolveElementLabels skip the definition at every lower-priority
        // level.
        if (!result.IsResolved)
        {
          result.IsResolved = true;
        }
      }
    }
  }
}
