/*
 * Sorts the element identities of a report coordinate by how far they resolve against the element
 * store and the calendar, and forwards other element-type queries to the element access.
 * GetFilteredElementIdentitiesAsync expands the coordinate properties into identities. It looks up
 * their nodes, types and the restricted types in one batch each, then puts every identity into
 * exactly one bucket of a FilteredElementIdentitySet, or only sets the excluded flag for date
 * parts. The other methods are thin wrappers that check arguments and delegate. The constructors
 * taking a ReportElementResult wrap it in a ReportElementAccess and use one calendar provider in
 * both calendar roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ReportElementHelper
    {
        private readonly IReportElementAccess elementAccess;
        private readonly DataInstance instance;
        /// <summary>
        /// Stays false unless set through a constructor that takes it; it picks which
        /// restricted-elements query GetRestrictedElementsAsync runs.
        /// </summary>
        private readonly bool useRestrictedTypeRollup;
        private readonly ICalendarInfoProviderAsync calendarInfoProvider;
        private readonly ICalendarElementAccessAsync calendarElementAccess;

        public ReportElementHelper(IReportElementAccess elementAccess, ICalendarInfoProviderAsync calendarInfoProvider,
            ICalendarElementAccessAsync calendarElementAccess, DataInstance instance)
        {
            this.elementAccess = Throw.IfNull(elementAccess, "elementAccess");
            this.instance = Throw.IfNull(instance, "instance");
            this.calendarInfoProvider = Throw.IfNull(calendarInfoProvider, "calendarInfoProvider");
            this.calendarElementAccess = Throw.IfNull(calendarElementAccess, "calendarElementAccess");
        }

        public ReportElementHelper(IReportElementAccess elementAccess, ICalendarInfoProviderAsync calendarInfoProvider,
            ICalendarElementAccessAsync calendarElementAccess, DataInstance instance, bool useRestrictedTypeRollup) : this(
            elementAccess, calendarInfoProvider, calendarElementAccess, instance)
        {
            this.useRestrictedTypeRollup = useRestrictedTypeRollup;
        }

        /// <summary>
        /// The single calendarProvider is passed as both the calendar info provider and the
        /// calendar element access.
        /// </summary>
        public ReportElementHelper(ReportElementResult elementResult, DataInstance instance, ICalendarProvider calendarProvider, bool useRestrictedTypeRollup) :
            this(new ReportElementAccess(elementResult), calendarProvider, calendarProvider, instance, useRestrictedTypeRollup)
        {
        }

        public ReportElementHelper(ReportElementResult elementResult, DataInstance instance, ICalendarProvider calendarProvider) :
            this(new ReportElementAccess(elementResult), calendarProvider, calendarProvider, instance)
        {
        }

        public async Task<FilteredElementIdentitySet> GetFilteredElementIdentitiesAsync(CoordinateProperties properties, DateTime reportDate, bool excludeCalendarDateParts)
        {
            Throw.IfNull(properties, "properties");
            Throw.IfNull(this.calendarInfoProvider, "this.calendarInfoProvider");
            Throw.IfNull(this.calendarElementAccess, "this.calendarElementAccess");

            var set = new FilteredElementIdentitySet();
            var elements = await properties
                .GetElementIdentities(this.instance, this.calendarInfoProvider, this.calendarElementAccess,
                    reportDate, excludeCalendarDateParts).ConfigureAwait(false);
            // Nodes, resolved types and restricted types are fetched once for all identities
            // before the loop, so the loop itself only calls the calendar for date parts.
            var results = await this.elementAccess.GetNodesAsync(elements).ConfigureAwait(false);
            var types = await this.elementAccess.GetResolvedElementTypesAsync(elements.Select(e => e.ElementType)).ConfigureAwait(false);
            var restrictedTypes =
                (await this.elementAccess.GetRestrictedTypesAsync().ConfigureAwait(false)).ToHashSet();
            foreach (var element in elements)
            {
                IReportElementNode node;

                // The return value is ignored; the branch below is chosen by whether node came
                // back non-null.
                results.TryGetResult(element, out node);
                if (node != null)
                {
                    // The node's own Id is recorded rather than the requested identity, and its
                    // type is noted as restricted only when that type is in the restricted list.
                    set.FilteredIdentities.Add(node.Value.Id as ReportElementIdentity);
                    if (restrictedTypes.Contains(element.ElementType))
                    {
                        set.RestrictedTypes.Add(element.ElementType);
                    }
                }
                else if (types.TryGetResult(element.ElementType, out var type) && type.KnownElementType == KnownElementType.CalendarDateTime)
                {
                    var relativeCalendarIdentity = element as RelativeCalendarElementIdentity;
                    if (relativeCalendarIdentity != null)
                    {
                        set.UnknownRelativeCalendarIdentities.Add(relativeCalendarIdentity);
                        continue;
                    }

                    var datePartIdentity = element as DatePartCalendarElementIdentity;
                    if (datePartIdentity != null)
                    {
                        // With exclusion on, date parts are not listed in any bucket and no
                        // calendar lookup runs; only the flag records that some were seen.
                        if (excludeCalendarDateParts)
                        {
                            set.AreDatePartsExcluded = true;
                        }
                        else
                        {
                            // A date part is unknown when its duration type is not found, or when
                            // it names a parent (non-empty and not "0") whose duration type is not
                            // found. "0" counts the same as no parent, so its lookup is skipped.
                            var durationTypes = await this.calendarInfoProvider.GetDurationTypesAsync(
                                new[] {datePartIdentity.DurationTypeId}).ConfigureAwait(false);
                            if (durationTypes.IsNullOrEmpty() ||
                                (!string.IsNullOrEmpty(datePartIdentity.ParentDurationTypeId) &&
                                 !datePartIdentity.ParentDurationTypeId.EqualsOrdinal("0") &&
                                 (await this.calendarInfoProvider.GetDurationTypesAsync(
                                     new[] {datePartIdentity.ParentDurationTypeId}).ConfigureAwait(false)).IsNullOrEmpty()))
                            {
                                set.UnknownDateParts.Add(datePartIdentity);
                            }
                            else if ((!string.IsNullOrEmpty(datePartIdentity.ParentDurationTypeId) && !datePartIdentity.ParentDurationTypeId.EqualsOrdinal("0")) ||
                                     (await this.calendarElementAccess.GetElementsAsync(new[] { datePartIdentity }, reportDate).ConfigureAwait(false)).Any())
                            {
                                set.UnresolvedDateParts.Add(datePartIdentity);
                            }
                            else
                            {
                                set.UnknownDateParts.Add(datePartIdentity);
                            }
                        }
                    }
                    else
                    {
                        set.UnknownIdentities.Add(element);
                    }
                }
                else
                {
                    set.UnknownIdentities.Add(element);
                }
            }

            return set;
        }

        /// <summary>
        /// Forwards with excludeCalendarDateParts false, so date parts are always checked against
        /// the calendar.
        /// </summary>
        public async Task<FilteredElementIdentitySet> GetFilteredElementIdentitiesAsync(CoordinateProperties properties, DateTime reportDate)
        {
            return await this.GetFilteredElementIdentitiesAsync(properties, reportDate, false).ConfigureAwait(false);
        }

        public async Task<string> GetElementTypeNameAsync(ReportElementType type)
        {
            Throw.IfNull(type, "type");
            var typeResult = await this.elementAccess.GetElementTypesAsync(new[] { type.Id }).ConfigureAwait(false);
            // Only the first returned type is used; when the access returns none, the name already
            // carried by the passed type is returned instead.
            return typeResult.AllResults.FirstOrDefault()?.Name ?? type.Name;
        }


        public async Task<IKeyedResult<ReportElementType, string>> GetElementTypeNamesAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, "elementTypes");
            // Unlike the single-type version there is no fallback: types the access does not
            // return are simply absent from the keyed result.
            var typeResult = await this.elementAccess.GetElementTypesAsync(elementTypes.Select(e => e.Id)).ConfigureAwait(false);
            var result = new KeyedResult<ReportElementType, string>();
            foreach (var type in typeResult.AllResults)
            {
                result.AddItem(type, type.Name);
            }

            return result;
        }

        /// <summary>
        /// Returns the ErrorMessage of the first required set that the criteria do not match, or
        /// null when all match or there are no sets.
        /// </summary>
        public async Task<string> GetMissingRequiredTypeMessageAsync(IReportSheetRequiredTypesResult sheetResult,
            ReportElementCriteria criteria)
        {
            Throw.IfNull(sheetResult, "sheetResult");
            Throw.IfNull(criteria, "criteria");
            IEnumerable<RequiredElementTypeSet> requiredElementTypeSets = sheetResult.RequiredElementTypeSets;
            // Only a null list triggers the lookup from the element access; an empty list from the
            // sheet means nothing is required.
            if (requiredElementTypeSets == null)
            {
                requiredElementTypeSets = await this.elementAccess.GetRequiredElementTypeSetsAsync().ConfigureAwait(false);
            }

            foreach (RequiredElementTypeSet set in requiredElementTypeSets)
            {
                if (!set.HasMatch(criteria))
                {
                    return set.ErrorMessage;
                }
            }

            return null;
        }

        public async Task<IEnumerable<ReportElement>> GetRestrictedElementsAsync(params ReportElementType[] elementTypes)
        {
            // The cast makes this call bind to the IEnumerable overload; with the plain array the
            // params overload would be the better match and would call itself.
            return await this.GetRestrictedElementsAsync((IEnumerable<ReportElementType>) elementTypes).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ReportElement>> GetRestrictedElementsAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, "elementTypes");
            // With rollup on, the root restricted elements are returned instead of the restricted
            // elements themselves.
            if (this.useRestrictedTypeRollup)
            {
                return await this.elementAccess.GetRootRestrictedElementsAsync(elementTypes).ConfigureAwait(false);
            }

            return await this.elementAccess.GetRestrictedElementsAsync(elementTypes).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ReportElementType>> GetFilterOnlyTypesAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, "elementTypes");
            return await this.elementAccess.GetFilterOnlyTypesAsync(elementTypes).ConfigureAwait(false);
        }

        public async Task<bool> IsFilterOnlyAsync(ReportElementIdentity element)
        {
            Throw.IfNull(element, "element");
            // Filter-only is decided by the identity's element type, so every element of one type
            // gets the same answer.
            return await this.elementAccess.IsFilterOnlyAsync(element.ElementType).ConfigureAwait(false);
        }
    }
}
