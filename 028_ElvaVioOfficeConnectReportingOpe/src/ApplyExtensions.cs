/*
 * Turns a selection of report element identities into the input of an apply action, either
 * directly or as a group apply that adds the selection as children of, or siblings under, a parent
 * element. Every path ends in the private ToApplyActionInput, which calls ToApplyActionInputCore.
 * There, FindFirstNodeAndParent creates the ApplyActionInput and records the first selected node
 * and its parent, and ToEntityIdentityInfo then resolves each identity through the element and
 * calendar services into EntityIdentityInfo entries. That ApplyActionInput is shared state: its
 * flags and counters (time element, multiple parents, group, non-selectable and per-coordinate
 * counts) change while the entries are built and enumerated. Its first parent must therefore be
 * set before the entries are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal static class ApplyExtensions
    {
        #region Public

        /// <summary>
        /// Entry point for a plain apply. It keeps every selected EntityIdentity, whether or not it
        /// can group, by passing onlyAddApplicableItems as false, and it copies the given locations
        /// into the result.
        /// </summary>
        public static async Task<ApplyActionInput> ToApplyActionInput(
            this IEnumerable<Identity> data,
            IEnumerable<ILocationInfo> locations,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DataInstance dataInstance)
        {
            return await ToApplyActionInput(data, locations, false, reportDate, areDatesRelativeByDefault, elementAccess, calendarElementAccess, dataInstance).ConfigureAwait(false);
        }

        #endregion Public

        #region Internal

        /// <summary>
        /// Builds the input for a group apply. Returns null when nothing is selected or when the
        /// apply type is neither children nor siblings. dataInstance is not checked here;
        /// ToApplyActionInput checks it later.
        /// </summary>
        internal static async Task<ReportGroupInputToAction> ToReportGroupApplyActionInput(
            this ReportGroupApplyInput serviceInput,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DataInstance dataInstance)
        {
            Throw.IfNull(serviceInput, nameof(serviceInput));
            Throw.IfNull(elementAccess, nameof(elementAccess));
            Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));

            if (serviceInput.SelectedElements.IsNullOrEmpty())
            {
                return null;
            }

            // In both modes, only the first selected element decides which parent is used.
            switch (serviceInput.GroupApplyType)
            {
                case ReportGroupApplyType.AddSelectionAsChildren:
                {
                    return await ProcessImmediateChildren(serviceInput, reportDate, elementAccess, calendarElementAccess, dataInstance, areDatesRelativeByDefault).ConfigureAwait(false);
                }
                case ReportGroupApplyType.AddSelectionAsSiblings:
                {
                    return await ProcessSiblings(serviceInput, elementAccess, calendarElementAccess, dataInstance, reportDate, areDatesRelativeByDefault).ConfigureAwait(false);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shared core of every apply path. When onlyAddApplicableItems is true, only
        /// ReportElementIdentity values whose element type can group are kept; otherwise every
        /// EntityIdentity passes. Identities of any other type are dropped by OfType.
        /// </summary>
        internal static async Task<ApplyActionInput> ToApplyActionInputCore(
            this IEnumerable<Identity> elements,
            bool onlyAddApplicableItems,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DataInstance dataInstance
        )
        {
            // Must run first. It creates the result and sets FirstParent, which ToIdentityInfo
            // compares against when it sets MultipleParents. A null or empty sequence gives a
            // result with no first identity.
            var result = await elements.FindFirstNodeAndParent(reportDate, elementAccess, dataInstance).ConfigureAwait(false);
            if (elements != null)
            {
                // Most of the returned sequence is lazy, so the counters on result change only
                // while the foreach below enumerates it, once.
                var entityIdentityInfoList = await (from e in elements
                                                    where CanApplyAsGroupMember(e) || !onlyAddApplicableItems
                                                    select e)
                                                        .OfType<EntityIdentity>()
                                                        .ToEntityIdentityInfo(result, elementAccess, calendarElementAccess, reportDate, areDatesRelativeByDefault)
                                                        .ConfigureAwait(false);

                foreach (var entityIdentityInfo in entityIdentityInfoList)
                {
                    result.EntityIdentityInfoList.Add(entityIdentityInfo);
                }
            }

            // Counts every entry, including the non-selectable placeholders for identities the
            // element service did not return.
            result.TotalCount = result.EntityIdentityInfoList.Count;
            var isTimeElement = result.EntityIdentityInfoList.Any(e => !e.CanGroup);
            // Or-ing rather than assigning keeps a true already set by ToEntityIdentityInfo for
            // calendar identities, even when every entry can group.
            result.IsTimeElement |= isTimeElement;
            return result;
        }

        /// <summary>
        /// True only for a ReportElementIdentity whose element type can group; null and every other
        /// identity type give false.
        /// </summary>
        internal static bool CanApplyAsGroupMember(this Identity entityIdentity)
        {
            var identity = entityIdentity as ReportElementIdentity;
            return identity != null && identity.ElementType.CanGroup;
        }

        #endregion Internal

        #region Private

        /// <summary>
        /// Checks the services, builds the core input, and then replaces its locations with the
        /// given ones. The result is marked as not being a sub-action of a group apply.
        /// </summary>
        private static async Task<ApplyActionInput> ToApplyActionInput(
            IEnumerable<Identity> data,
            IEnumerable<ILocationInfo> locations,
            bool onlyAddApplicableItems,
            DateTime reportDate,
            bool areDatesRelativeByDefault,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DataInstance dataInstance
        )
        {
            Throw.IfNull(elementAccess, nameof(elementAccess));
            Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));
            Throw.IfNull(dataInstance, nameof(dataInstance));

            var result = await data.ToApplyActionInputCore(onlyAddApplicableItems, reportDate, areDatesRelativeByDefault, elementAccess, calendarElementAccess, dataInstance).ConfigureAwait(false);

            // Clearing first means only the caller's locations remain, so TotalLocationCount
            // matches the locations passed in.
            result.Locations.Clear();
            result.Locations.AddRange(locations);

            result.TotalLocationCount = result.Locations.Count;
            result.IsReportGroupApplySubAction = false;

            return result;
        }

        /// <summary>
        /// Children navigation on the first identity returns that identity's own node. Parent
        /// navigation returns the same node with its parent attached, and that parent becomes
        /// FirstParent. Example: selecting [Q1, Q2] under Year records Q1 as FirstSelectedIdentity
        /// and Year as FirstParent.
        /// </summary>
        private static async Task<ApplyActionInput> FindFirstNodeAndParent(this IEnumerable<Identity> data, DateTime reportDate, IReportElementAccess elementAccess, DataInstance dataInstance)
        {
            var result = new ApplyActionInput { ReportDate = reportDate, Instance = dataInstance };

            // Null or empty data leaves FirstSelectedIdentity, FirstSelectedNode and FirstParent
            // unset.
            if (data.IsNullOrEmpty())
            {
                return result;
            }

            result.FirstSelectedIdentity = data.First();

            var elementAccessResults = await elementAccess.GetElementsAsync(ElementNavigationOptions.Children, result.FirstSelectedIdentity).ConfigureAwait(false);
            result.FirstSelectedNode = elementAccessResults.FirstOrDefault()?.Element;

            var parentAccessResults = await elementAccess.GetElementsAsync(ElementNavigationOptions.Parent, result.FirstSelectedIdentity).ConfigureAwait(false);
            // When the service returns no result, FirstParent stays null. ToIdentityInfo then sets
            // MultipleParents for any element that has a parent.
            result.FirstParent = parentAccessResults.FirstOrDefault()?.Element.Parent;

            return result;
        }

        /// <summary>
        /// Children mode. The first selected element is the parent, and its direct ReportElement
        /// children become the apply items. Because onlyAddApplicableItems is true, children whose
        /// element type cannot group are left out, and no elements are reported as disabled.
        /// </summary>
        private static async Task<ReportGroupInputToAction> ProcessImmediateChildren(
                ReportGroupApplyInput serviceInput,
                DateTime reportDate,
                IReportElementAccess elementAccess,
                ICalendarElementAccessAsync calendarElementAccess,
                DataInstance dataInstance,
                bool areDatesRelativeByDefault)
        {
            // Get the full hierarchical list of parents and children.
            var elementAccessResults = await elementAccess.GetElementsAsync(ElementNavigationOptions.Children, serviceInput.SelectedElements.First()).ConfigureAwait(false);
            // Children navigation returns the selected node with its children attached. The
            // service must return at least one result, since .Element is read directly from
            // FirstOrDefault().
            var parent = elementAccessResults.FirstOrDefault().Element;

            // The parent identity reported back is the first selected identity, resolved below to
            // its calendar identity when it is one.
            var parentIdentity = serviceInput.SelectedElements.First();

            // For calendar elements only, the first identity we use to get report elements is a placeholder identity,
            // therefore, we have to ask the service for the real identity of the calendar element.
            if (parentIdentity is ReportElementIdentity identity)
            {
                parentIdentity = await ToElementIdentity(identity, calendarElementAccess, reportDate, areDatesRelativeByDefault).ConfigureAwait(false);
            }

            // Fetch the entity identities for the selected child grand-children that are under the parent
            // element.
            var selectedChildren = parent.Children.Select(c => c.Value).OfType<ReportElement>().Select(e => e.Id);

            // The items are the parent's children, not the selection itself, so the selected
            // locations are paired with every groupable child.
            var inputResult = await ToApplyActionInput(selectedChildren, serviceInput.SelectedLocations, true, reportDate, areDatesRelativeByDefault, elementAccess, calendarElementAccess, dataInstance).ConfigureAwait(false);

            // In this mode the disabled list is always empty, and the total count is the number of
            // child entries.
            return new ReportGroupInputToAction(serviceInput, parentIdentity, inputResult.EntityIdentityInfoList, Enumerable.Empty<EntityIdentityInfo>(), inputResult.EntityIdentityInfoList.Count, inputResult.MultipleParents, inputResult);
        }

        /// <summary>
        /// Siblings mode. The method finds the parent of the first selected element and fetches all
        /// of that parent's children. The selection becomes the apply items, and the unselected
        /// children are returned as disabled elements.
        /// </summary>
        private static async Task<ReportGroupInputToAction> ProcessSiblings(
            ReportGroupApplyInput serviceInput,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DataInstance dataInstance,
            DateTime reportDate,
            bool areDatesRelativeByDefault)
        {
            // Get information about the selected children's immediate parent
            var elementAccessResults = await elementAccess.GetElementsAsync(ElementNavigationOptions.Parent, serviceInput.SelectedElements.First()).ConfigureAwait(false);
            // Parent navigation returns the selected node with its parent attached. At least one
            // result and a non-null parent are needed here.
            var selectedChildElement = elementAccessResults.FirstOrDefault();
            var child = selectedChildElement.Element;
            var parent = child.Parent;

            var parentIdentity = parent.Value.Id;

            // For calendar elements only, the first identity we use to get report elements is a placeholder identity,
            // therefore, we have to ask the service for the real identity of the calendar element.
            if (parentIdentity is ReportElementIdentity identity)
            {
                parentIdentity = await ToElementIdentity(identity, calendarElementAccess, reportDate, areDatesRelativeByDefault).ConfigureAwait(false);
            }

            // Find the parent element and all children
            var elementAccessResults_Parent = await elementAccess.GetElementsAsync(ElementNavigationOptions.Children, parentIdentity).ConfigureAwait(false);
            // The children are fetched again from the resolved parent identity, so for calendar
            // parents the child list comes from the resolved identity.
            var splitParent = elementAccessResults_Parent.FirstOrDefault();

            // Fetch the entity identities for the selected children that are under the parent element
            var selectedChildren = splitParent.Element.Children.Select(c => c.Value.Id);
            // SortBy is given the parent's child ids in tree order. Its result, not the raw
            // selection, is what gets applied and what Except removes below.
            var selectedElements = serviceInput.SelectedElements.SortBy(splitParent.Element.Children.Select(c => c.Value.Id));
            // Disabled elements are the parent's children that are not selected, and Except also
            // drops duplicates. Only ReportElementIdentity values are kept. A fresh
            // ApplyActionInput absorbs their counters and flags, so they don't change the returned
            // input. Example: children [A, B, C, D] with B and D selected give disabled [A, C].
            var disabledElementsNames = await (from id in selectedChildren.Except(selectedElements)
                                               where id is ReportElementIdentity
                                               select id)
                                                .OfType<ReportElementIdentity>()
                                                .ToEntityIdentityInfo(new ApplyActionInput(), elementAccess, calendarElementAccess, reportDate, areDatesRelativeByDefault)
                                                .ConfigureAwait(false);

            // ToList enumerates the lazy mapping once, so it is not rerun each time the disabled
            // list is read.
            var disabledElements = disabledElementsNames.ToList();

            // Unlike children mode, onlyAddApplicableItems is false, so selected siblings that
            // cannot group are still applied.
            var inputResult = await ToApplyActionInput(selectedElements, serviceInput.SelectedLocations, false, reportDate, areDatesRelativeByDefault, elementAccess, calendarElementAccess, dataInstance).ConfigureAwait(false);

            // The as cast gives a null parent identity when the resolved identity is not an
            // EntityIdentity.
            return new ReportGroupInputToAction(serviceInput, parentIdentity as EntityIdentity, inputResult.EntityIdentityInfoList, disabledElements, inputResult.EntityIdentityInfoList.Count, inputResult.MultipleParents, inputResult);
        }

        /// <summary>
        /// Resolves identities into entries and updates result along the way. Calendar entries come
        /// first, in the calendar service's order, followed by all other identities in input order.
        /// Example: input [A, Cal, B] yields entries for [Cal, A, B]. Relative calendar entries are
        /// mapped at once; the rest are mapped and counted only when the returned sequence is
        /// enumerated.
        /// </summary>
        private static async Task<IEnumerable<EntityIdentityInfo>> ToEntityIdentityInfo(
            this IEnumerable<EntityIdentity> entityIdentities,
            ApplyActionInput result,
            IReportElementAccess elementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            DateTime reportDate,
            bool areDatesRelativeByDefault
            )
        {
            IEnumerable<EntityIdentityInfo> entityIdentityInfoList = Enumerable.Empty<EntityIdentityInfo>();

            var calendarElementIdentities = new List<CalendarElementIdentity>();
            var nonCalendarElementIdentities = new List<EntityIdentity>();

            foreach (var entityIdentity in entityIdentities)
            {
                // A calendar identity marks the result as a time element before it is resolved. A
                // reporting calendar element type identity does the same, but it is resolved
                // through the element tree with the non-calendar identities.
                if (entityIdentity is CalendarElementIdentity identity)
                {
                    result.IsTimeElement = true;
                    calendarElementIdentities.Add(identity);
                }
                else if (entityIdentity is ReportingCalendarElementTypeIdentity)
                {
                    result.IsTimeElement = true;
                    nonCalendarElementIdentities.Add(entityIdentity);
                }
                else
                {
                    nonCalendarElementIdentities.Add(entityIdentity);
                }
            }

            EntityIdentityInfo FromCalendarToIdentityInfo(ReportCalendarElement e) => ToEntityIdentityInfoMapping(e.Name, e.Id);

            if (calendarElementIdentities.Count > 0)
            {
                var calendarElements = await calendarElementAccess.GetElementsAsync(calendarElementIdentities, reportDate).ConfigureAwait(false);

                if (areDatesRelativeByDefault)
                {
                    // The calendar elements are materialized because they are both sent to the
                    // relative-identity call and looped over below.
                    var calendarElementsList = calendarElements.ToList();

                    // Other clients (such as pane) create relative dates by default. If the client has requested that we do the same thing, we need to make the
                    // calendar elements relative by getting the relative versions of them.
                    var keyAccessResult = await calendarElementAccess.GetRelativeElementIdentitiesAsync(calendarElementsList, reportDate).ConfigureAwait(false);

                    foreach (var calendarElement in calendarElementsList)
                    {
                        // An element with no relative identity is dropped, so relative mode can
                        // return fewer entries than there were calendar identities. Each entry
                        // keeps the element's name but carries the relative identity.
                        if (keyAccessResult.TryGetResult(calendarElement.Id, out CalendarElementIdentity relativeIdentity))
                        {
                            entityIdentityInfoList = entityIdentityInfoList.Append(ToEntityIdentityInfoMapping(calendarElement.Name, relativeIdentity));
                        }
                    }
                }
                else
                {
                    // Non-relative mode keeps each calendar element's own identity. This Select is
                    // lazy, so its counters change only on enumeration.
                    entityIdentityInfoList = entityIdentityInfoList.Concat(calendarElements.Select(FromCalendarToIdentityInfo));
                }
            }

            if (nonCalendarElementIdentities.Count > 0)
            {
                // A single batched Parent navigation covers all non-calendar identities. Each
                // result's Element is the node for a requested identity, with its parent attached.
                var parentResults = await elementAccess.GetElementsAsync(ElementNavigationOptions.Parent, nonCalendarElementIdentities).ConfigureAwait(false);
                entityIdentityInfoList = entityIdentityInfoList.Concat(ToIdentityInfo(parentResults));
            }

            return entityIdentityInfoList;

            // A lazy iterator. It builds the lookup and updates result only when enumerated, and
            // it yields exactly one entry per non-calendar identity, in input order, whether or
            // not the service returned that identity.
            IEnumerable<EntityIdentityInfo> ToIdentityInfo(IEnumerable<ElementAccessResult> parentResults)
            {
                // Keyed by each node's own identity. ToDictionary throws if two results share an
                // identity.
                var parentDictionary = parentResults.ToDictionary(r => r.Element.Value.Id, r => r);

                foreach (var id in nonCalendarElementIdentities)
                {
                    // A missing id leaves child null, which falls through to the non-selectable
                    // placeholder at the end.
                    parentDictionary.TryGetValue(id, out var child);

                    var mayBeParent = child?.Element;

                    if (mayBeParent != null)
                    {
                        // The element's parent is compared with FirstParent. Any element under a
                        // different parent, or a parent present on only one side, sets
                        // MultipleParents. Example: FirstParent is Year 2020 and an element sits
                        // under Year 2021, so the flag is set.
                        if (mayBeParent.Parent?.Value.Id != result.FirstParent?.Value.Id)
                        {
                            result.MultipleParents = true;
                        }

                        var calendarElement = mayBeParent.Value;

                        // Only plain report elements get an identity and a selectable entry.
                        // Groups are selectable only when they can be added to the report. Any
                        // other node value becomes a non-selectable placeholder.
                        switch (calendarElement)
                        {
                            case ReportElement report:
                                yield return ToEntityIdentityInfoMapping(report.Name, report.Id);
                                break;
                            // Group entries carry no Identity and leave the per-coordinate
                            // counters unchanged. GroupElementCount counts every group, and groups
                            // that can't be added also count as non-selectable.
                            case ReportElementGroup groupElement:
                                result.GroupElementCount++;
                                var groupInfo = new EntityIdentityInfo
                                {
                                    Name = groupElement.Name,
                                    IsSelectable = groupElement.CanAddToTheReport,
                                    IsGroup = true,
                                    PreventMultiplePerCoordinate = false
                                };
                                if (!groupElement.CanAddToTheReport)
                                {
                                    result.NonSelectableItemCount++;
                                }
                                yield return groupInfo;
                                break;
                            default:
                                result.NonSelectableItemCount++;
                                yield return new EntityIdentityInfo { IsSelectable = false };
                                break;
                        }
                    }
                    else
                    {
                        // The service returned nothing for this identity.
                        result.NonSelectableItemCount++;
                        yield return new EntityIdentityInfo { IsSelectable = false, IsGroup = false };
                    }
                }
            }

            // Builds a selectable entry and counts it. Each call increments exactly one of
            // PreventMultiplePerCoordinateCount and AllowMultiplePerCoordinateCount. An element
            // type that cannot group also sets IsTimeElement.
            EntityIdentityInfo ToEntityIdentityInfoMapping(string elementName, ReportElementIdentity reportElementIdentity)
            {
                var entityIdentityInfo = new EntityIdentityInfo
                {
                    Name = elementName,
                    Identity = reportElementIdentity,
                    IsSelectable = true,
                    IsGroup = false,
                    PreventMultiplePerCoordinate = reportElementIdentity.ElementType.PreventMultiplePerCoordinate,
                    CanGroup = reportElementIdentity.ElementType.CanGroup
                };

                // This can be used by the client to opportunistically adjust its behavior to improve performance. For
                // example, Down Selection does not allow multiple dimension elements per coordinate, so it can skip the
                // row reduction steps if this count is less than two.
                if (reportElementIdentity.ElementType.PreventMultiplePerCoordinate)
                {
                    result.PreventMultiplePerCoordinateCount++;
                }
                else
                {
                    result.AllowMultiplePerCoordinateCount++;
                }

                // This can be used by the client to opportunistically adjust its behavior to improve performance. For
                // example, down Selection does not allow time elements to be added to members, so it can skip the code
                // that tries to find similar members if this flag is false.
                if (!reportElementIdentity.ElementType.CanGroup)
                {
                    result.IsTimeElement = true;
                }

                return entityIdentityInfo;
            }
        }

        /// <summary>
        /// Returns the identity to use as a group parent. A non-calendar identity comes back
        /// unchanged. A calendar identity is first looked up for the report date; when dates are
        /// relative by default and the element exists, it is replaced with the first relative
        /// identity returned.
        /// </summary>
        private static async Task<ReportElementIdentity> ToElementIdentity(ReportElementIdentity entityIdentity, ICalendarElementAccessAsync calendarElementAccess, DateTime reportDate, bool areDatesRelativeByDefault)
        {
            if (entityIdentity is CalendarElementIdentity calendarIdentity)
            {
                var calendarElements = await calendarElementAccess.GetElementsAsync(new List<CalendarElementIdentity> { calendarIdentity }, reportDate).ConfigureAwait(false);
                var calendarElement = calendarElements.FirstOrDefault();
                if (areDatesRelativeByDefault && calendarElement != null)
                {
                    // Other clients (such as pane) create relative dates by default. If the client has requested that we do the same thing, we need to make the
                    // calendar elements relative by getting the relative versions of them.
                    var keyedResult = await calendarElementAccess.GetRelativeElementIdentitiesAsync(new List<ReportCalendarElement> { calendarElement }, reportDate).ConfigureAwait(false);
                    // If the service gives no relative identity, the identity passed in is kept.
                    calendarIdentity = keyedResult.AllResults.FirstOrDefault() ?? calendarIdentity;
                }

                // In non-relative mode, or when the calendar element is not found, the incoming
                // calendar identity is returned as is.
                return calendarIdentity;
            }

            return entityIdentity;
        }
        #endregion Private
    }
}
