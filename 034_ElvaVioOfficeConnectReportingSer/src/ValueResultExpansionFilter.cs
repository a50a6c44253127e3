/*
 * Filters the expansion of report elements along one axis down to the combinations that actually
 * occur in a sheet's computed value result, and returns them in the order of the input element
 * sets. SetContext must run first for each sheet: it picks that sheet's main value result, chooses
 * the row or column axis from the part's location, gathers the default elements to add, and clears
 * cached date-part resolutions. ShouldInclude then checks one element combination against the axis
 * coordinates, while GetFilteredExpansionResult matches every coordinate against per-set lookups
 * and sorts the hits. Both normalize identities first, resolving relative calendar elements
 * against the report date and swapping reporting elements for their expanded result elements.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Keeps per-sheet state between calls, so one instance serves one sheet context at a time;
    /// each SetContext call replaces every mutable field.
    /// </summary>
    internal class ValueResultExpansionFilter : IExpansionFilter
    {
        /// <summary>
        /// Sheet results keyed by ResultKey; the dictionary is built on first access in SetContext,
        /// where ToDictionary throws if two results share a key.
        /// </summary>
        private readonly Lazy<Dictionary<Guid, IReportSheetResult<ReportValue?>>> reportResult;
        private readonly IReportElementResultProvider elementResultProvider;
        private readonly ICalendarProvider calendarProvider;
        private readonly DataInstance instance;
        private readonly DateTime reportDate;

        /// <summary>
        /// Main value result of the current sheet; null after SetContext finds no result, in which
        /// case isEmptyResult is true.
        /// </summary>
        private ReportResult<ReportValue?> valueResult;

        /// <summary>
        /// Axis whose coordinates are matched; stays null when the sheet has no result or its
        /// result carries no value processing data.
        /// </summary>
        private int? axisId;
        private bool isEmptyResult;
        /// <summary>
        /// Default elements of types used on the axis but absent from the part's criteria; appended
        /// to every normalized identity set.
        /// </summary>
        private IEnumerable<ReportElementIdentity> includeDefaults;
        /// <summary>
        /// Date-part identities resolved by UpdateElementIdentities; null means not resolved yet,
        /// and only SetContext clears it.
        /// </summary>
        private IEnumerable<CalendarElementIdentity> resolvedIdentitiesForDateParts;
        private readonly CalendarElementResolver calendarElementResolver;

        public ValueResultExpansionFilter(IEnumerable<IReportSheetResult<ReportValue?>> reportResult, ICalendarProvider calendarProvider, IReportElementResultProvider elementResultProvider, DataInstance instance, DateTime reportDate)
        {
            Throw.IfNull(reportResult, nameof(reportResult));
            this.reportResult = new Lazy<Dictionary<Guid, IReportSheetResult<ReportValue?>>>(() => reportResult.ToDictionary(r => r.ResultKey));
            this.calendarProvider = Throw.IfNull(calendarProvider, nameof(calendarProvider));
            this.elementResultProvider = Throw.IfNull(elementResultProvider, nameof(elementResultProvider));
            this.instance = Throw.IfNull(instance, nameof(instance));
            this.reportDate = reportDate;
            calendarElementResolver = new CalendarElementResolver(calendarProvider, calendarProvider);
        }

        /// <summary>
        /// Returns whether the value result has a coordinate on the current axis matching the given
        /// identities after normalization; an empty result answers false without consulting the
        /// axis.
        /// </summary>
        public bool ShouldInclude(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementIdentities));
            }

            if (isEmptyResult)
            {
                return false;
            }

            // axisId.Value relies on SetContext having set an axis for a non-empty result.
            return valueResult.HasCoordinate(axisId.Value, UpdateElementIdentities(elementIdentities));
        }

        /// <summary>
        /// Yields each combination of one element per primary set that matches an axis coordinate,
        /// expressed with the caller's original identities rather than their resolved forms and
        /// ordered by the elements' positions within their sets, first set outermost. Carry-over
        /// elements must also appear in a matching coordinate.
        /// </summary>
        public IEnumerable<IEnumerable<ReportElementIdentity>> GetFilteredExpansionResult(IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets, IEnumerable<ReportElementIdentity> carryOverElements)
        {
            Throw.IfNullOrEmpty(primaryElementSets, nameof(primaryElementSets));

            if (isEmptyResult)
            {
                return Enumerable.Empty<IEnumerable<ReportElementIdentity>>();
            }

            // Coordinates are read now, but the member search runs only when the returned sequence
            // is enumerated, reading valueResult and axisId as they are at that time.
            var expansionAxisCoords = valueResult.GetAxisCoordinates(axisId.Value);

            var primaryMembers = GetExpansionMembers(expansionAxisCoords, primaryElementSets, carryOverElements);
            // With sets [a,b] and [x,y], members sort as (a,x),(a,y),(b,x),(b,y): position in the
            // first set, then each later set in turn.
            var orderedPrimaryMembers = primaryMembers.OrderBy(m => m.GetElementAt(0).Index);
            int index = 0;
            foreach (var primaryElementSet in primaryElementSets.Skip(1))
            {
                // Copying the counter into a loop-local gives each ThenBy key its own slot; the
                // keys run lazily, so capturing index directly would make every key read its final
                // value.
                var elementIndex = ++index;
                orderedPrimaryMembers = orderedPrimaryMembers.ThenBy(m => m.GetElementAt(elementIndex).Index);
            }

            return orderedPrimaryMembers.Select(m => m.Elements.Select(l => l.ElementIdentity));
        }

        /// <summary>
        /// Must be called before ShouldInclude or GetFilteredExpansionResult for each sheet.
        /// </summary>
        public void SetContext(Sheet sheet, ReportPart root)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            // A sheet without an entry leaves tempReportResult null, which the check below treats
            // like a missing main value result.
            reportResult.Value.TryGetValue(sheet.Id, out var tempReportResult);
            if (tempReportResult?.MainValueResult == null)
            {
                valueResult = default;
                isEmptyResult = true;
                axisId = default;
                includeDefaults = default;
                resolvedIdentitiesForDateParts = default;
                return;
            }

            valueResult = tempReportResult.MainValueResult;
            // HasResults false or null also counts as empty, so both filtering methods
            // short-circuit even though valueResult is kept.
            isEmptyResult = valueResult?.HasResults != true;

            // Filter our defaults to the specific type we should always include because they are the default for 
            // a given type used on the other axis, e.x. if "USD Historical" is the default for currencies on the row axis
            // then we should include it here because it wasn't explicitly called out for filtering.
            var valueProcessingData = tempReportResult.ValueProcessingData;
            axisId = default;
            HashSet<ReportElementType> defaultTypesToAdd = null;
            if (valueProcessingData != null)
            {
                // The filter axis is the opposite of axis that was processed, so need to flip them.
                var isFilterRowAxis = root.Location.LocationInfo.TargetIdentity == Locations.Spreadsheet.LocationInfo.RowLocationInfoIdentity;
                // A row target identity selects RowAxisId; any other target identity selects
                // ColumnAxisId.
                axisId = isFilterRowAxis ? valueProcessingData.RowAxisId : valueProcessingData.ColumnAxisId;

                // Find any default types that are used for all element types.
                defaultTypesToAdd = valueResult.GetDefaultTypesUsedOnAxis(axisId.Value)?
                    .Where(t => !root.Criteria.GetElementSet(instance).ContainsType(t))
                    .ToHashSet();
            }

            // A null or empty type set gives no defaults, since the lifted comparison is false for
            // null. The Where runs lazily over the processing data defaults each time
            // includeDefaults is enumerated.
            includeDefaults = defaultTypesToAdd?.Count > 0 ? valueProcessingData.Defaults.Where(d => defaultTypesToAdd.Contains(d.ElementType)) : Enumerable.Empty<ReportElementIdentity>();
            // Cleared so date parts are resolved afresh for this sheet.
            resolvedIdentitiesForDateParts = null;
        }

        /// <summary>
        /// Lazy iterator that normalizes an identity set. Resolved relative calendar identities and
        /// non-relative Time elements count as concrete time; date-part identities are held back
        /// and emitted as resolved calendar identities only when no concrete time was found;
        /// includeDefaults comes last. Example: for {r, p, e}, with r a resolvable relative
        /// identity, p a date part and e another element, it yields r's resolved id and e's result
        /// identity, drops p, then yields the defaults.
        /// </summary>
        private IEnumerable<ReportElementIdentity> UpdateElementIdentities(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            List<DatePartCalendarElementIdentity> dateParts = null;
            var hasNonComponentTime = false;

            foreach (var elementId in elementIdentities)
            {
                if (elementId is RelativeCalendarElementIdentity relative)
                {
                    var resolvedElement = calendarProvider.GetElement(relative, reportDate);
                    if (resolvedElement != null)
                    {
                        hasNonComponentTime = true;
                        yield return resolvedElement.Id;
                    }
                    else
                    {
                        // An unresolved relative identity passes through unchanged and doesn't
                        // count as time.
                        yield return elementId;
                    }
                }
                else if (elementId is DatePartCalendarElementIdentity datePart)
                {
                    // Once concrete time is seen, or a resolution is already cached, date parts
                    // are not collected.
                    if (!hasNonComponentTime && resolvedIdentitiesForDateParts == null)
                    {
                        if (dateParts == null)
                        {
                            dateParts = new List<DatePartCalendarElementIdentity>();
                        }

                        dateParts.Add(datePart);
                    }
                }
                else
                {
                    if (elementId.ElementType.KnownElementType == KnownElementType.Time)
                    {
                        hasNonComponentTime = true;
                    }

                    // If the element id is a reporting element such as time (e.x. |" Day")
                    // it can't be found in the report part results so we need to replace it 
                    // with the expanded result element that was found.
                    yield return GetElementIdentityFromElementResult(elementId);
                }
            }

            if (!hasNonComponentTime)
            {
                // Pre-resolve date parts so we don't always async block when we end up with a ValueResult.HasCoordinates(IEnumerable<ReportElementIdentity>) call.
                if (resolvedIdentitiesForDateParts == null && dateParts != null)
                {
                    // Blocks on the async resolver; the result is cached, so later calls in the
                    // same context reuse it instead of resolving again.
                    resolvedIdentitiesForDateParts = calendarElementResolver.ResolveCalendarIdentitiesAsync(dateParts, reportDate).GetAwaiter().GetResult();
                }

                if (resolvedIdentitiesForDateParts != null)
                {
                    // A cached resolution is appended whenever the set has no concrete time,
                    // whether or not this particular set contained date parts.
                    foreach (var identity in resolvedIdentitiesForDateParts)
                    {
                        yield return identity;
                    }
                }
            }

            // Since we filtered our defaults down to the specific type we should always include
            // because they are the default for a given type used on the other axis, we can include them here.
            foreach (var dflt in includeDefaults)
            {
                yield return dflt;
            }
        }

        /// <summary>
        /// Looks up the element's result node and uses its identity; falls back to the input when
        /// there is no node or its Id isn't a ReportElementIdentity.
        /// </summary>
        private ReportElementIdentity GetElementIdentityFromElementResult(ReportElementIdentity elementId)
        {
            return elementResultProvider.GetNode(elementId)?.Value.Id as ReportElementIdentity ?? elementId;
        }

        /// <summary>
        /// Same per-element normalization as UpdateElementIdentities, without the date-part and
        /// default handling.
        /// </summary>
        private ReportElementIdentity ResolvePrimaryElement(ReportElementIdentity elementId)
        {
            if (elementId is RelativeCalendarElementIdentity relative)
            {
                return calendarProvider.GetElement(relative, reportDate)?.Id ?? elementId;
            }

            return GetElementIdentityFromElementResult(elementId);
        }

        /// <summary>
        /// Builds one lookup per primary set, mapping each resolved unique identifier to the
        /// original elements sharing it, then scans coordinates whose element count equals the
        /// number of sets plus carry-over identifiers. A coordinate matches when each identifier
        /// fills a different empty set slot or is a carry-over identifier, all slots fill and
        /// carry-over hits equal the carry-over count. Example: sets with 3 and 2 distinct ids plus
        /// 1 carry-over id check only 3-element coordinates and stop after 6 matches.
        /// </summary>
        private IEnumerable<ExpansionMember> GetExpansionMembers(IEnumerable<AxisCoordinate> expansionAxisCoords, IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets, IEnumerable<ReportElementIdentity> carryOverElements)
        {
            List<Dictionary<long, List<ElementInfo>>> lookups = new List<Dictionary<long, List<ElementInfo>>>();
            long totalCount = 1;

            // Knock off any primary elements we may be using *AND* any defaults of the same type that were used, since we always include defaults they always match.
            var defaultsSeen = new HashSet<ReportElementType>(valueResult.GetDefaultTypesUsedOnAxis(axisId.Value));
            foreach (var primaryElementSet in primaryElementSets)
            {
                int index = 0;
                Dictionary<long, List<ElementInfo>> lookup = new Dictionary<long, List<ElementInfo>>();
                foreach (var elementIdentity in primaryElementSet)
                {
                    ReportElementIdentity resolvedPrimary = ResolvePrimaryElement(elementIdentity);
                    // Index is the element's position in its set; originals that resolve to the
                    // same identifier share one list, which later marks a duplicate.
                    lookup.GetOrAdd(resolvedPrimary.GetDeterministicUniqueIdentifier(), _ => new List<ElementInfo>()).Add(new ElementInfo(elementIdentity, index++));
                }

                // We can use .First() because we can't have an axis element set without any elements.
                defaultsSeen.Remove(primaryElementSet.First().ElementType);

                // Multiply out what we will need to check.
                totalCount *= lookup.Count;
                lookups.Add(lookup);
            }

            HashSet<long> elementsSeen = new HashSet<long>();
            List<long> carryOverElementSet = new List<long>();

            if (carryOverElements != null)
            {
                // Carry-over elements go through the same normalization, so includeDefaults and
                // any resolved date parts join them as well.
                foreach (var elementIdentity in UpdateElementIdentities(carryOverElements))
                {
                    // Mark any carry over elements as seen so we don't alse check the defaults.
                    defaultsSeen.Remove(elementIdentity.ElementType);
                    carryOverElementSet.Add(elementIdentity.GetDeterministicUniqueIdentifier());
                }
            }

            // Remaining default types, covered by no primary set or carry-over element, must also
            // appear in matching coordinates.
            foreach (var elementIdentity in defaultsSeen.SelectMany(t => valueResult.GetDefaultElements(t)))
            {
                carryOverElementSet.Add(elementIdentity.GetDeterministicUniqueIdentifier());
            }

            var carryOverElementsSet = new EquatableSet<long>(carryOverElementSet);

            int currentCount = 0;
            foreach (var expansionAxisCoord in expansionAxisCoords)
            {
                // The total number of elements we can use.
                if (expansionAxisCoord.ElementCount == lookups.Count + carryOverElementsSet.Count)
                {
                    // One slot per primary set, holding the lookup list of the set member found in
                    // this coordinate.
                    var elements = new List<ElementInfo>[lookups.Count];

                    int defaultsFound = 0;
                    int foundCount = 0;
                    bool duplicatesFound = false;
                    foreach (var expansionUniqueIdentifier in expansionAxisCoord.ElementUniqueIdentifiers)
                    {
                        bool found = false;
                        // Each identifier fills only the first still-empty slot whose lookup
                        // contains it, so one identifier can't satisfy two sets.
                        for (int i = 0; i < lookups.Count; i++)
                        {
                            if (elements[i] != null)
                            {
                                continue;
                            }

                            var lookup = lookups[i];
                            if (lookup.TryGetValue(expansionUniqueIdentifier, out var element))
                            {
                                ++foundCount;
                                elements[i] = element;

                                if (element.Count > 1)
                                {
                                    duplicatesFound = true;
                                }

                                found = true;
                                break;
                            }
                        }

                        // If we don't have the element, check if it's a default that we skipped, if so, we need to count it.
                        if (!found)
                        {
                            if (!carryOverElementsSet.Contains(expansionUniqueIdentifier))
                            {
                                // An identifier matching neither an open slot nor the carry-over
                                // set rules the coordinate out.
                                break;
                            }
                            else
                            {
                                ++defaultsFound;
                            }
                        }
                    }

                    // A coordinate matches only when every set slot is filled and the carry-over
                    // hits equal the carry-over count.
                    if (foundCount == lookups.Count && defaultsFound == carryOverElementsSet.Count)
                    {
                        if (duplicatesFound)
                        {
                            // Several originals behind one resolved id yield one member per
                            // combination of originals, so each caller identity appears in the
                            // result.
                            foreach (var member in elements.CartesianProduct())
                            {
                                yield return new ExpansionMember(member.ToArray());
                            }
                        }
                        else
                        {
                            // Without duplicates the slot lists are used directly, each holding a
                            // single element.
                            yield return new ExpansionMember(elements);
                        }

                        // Counts coordinates rather than members, so duplicate products don't end
                        // the scan early; at totalCount, every distinct combination of resolved
                        // ids has been matched.
                        if (++currentCount == totalCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One matched combination, stored either as one element per set or as the slot lists,
        /// where the first entry of each list stands for its set.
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
                elementLists = elements;
            }

            public ElementInfo GetElementAt(int index)
            {
                if (elements == null)
                {
                    return elementLists[index][0];
                }

                return elements[index];
            }
        }

        /// <summary>
        /// An original primary identity paired with its position in its set, which
        /// GetFilteredExpansionResult sorts by.
        /// </summary>
        private sealed class ElementInfo
        {
            public ReportElementIdentity ElementIdentity { get; }
            public int Index { get; }

            public ElementInfo(ReportElementIdentity elementIdentity, int index)
            {
                ElementIdentity = elementIdentity;
                Index = index;
            }
        }
    }

}
