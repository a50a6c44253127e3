using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using GeneralUtility = ElvaVio.Common.GeneralUtility;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
  /// <summary>
  /// A helper component used to prepare a report criteria for consumer usage.
  /// </summary>
  /// <remarks>
  /// Helper prepares an updated copy of a report criteria for use by consumer of the criteria.
  /// When no changes are required, the original report criteria is returned.
  /// It is assumed that consumers will not tolerate unknown elements in the criteria
  /// these unknown elements (e.g. merged or deleted elements) will be replaced with GTID replacement values.
  /// When operating in the legacy currency translation mode,
  /// criteria currency elements are also replaced with a compatible currency element in the criteria updating process.
  /// </remarks>
  public class CriteriaHelper
  {
    private readonly ReportContext reportContext;
    private readonly List<ICriteriaUpdater> elementHelpers;
    private readonly ICalendarElementResolver calendarElementResolver;

    private IReportElementResultProvider ElementResultProvider => reportContext.ElementResultProvider;

    /// <summary>
    /// Gets the data instance.
    /// </summary>
    public DataInstance DataInstance => reportContext.DataInstance;

    /// <summary>
    /// Initializes a new instance of the <see cref="CriteriaHelper" /> class.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">
    /// Throws when <paramref name="reportContext" /> or <paramref name="calendarElementResolver" /> is null.
    /// </exception>
    public CriteriaHelper(ReportContext reportContext, ICalendarElementResolver calendarElementResolver, bool useCorporateCurrency)
    {
      this.reportContext = Throw.IfNull(reportContext, nameof(reportContext));
      this.calendarElementResolver = Throw.IfNull(calendarElementResolver, nameof(calendarElementResolver));
      this.elementHelpers = new List<ICriteriaUpdater>();

      // Currency updates are registered only when a hierarchy result is available.
      if (this.reportContext.HierarchyResult != null)
      {
        elementHelpers.Add(new CurrencyHelper(this.reportContext.DataInstance, this.reportContext.HierarchyResult, useCorporateCurrency));
      }
      // The flag test means restricted-type suppression can be combined with other criteria
      // provider options.
      if ((reportContext.CriteriaProviderOptions & CriteriaProviderOptions.SuppressRestrictedTypeElements) != 0)
      {
        elementHelpers.Add(new RestrictedTypeElementCriteriaUpdater(this.reportContext.DataInstance, this.reportContext.ElementResultProvider));
      }
    }

    public ReportCriteria UpdateCriteria(ReportCriteria criteria)
    {
      return UpdateCriteria(criteria, reportContext.CriteriaProviderOptions);
    }

    /// <summary>
    /// Prepares the report criteria for consumer usage
    /// </summary>
    /// <returns>
    /// An updated copy of a report criteria, if changes were required, otherwise the original report criteria
    /// </returns>
    public ReportCriteria UpdateCriteria(ReportCriteria criteria, CriteriaProviderOptions options)
    {
      if (criteria == null)
      {
        return null;
      }

      bool requiresChanges = false;
      // Operations are gathered first so the criteria can be cloned at most once before any
      // updater runs.
      List<(ICriteriaUpdater updater, CriteriaOperationInfo info)> requiredOperations = new();
      foreach (ICriteriaUpdater elementHelper in elementHelpers)
      {
        CriteriaOperationInfo info = elementHelper.GetOperationInfo(options, criteria);
        if (info.IsOperationRequired)
        {
          requiredOperations.Add((elementHelper, info));
          // An operation can be required without needing changes; in that case the updater
          // receives the original criteria.
          requiresChanges |= info.RequiresChanges;
        }
      }

      if (requiresChanges)
      {
        // The clone keeps the caller's criteria unchanged when any updater modifies it.
        criteria = criteria.DeepClone() as ReportCriteria;
      }

      foreach (var operationTuple in requiredOperations)
      {
        // Updaters run in registration order: currency first, then restricted-type suppression.
        operationTuple.updater.UpdateCriteria(criteria, operationTuple.info);
      }

      return criteria;
    }

    public ReportCriteria UpdateFilteredCriteria(ReportCriteria criteria)
    {
      GeneralUtility.CheckNotNull(criteria, nameof(criteria));
      // Deleted elements are removed before the regular update, so the updaters never see them.
      return UpdateCriteria(GetFilteredCriteria(criteria));
    }

    private ReportCriteria GetFilteredCriteria(ReportCriteria criteria)
    {
      // The rebuilt criteria hold a single element set for the current data instance; any sets for
      // other instances are dropped.
      var filteredCriteria = new ReportCriteria();
      ReportElementSet elementSet = filteredCriteria.AddElementSet(DataInstance);

      bool requiresChanges = false;
      foreach (var identity in criteria.GetElementIdentities(DataInstance))
      {
        if (!IsDeleted(identity))
        {
          elementSet.AddElementIdentity(identity);
        }
        else
        {
          requiresChanges = true;
        }
      }

      // With nothing deleted, the original criteria object is returned, not the rebuilt copy.
      if (requiresChanges)
      {
        criteria = filteredCriteria;
      }
      return criteria;
    }

    /// <summary>
    /// Asynchronously updates any supported <see cref="ReportDateMapping">report date mappings</see>
    /// in the criteria with the corresponding calendar element identities.
    /// </summary>
    /// <returns>
    /// Any unresolved calendar identities.
    /// </returns>
    public async Task<IEnumerable<CalendarElementIdentity>> ResolveCalendarCriteriaAsync(ReportCriteria criteria)
    {
      // The criteria are changed in place: mapped calendar identities are replaced by the resolved
      // ones.
      Throw.IfNull(criteria, nameof(criteria));

      ReportElementSet elementSet = criteria.GetElementSet(DataInstance);
      CalendarElementIdentity[] calendarIdentities = elementSet
        ?.ElementIdentities(ReportElementFilterOptions.DatesMappedInCriteria)
          .Cast<CalendarElementIdentity>()
          .ToArray();
      if (calendarIdentities == null || calendarIdentities.Length == 0)
      {
        // With no element set for this data instance, or no mapped dates, nothing is resolved and
        // nothing is reported as unresolved.
        return Array.Empty<CalendarElementIdentity>();
      }

      FilteredElementIdentitySet resolvedCalendarSet =
        await calendarElementResolver.GetResolvedCalendarIdentitySetAsync(
          calendarIdentities, reportContext.ReportDate).ConfigureAwait(false);

      var resolveCalendarTypes = new HashSet<ReportElementType>(calendarIdentities.Select(c => c.ElementType));
      // Every identity of a resolved calendar type is removed, not only the mapped ones, before
      // the filtered resolved identities are added.
      elementSet.RemoveWhere(t => resolveCalendarTypes.Contains(t));

      foreach (ReportElementIdentity identity in resolvedCalendarSet.FilteredIdentities)
      {
        elementSet.AddElementIdentity(identity);
      }

      if (!resolvedCalendarSet.AllIdentities.Any())
      {
        // When nothing resolved at all, every mapped identity is reported as unresolved.
        return calendarIdentities;
      }
      if (resolvedCalendarSet.HasUnknownRelativeCalendarIdentities)
      {
        // Unknown relative identities take precedence; date-part issues are not reported in this
        // case.
        return resolvedCalendarSet.UnknownRelativeCalendarIdentities;
      }
      IEnumerable<CalendarElementIdentity> unknownDateParts = Array.Empty<CalendarElementIdentity>();
      if (resolvedCalendarSet.HasUnresolvedDateParts)
      {
        // Unresolved date parts come before unknown ones in the result.
        unknownDateParts = unknownDateParts.Concat(resolvedCalendarSet.UnresolvedDateParts);
      }
      if (resolvedCalendarSet.HasUnknownDateParts)
      {
        unknownDateParts = unknownDateParts.Concat(resolvedCalendarSet.UnknownDateParts);
      }
            
      return unknownDateParts;
    }

    private bool IsDeleted(ReportElementIdentity identity)
    {
        if (identity is IOrganizationHierarchyIdentity organizationHierarchyIdentity)
        {
            // Hierarchy identities count as deleted only when a hierarchy result exists and does
            // not know the element; with no hierarchy result they are kept.
            return reportContext.HierarchyResult?.IsKnownHierarchyElement(organizationHierarchyIdentity) == false;
        }

        if (ElementResultProvider == null)
        {
            // Without an element result provider, nothing can be checked, so identities are
            // treated as present.
            return false;
        }

        return ElementResultProvider.GetNode(identity) == null;
    }
  }
}
