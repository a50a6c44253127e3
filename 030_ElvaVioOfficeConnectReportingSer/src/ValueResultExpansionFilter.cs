using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    // This class assumes a standard pattern of Column expansion. Row expansion behaves a bit differently due to the
    // fact that row items are assigned initially when the value is first fetched, and column items are inserted when
    // expanding columns. That means that row items are static after the initial fetch.
    // This is also dependent on being able to map added axis coordinates to their original paths, which is quite
    // easy due to the order of element expansion, but probably isn't strictly guaranteed, since its not clear how
    // independent sheet results are supposed to be from each other.
    internal class ValueResultExpansionFilter : IExpansionFilter
    {
        /// <summary>
        /// Built on first use from the constructor's sequence, keyed by ResultKey; duplicate keys
        /// make ToDictionary throw at that first use, not during construction.
        /// </summary>
        private readonly Lazy<Dictionary<Guid, IReportSheetResult>> reportResult;
        private readonly IReportElementResultProvider elementResultProvider;
        private readonly ICalendarProvider calendarProvider;
        private readonly DataInstance instance;
        private readonly DateTime reportDate;
        /// <summary>
        /// Set only by SetContext, so ShouldInclude and GetFilteredExpansionResult must be called
        /// after it for the current sheet.
        /// </summary>
        private ReportValueResult valueResult;
        private int? axisId;
        private bool isEmptyResult;

        private IEnumerable<ReportElementIdentity> includeDefaults;
        /// <summary>
        /// Cache of resolved date-part identities; SetContext clears it, so it is computed at most
        /// once per context.
        /// </summary>
        private IEnumerable<CalendarElementIdentity> resolvedIdentitiesForDateParts;

        public ValueResultExpansionFilter(
            IEnumerable<IReportSheetResult> reportResult,
            ICalendarProvider calendarProvider,
            IReportElementResultProvider elementResultProvider,
            DataInstance instance,
            DateTime reportDate)
        {
            if (reportResult == null) { throw new ArgumentNullException(nameof(reportResult)); }
            if (calendarProvider == null) { throw new ArgumentNullException(nameof(calendarProvider)); }
            if (elementResultProvider == null) { throw new ArgumentNullException(nameof(elementResultProvider)); }
            if (instance == null) { throw new ArgumentNullException(nameof(instance)); }
            
            // Deferred so the enumeration runs only once, on the first SetContext call.
            this.reportResult = new Lazy<Dictionary<Guid, IReportSheetResult>>(() => reportResult.ToDictionary(r => r.ResultKey));
            this.calendarProvider = calendarProvider;
            this.elementResultProvider = elementResultProvider;
            this.instance = instance;
            this.reportDate = reportDate;
        }

        public bool ShouldInclude(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException(@"Value can't be null or empty.", nameof(elementIdentities));
            }

            // An empty result holds no coordinates, so nothing is included and axisId is never
            // read.
            if (isEmptyResult)
            {
                return false;
            }

            var elementIds = UpdateElementIdentities(elementIdentities);
            // axisId is set only when ValueProcessingData exists; a non-empty result without it
            // throws here on .Value.
            return valueResult.HasCoordinate(axisId.Value, elementIds);
        }

        public IEnumerable<IEnumerable<ReportElementIdentity>> GetFilteredExpansionResult(IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets, IEnumerable<ReportElementIdentity> carryOverElements)
        {
            // Ordering below reads element 0 of every member, so at least one primary set is
            // required.
            Throw.IfNullOrEmpty(primaryElementSets, nameof(primaryElementSets));
            if (isEmptyResult)
            {
                return Enumerable.Empty<IEnumerable<ReportElementIdentity>>();
            }

            var expansionAxisCoords = valueResult.GetAxisCoordinates(axisId.Value);
            var expansionMembers = GetExpansionMembers(expansionAxisCoords, primaryElementSets, carryOverElements);
            
            // We want to try to build the final expansion in a consistent order that matches the incoming expansion order.
            var orderedResults = expansionMembers.OrderBy(m => m.GetElementAt(0).Index);
            // Each ThenBy lambda captures its own elementIndex copy; capturing index directly
            // would make every key read the final value, since ordering runs lazily.
            var index = 0;
            foreach (var set in primaryElementSets.Skip(1))
            {
                var elementIndex = ++index;
                orderedResults = orderedResults.ThenBy(m => m.GetElementAt(elementIndex).Index);
            }

            // Returns the caller's original identities, not the resolved ones used for matching.
            return orderedResults.Select(m => m.Elements.Select(l => l.ElementIdentity));
        }
        
        public void SetContext(Sheet sheet, ReportPart root)
        {
            if (sheet == null) { throw new ArgumentNullException(nameof(sheet)); }
            if (root == null) { throw new ArgumentNullException(nameof(root)); }

            // A sheet without results leaves result null, which takes the empty branch below.
            reportResult.Value.TryGetValue(sheet.Id, out var result);
            if (result?.MainValueResult == null)
            {
                valueResult = null;
                isEmptyResult = true;
                includeDefaults = null;
                resolvedIdentitiesForDateParts = null;
                axisId = null;
                return;
            }
            
            valueResult = result.MainValueResult;
            // Non-empty only when HasResults is true.
            isEmptyResult = valueResult?.HasResults != true;
            
            var valueProcessingData = result.ValueProcessingData;
            axisId = null;
            HashSet<ReportElementType> defaultTypesToAdd = null;
            if (valueProcessingData is not null)
            {
                var isRow = root.Location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity;
                axisId = isRow ? valueProcessingData.RowAxisId : valueProcessingData.ColumnAxisId;
                var reportAxisTypes = valueResult.GetDefaultTypesUsedOnAxis(axisId.Value);
                // This is a bit odd, but the set of types that the value result returns for an axis represents all the
                // element types that are represented by the result set, i.e. it is based on what is actually found in
                // the requested element values. The presence of a type means that we can't add a default element for
                // that type as the value result is not guaranteed to have values paired with that element. Anything
                // missing though can be inserted artificially, and we will later apply criteria to filter appropriately
                // if any of the now added elements should not be present.
                defaultTypesToAdd = reportAxisTypes?.Where(t => !root.Criteria.GetElementSet(instance).ContainsType(t)).ToHashSet();
            }
            
            // When valueProcessingData is null, defaultTypesToAdd stays null, so the Defaults
            // access here is never reached.
            includeDefaults = defaultTypesToAdd?.Count > 0
                ? valueProcessingData.Defaults.Where(d => defaultTypesToAdd.Contains(d.ElementType))
                : Enumerable.Empty<ReportElementIdentity>();
            
            // Date parts must be resolved again for the new sheet and report context.
            resolvedIdentitiesForDateParts = null;
        }

        /// <summary>
        /// Lazily maps the incoming identities to the identities used in the value result, then
        /// appends date parts and defaults; it writes the date-part cache as a side effect.
        /// </summary>
        private IEnumerable<ReportElementIdentity> UpdateElementIdentities(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            List<DatePartCalendarElementIdentity> dateParts = null;
            var hasNonComponentTime = false;
            // Order matters: date parts seen after a relative or time-unit element are not
            // collected, and once any such element appears the date-part output is suppressed
            // entirely.
            foreach (var elementId in elementIdentities)
            {
                switch (elementId)
                {
                    case RelativeCalendarElementIdentity relativeCalendarElementIdentity:
                    {
                        // Handle any relative columns, as those generally need to be resolved to absolute.
                        var matchingElement = calendarProvider.GetElement(relativeCalendarElementIdentity, reportDate);
                        if (matchingElement != null)
                        {
                            // A resolved relative element counts as real time, so any date parts
                            // are then dropped.
                            hasNonComponentTime = true;
                            yield return matchingElement.Id;
                        }
                        else
                        {
                            yield return elementId;
                        }

                        break;
                    }
                    case DatePartCalendarElementIdentity datePartCalendarElementIdentity:
                    {
                        // Date parts yield nothing themselves; they are gathered only while the
                        // cache is empty.
                        if (!hasNonComponentTime && resolvedIdentitiesForDateParts == null)
                        {
                            dateParts ??= new List<DatePartCalendarElementIdentity>();
                            dateParts.Add(datePartCalendarElementIdentity);
                        }

                        break;
                    }
                    // Anything from the core rows/columns section need to be resolved though the element results to get consistency.
                    // Root isn't special since its not included in the actual value result (which generated initially from the requests).
                    default:
                    {
                        if (elementId.ElementType.KnownElementType == KnownElementType.TimeUnit)
                        {
                            hasNonComponentTime = true;
                        }
                        
                        yield return GetElementIdentityFromElementResult(elementId);
                        break;
                    }
                }
            }

            // If we only have date parts and need to be able to resolve them, we do a separate expansion that pulls specific element identities
            // from those date parts.
            // If we had non-data parts or date parts didn't resolve, we don't get anything from that.
            if (!hasNonComponentTime)
            {
                if (resolvedIdentitiesForDateParts == null && dateParts != null)
                {
                    // The resolution is cached for the rest of the context, so later calls return
                    // the same identities even when their date parts differ.
                    resolvedIdentitiesForDateParts = CalendarElementResolver.ResolveCalendarIdentities(calendarProvider, dateParts, reportDate);
                }

                if (resolvedIdentitiesForDateParts != null)
                {
                    foreach (var elementId in resolvedIdentitiesForDateParts)
                    {
                        yield return elementId;
                    }                    
                }
            }

            // Appended to every set so coordinates that carry the default element for missing
            // types still match.
            foreach (var included in includeDefaults)
            {
                yield return included; // defaults are already expanded element results.
            }
        }

        /// <summary>
        /// Falls back to the identity passed in when the provider has no node or the node's id is
        /// not a ReportElementIdentity.
        /// </summary>
        private ReportElementIdentity GetElementIdentityFromElementResult(ReportElementIdentity elementId)
        {
            var resolvedElements = elementResultProvider.GetNode(elementId)?.Value.Id as ReportElementIdentity;
            if (resolvedElements == null)
            {
                return elementId;
            }

            return resolvedElements;
        }

        private ReportElementIdentity ResolvePrimaryElement(ReportElementIdentity elementId)
        {
            // Handle any relative columns, as those generally need to be resolved to absolute.
            if (elementId is RelativeCalendarElementIdentity rce)
            {
                return calendarProvider.GetElement(rce, reportDate)?.Id ?? elementId;
            }
            
            // Anything from the core rows/columns section need to be resolved though the element results to get consistency.
            return GetElementIdentityFromElementResult(elementId);
        }
        
        /// <summary>
        /// One expansion result: either one element per primary set, or per set a list of
        /// candidates where the first entry stands for the set.
        /// </summary>
        private sealed class ExpansionMember
        {
            private readonly ElementInfo[] elements;
            private readonly List<ElementInfo>[] elementLists;
            public IEnumerable<ElementInfo> Elements => elements ?? elementLists.Select(l => l[0]);

            public ExpansionMember(ElementInfo[] elements)
            {
                this.elements = elements;
            }

            public ExpansionMember(List<ElementInfo>[] elements)
            {
                this.elementLists = elements;
            }

            public ElementInfo GetElementAt(int index) => elements == null ? elementLists[index][0] : elements[index];
        }

        private sealed class ElementInfo
        {
            public ReportElementIdentity ElementIdentity { get; }
            public int Index { get; }

            public ElementInfo(ReportElementIdentity elementIdentity, int index)
            {
                this.ElementIdentity = elementIdentity;
                this.Index = index;
            }
        }

        /// <summary>
        /// Streams members whose axis coordinate contains exactly one element from each primary set
        /// plus all carry-over ids and nothing else.
        /// </summary>
        private IEnumerable<ExpansionMember> GetExpansionMembers(IEnumerable<AxisCoordinate> expansionAxisCoords, IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets, IEnumerable<ReportElementIdentity> carryOverElements)
        {
            var lookups = new List<Dictionary<long, List<ElementInfo>>>();
            // Upper bound on distinct matches; for example, sets with 3 and 4 unique ids give 12,
            // after which the scan stops.
            long totalCount = 1;
            var defaultsNeeded = new HashSet<ReportElementType>(valueResult.GetDefaultTypesUsedOnAxis(axisId.Value));
            // 1. Build per-element set lookup
            foreach (var elementIdentities in primaryElementSets)
            {
                var index = 0;
                var lookup = new Dictionary<long, List<ElementInfo>>();
                foreach (var elementId in elementIdentities)
                {
                    var resolvedElement = ResolvePrimaryElement(elementId);
                    // There can be multiple identities per unique identifier
                    lookup.GetOrAdd(resolvedElement.GetDeterministicUniqueIdentifier(), _ => new List<ElementInfo>()).Add(new ElementInfo(elementId, index++));
                }
                
                // Regardless of how many elements (or complexity) in this list, each list needs some entities to combine.
                // Theoretically you can have multiple elements of the same type, but if any are of the same type as the default,
                // then the eventual axis path will be satisfied by any coordinate that matches the base default.
                defaultsNeeded.Remove(elementIdentities.First().ElementType);
                totalCount *= lookup.Count;

                lookups.Add(lookup);
            }
            
            // 2. Build carry over unique identifiers
            var carryOverElementsSet = new List<long>();
            if (carryOverElements is not null)
            {
                    foreach (var elementId in UpdateElementIdentities(carryOverElements))
                    {
                        defaultsNeeded.Remove(elementId.ElementType);
                        carryOverElementsSet.Add(elementId.GetDeterministicUniqueIdentifier());
                    }
            }
            
            // Types still not covered by a primary set or carry-over must match the result's
            // default elements.
            foreach (var elementId in defaultsNeeded.SelectMany(t => valueResult.GetDefaultElements(t)))
            {
                carryOverElementsSet.Add(elementId.GetDeterministicUniqueIdentifier());
            }
            // Duplicate ids collapse here, so the count reflects unique carry-over ids.
            var carryOverElementsSetCount = new EquatableSet<long>(carryOverElementsSet);
            
            // 3. Find all the paths that we can match up to axis coords.
            // Note that this currently assumes paths insertion ordering for index matching. This seems to always be the case in practice.
            var currentCount = 0;
            foreach (var elementInfo in expansionAxisCoords)
            {
                // A length check comes first so partial or longer paths are skipped cheaply.
                if (elementInfo.ElementCount != lookups.Count + carryOverElementsSetCount.Count)
                {
                    continue;
                }

                var matches = new List<ElementInfo>[lookups.Count];
                var carryOverMatches = 0;
                var initialMatches = 0;
                var restHasResults = false;
                foreach (var coord in elementInfo.ElementUniqueIdentifiers)
                {
                    var unmatched = true;
                    for (var i = 0; i < lookups.Count; i++)
                    {
                        // Each primary set can be claimed by only one coordinate id.
                        if (matches[i] != null)
                        {
                            continue;
                        }

                        if (!lookups[i].TryGetValue(coord, out var resolvedPath))
                        {
                            continue;
                        }

                        initialMatches++;
                        matches[i] = resolvedPath;
                        if (resolvedPath.Count > 0)
                        {
                            restHasResults = true;
                        }

                        unmatched = false;
                        break;
                    }

                    if (!unmatched)
                    {
                        continue;
                    }

                    // An id that belongs to neither a set nor the carry-overs rules out the whole
                    // coordinate.
                    if (!carryOverElementsSetCount.Contains(coord))
                    {
                        break;
                    }

                    carryOverMatches++;
                }

                // All sets and all carry-over ids must be matched exactly once.
                if (initialMatches != lookups.Count || carryOverMatches != carryOverElementsSetCount.Count)
                {
                    continue;
                }

                if (restHasResults)
                {
                    foreach (var combinedSets in LinqExtensions.CartesianProduct(matches))
                    {
                        yield return new ExpansionMember(combinedSets.ToArray());
                    }
                }
                else // no cartesian product to do, just grab one element from each list
                {
                    yield return new ExpansionMember(matches);
                }

                // Only counted matches advance toward totalCount.
                if (++currentCount == totalCount)
                {
                    break;
                }
            }
        }
    }
}
