using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
  /// <summary>
  /// Represents Report Design Coordinate Properties Associated with an Element
  /// and contains associated behaviors.
  /// </summary>
  public sealed class CoordinateProperties
  {
    /// <summary>
    /// Calendar identities handed in at creation; these are only returned when calendar resolution
    /// is not required, and are returned as given without being resolved again.
    /// </summary>
    private IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities;
    /// <summary>
    /// When true, calendar identities are read from the criteria and resolved against the report
    /// date on each call to GetElementIdentities; when false, only the unresolved identities
    /// supplied at creation are used.
    /// </summary>
    private bool isCalendarResolutionRequired;

    /// <summary>
    /// Gets the report criteria.
    /// </summary>
    public ReportCriteria Criteria { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance has criteria.
    /// </summary>
    public bool HasCriteria => Criteria?.HasElementSets ?? false;

    /// <summary>
    /// Gets a value indicating whether this instance has properties overridden by the coordinate.
    /// When false the properties apply to all coordinates covered by the part.
    /// </summary>
    public bool HasProperties => Label != null || Suppressions != null;

    /// <summary>
    /// Gets the address for the coordinate.
    /// </summary>
    public CellAddress CoordinateAddress { get; private set; }

    /// <summary>
    /// Gets the report label when this instance has a report label.
    /// </summary>
    public ReportLabel Label { get; private set; }

    /// <summary>
    /// Gets the report part suppressions for this instance.
    /// </summary>
    public PartSuppressions Suppressions { get; private set; }

    /// <summary>
    /// The element identity of the group element, if applicable.
    /// Applicable only for grouped Elements list coordinates.
    /// </summary>
    public ReportElementIdentity GroupElement { get; private set; }

    /// <summary>
    /// Flag indicating if the element is an element in a dynamic hierarchy.
    /// </summary>
    public bool IsInHierarchy { get; private set; }

    /// <summary>
    /// Flag indicating if the element is a dynamic hierarchy Root element.
    /// </summary>
    public bool IsDynamicHierarchyRoot { get; private set; }

    /// <summary>
    /// Flag indicating if the element is an expanded hierarchy descendant.
    /// </summary>
    public bool IsExpandedHierarchyDescendant { get; private set; }

    /// <summary>
    /// Instances are created only through the static Create methods, so the properties stay
    /// read-only once built.
    /// </summary>
    private CoordinateProperties()
    {
    }

    /// <summary>
    /// Null extendedInfo leaves GroupElement null and all three hierarchy flags false.
    /// </summary>
    internal static CoordinateProperties Create(
          CellAddress cellAddress,
          ReportCriteria criteria,
          ReportLabel label,
          PartSuppressions suppressions,
          bool isCalendarResolutionRequired,
          IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities,
          ExtendedCoordinateCreationInfo extendedInfo)
    {
      return new CoordinateProperties()
      {
        Criteria = criteria,
        CoordinateAddress = cellAddress,
        Label = label,
        Suppressions = suppressions,
        unresolvedCalendarIdentities = unresolvedCalendarIdentities,
        isCalendarResolutionRequired = isCalendarResolutionRequired,
        GroupElement = extendedInfo?.GroupElement,
        IsInHierarchy = extendedInfo?.IsInHierarchy ?? false,
        IsDynamicHierarchyRoot = extendedInfo?.IsDynamicHierarchyRoot ?? false,
        IsExpandedHierarchyDescendant = extendedInfo?.IsExpandedDescendant ?? false
      };
    }

    internal static CoordinateProperties Create(
      CellAddress cellAddress,
      ReportCriteria criteria,
      ReportLabel label,
      PartSuppressions suppressions,
      bool isCalendarResolutionRequired,
      IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities)
    {
      // No extended information is supplied, so GroupElement is null and the hierarchy flags are
      // false.
      return CoordinateProperties.Create(cellAddress, criteria, label, suppressions, isCalendarResolutionRequired, unresolvedCalendarIdentities, null);
    }

    /// <summary>
    /// Creates coordinate properties for the specified instance. 
    /// </summary>
    /// <param name="reportPart">The report part.</param>
    /// <param name="cellAddress">The cell address.</param>
    /// <param name="criteriaHelper">An instance used to update a <see cref="ReportCriteria">report criteria</see> for consumer usage.</param>
    /// <returns>
    /// The created instance or null if the report part is null.
    /// </returns>
    public static CoordinateProperties Create(ReportPart reportPart, CellAddress cellAddress, CriteriaHelper criteriaHelper)
    {
      return CoordinateProperties.Create(reportPart, cellAddress, criteriaHelper, null);
    }

    internal static CoordinateProperties Create(ReportPart reportPart, CellAddress cellAddress, CriteriaHelper criteriaHelper,
      ExtendedCoordinateCreationInfo extendedInfo)
    {
      // The part's criteria are updated before use; when criteriaHelper is null, the criteria
      // passed on are null rather than the part's own criteria.
      return InternalCreate(reportPart, cellAddress, criteriaHelper?.UpdateCriteria(reportPart?.Criteria),
        true, null, extendedInfo);
    }

    internal static CoordinateProperties Create(ReportCriteria criteria, CriteriaHelper criteriaHelper = null)
    {
      // Properties built from criteria alone carry no address, label or suppressions, so
      // HasProperties is false; calendar identities are always resolved on demand.
      return new CoordinateProperties()
      {
        Criteria = criteriaHelper?.UpdateCriteria(criteria) ?? criteria,
        isCalendarResolutionRequired = true
      };
    }

    /// <summary>
    /// Gets the element identities in the Report Criteria.
    /// </summary>
    /// <param name="instance">The data instance.</param>
    /// <param name="calendarElementAccess">An interface to enable access to calendar element data.</param>
    /// <param name="reportDate">The report date.</param>
    /// <param name="excludeCalendarDateParts">true to exclude the calendar date parts (i.e. <see cref="DatePartCalendarElementIdentity"/> items) from the returned collection.</param>
    /// <returns>
    /// An IEnumerable of <see cref="ElvaVio.Reporting.DataAdapter.ReportElementIdentity"/> mapping to the the Element Identities in the criteria.
    /// If no such Element Identties are present, then returns an empty Element Identity collection.
    /// </returns>
    public async Task<IEnumerable<ReportElementIdentity>> GetElementIdentities(DataInstance instance, ICalendarInfoProviderAsync calendarInfoProvider, ICalendarElementAccessAsync calendarElementAccess, DateTime reportDate, bool excludeCalendarDateParts)
    {
      Throw.IfNull(instance, nameof(instance));
      Throw.IfNull(calendarInfoProvider, nameof(calendarInfoProvider));
      Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));

      if (Criteria == null)
      {
        // Null criteria yield an empty collection rather than null, so callers can enumerate
        // without a check.
        return Array.Empty<ReportElementIdentity>();
      }

      IEnumerable<CalendarElementIdentity> calendarIdentities = Array.Empty<CalendarElementIdentity>();
      if (isCalendarResolutionRequired)
      {
        // Only calendar identities are taken from the identities of interest; any other identity
        // type is skipped here.
        calendarIdentities = Criteria.GetElementIdentities(instance, ReportElementFilterOptions.IdentitiesOfInterest)
          .OfType<CalendarElementIdentity>();

        IEnumerable<CalendarElementIdentity> filteredCalendarIdentities = null;

        if (excludeCalendarDateParts)
        {
          // Lazy filter; it is only built when date parts are excluded and replaces the unfiltered sequence.
          filteredCalendarIdentities = calendarIdentities.Where(c => !(c is DatePartCalendarElementIdentity));
          calendarIdentities = filteredCalendarIdentities;
        }

        // Any() is checked after any date-part filtering, so the resolver is skipped when nothing
        // remains.
        if (calendarIdentities.Any())
        {
          var resolver = new CalendarElementResolver(calendarInfoProvider, calendarElementAccess);
          var resolvedCalendarSet =
            await resolver.GetResolvedCalendarIdentitySetAsync(
              excludeCalendarDateParts ? filteredCalendarIdentities : calendarIdentities, reportDate)
            .ConfigureAwait(false);
          
          // When nothing resolves, the calendar identities are kept as filtered above.
          if (resolvedCalendarSet.HasResolvedCalendarIdentities)
          {
            calendarIdentities = resolvedCalendarSet.AllIdentities.Cast<CalendarElementIdentity>();
          }
        }
      }

      // Evaluated lazily, so Criteria is read again when the result is enumerated rather than when
      // this method returns.
      return EnumerateElementIdentities(instance, calendarIdentities);
    }

    private IEnumerable<ReportElementIdentity> EnumerateElementIdentities(DataInstance instance, IEnumerable<ReportElementIdentity> calendarIdentities)
    {
      // The non-calendar filter follows the resolution mode, so calendar identities come only from
      // the calendar branch below and are not yielded twice.
      ReportElementFilterOptions options = isCalendarResolutionRequired
        ? ReportElementFilterOptions.NonCalendarIdentitiesOfInterest
        : ReportElementFilterOptions.NonCalendarIdentities;

      foreach (var identity in Criteria.GetElementIdentities(instance, options))
      {
        yield return identity;
      }

      if (isCalendarResolutionRequired)
      {
        // Non-calendar identities are yielded first, followed by the resolved (or original)
        // calendar identities.
        foreach (var calendarIdentity in calendarIdentities)
        {
          yield return calendarIdentity;
        }
      }
      else if (!LinqExtensions.IsNullOrEmpty(unresolvedCalendarIdentities))
      {
        // Null or empty unresolved identities add nothing to the result.
        foreach (var calendarIdentity in unresolvedCalendarIdentities)
        {
          yield return calendarIdentity;
        }
      }
    }

    private static CoordinateProperties InternalCreate(ReportPart reportPart, CellAddress cellAddress, ReportCriteria criteria,
      bool isCalendarResolutionRequired, IEnumerable<CalendarElementIdentity> unresolvedCalendarIdentities,
      ExtendedCoordinateCreationInfo extendedInfo)
    {
      // A null part yields null properties, matching the documented contract of the public Create
      // method.
      if (reportPart == null)
      {
        return null;
      }

      // The label is taken only when the part is marked as a label; content of any other type
      // becomes null.
      return Create(cellAddress, criteria, reportPart.IsLabel ? reportPart.Content as ReportLabel : null, reportPart.Suppressions, isCalendarResolutionRequired,
        unresolvedCalendarIdentities, extendedInfo);
    }
  }
}
