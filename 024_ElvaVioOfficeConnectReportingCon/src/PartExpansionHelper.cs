/*
 * Computes how a report part expands along an element hierarchy, leaving the result type and the
 * actual expansion to subclasses. GetExpansionInfo validates its inputs, derives expansion
 * criteria and injected element types from the part, its sheet root and the hierarchy options,
 * then calls GetExpansionInfoInternal with a depth chosen by hierarchy type. The static helpers
 * that subclasses can use pick child-selection delegates by hierarchy type, resolve each expanded
 * entity to its element node (or, for a calendar entity, to the node it resolves to on the report
 * date) and yield one set of children per entity. The root variant also records which elements of
 * each expanded type were not reached and yields them afterwards as extra sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public abstract class PartExpansionHelper<TReturn>
    {
        /// <summary>
        /// Pairs an expanded entity with the children to show beneath it; IsAdditional marks the
        /// trailing sets of unreached elements built by GetRootChildElementSets.
        /// </summary>
        protected class ChildElementSetInfo
        {
            public EntityIdentity EntityIdentity { get; }
            public IEnumerable<ReportElementIdentity> ChildElements { get; }
            public bool IsAdditional { get; }

            public ChildElementSetInfo(EntityIdentity entityIdentity, IEnumerable<ReportElementIdentity> childElements, bool isAdditional)
                : this(entityIdentity, childElements)
            {
                IsAdditional = isAdditional;
            }

            /// <summary>
            /// Leaves IsAdditional false; the children sequence is stored as given, so it stays
            /// lazy until enumerated.
            /// </summary>
            public ChildElementSetInfo(EntityIdentity entityIdentity, IEnumerable<ReportElementIdentity> childElements)
            {
                EntityIdentity = entityIdentity;
                ChildElements = childElements;
            }
        }

        /// <summary>
        /// depth is int.MaxValue for all descendants, the configured Depth for generations and 1
        /// for leaves; isRoot is always true when called from GetExpansionInfo.
        /// </summary>
        protected abstract TReturn GetExpansionInfoInternal(IEnumerable<EntityIdentity> expandedEntities, ReportCriteria criteria,
            IInstanceDataAccess session, DateTime reportDate, int depth, bool excludeUncategorized,
            bool excludeElimination, HierarchyOptions hierarchyOption, bool isRoot, IEnumerable<ReportElementType> injectedTypes);

        /// <summary>
        /// Returned when the hierarchy type is None or is not one of the three expansion types
        /// handled below; default(TReturn) unless overridden.
        /// </summary>
        protected virtual TReturn DefaultReturnValue => default(TReturn);

        public TReturn GetExpansionInfo(ReportPart part, IEnumerable<EntityIdentity> expandedEntities, HierarchyOptions hierarchyOption, ReportSheetDefinition sheetDefinition, IInstanceDataAccess session, DateTime reportDate)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }
            if (expandedEntities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(expandedEntities));
            }
            if (hierarchyOption == null)
            {
                throw new ArgumentNullException(nameof(hierarchyOption));
            }
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            // Checked before the criteria are built, so a part without a hierarchy triggers no
            // element lookups.
            if (hierarchyOption.Type == HierarchyType.None)
            {
                return DefaultReturnValue;
            }

            (ReportCriteria criteria, IEnumerable<ReportElementType> injectedTypes) = GetExpansionCriteria(part, hierarchyOption, sheetDefinition, session, reportDate);
            // Only depth differs between the cases; DescendantLeaf passes 1 because its selector
            // from GetElementSelectors already returns leaves from every depth in a single call.
            switch (hierarchyOption.Type)
            {
                case HierarchyType.Descendants:
                    return GetExpansionInfoInternal(expandedEntities, criteria, session, reportDate, int.MaxValue, hierarchyOption.ExcludeUncategorized, hierarchyOption.ExcludeElimination, hierarchyOption, true, injectedTypes);
                case HierarchyType.DescendantGenerations:
                    return GetExpansionInfoInternal(expandedEntities, criteria, session, reportDate, hierarchyOption.Depth, hierarchyOption.ExcludeUncategorized, hierarchyOption.ExcludeElimination, hierarchyOption, true, injectedTypes);
                case HierarchyType.DescendantLeaf:
                    return GetExpansionInfoInternal(expandedEntities, criteria, session, reportDate, 1, hierarchyOption.ExcludeUncategorized, hierarchyOption.ExcludeElimination, hierarchyOption, true, injectedTypes);
                default:
                    return DefaultReturnValue;
            }
        }

        /// <summary>
        /// Yields, for each entity whose children can be resolved, a set of those children;
        /// entities with no element node and no resolvable calendar element are skipped. level and
        /// the two delegates go straight to GetChildren and are normally taken from
        /// GetElementSelectors.
        /// </summary>
        protected static IEnumerable<ChildElementSetInfo> GetChildElementSets(
            IEnumerable<EntityIdentity> elements,
            IInstanceDataAccess session,
            DateTime reportDate,
            bool excludeUncategorized,
            bool excludeElimination,
            int level = 0,
            Func<ReportElementNode, bool, bool, IEnumerable<ReportElementIdentity>> getChildren = null,
            Func<ReportElementNode, int, bool, bool, IEnumerable<ReportElementIdentity>> getChildrenNoRollups = null)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // The iterator is a local function so the null checks above throw when this method is
            // called rather than on first enumeration.
            return GetChildElementSetsIterator();

            IEnumerable<ChildElementSetInfo> GetChildElementSetsIterator()
            {
                foreach (EntityIdentity element in elements)
                {
                    IEnumerable<ReportElementIdentity> children = GetChildren(element, session, reportDate, excludeUncategorized, excludeElimination, level, getChildren, getChildrenNoRollups);
                    if (children != null)
                    {
                        yield return new ChildElementSetInfo(element, children);
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetChildElementSets, but also tracks which elements of each expanded type in
        /// the criteria's element set are neither an expanded entity nor a child of one, and yields
        /// those leftovers last as IsAdditional sets.
        /// </summary>
        protected static IEnumerable<ChildElementSetInfo> GetRootChildElementSets(
            ReportCriteria criteria,
            IEnumerable<EntityIdentity> elements,
            IInstanceDataAccess session,
            DateTime reportDate,
            bool excludeUncategorized,
            bool excludeElimination,
            int level = 0,
            Func<ReportElementNode, bool, bool, IEnumerable<ReportElementIdentity>> getChildren = null,
            Func<ReportElementNode, int, bool, bool, IEnumerable<ReportElementIdentity>> getChildrenNoRollups = null)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            return GetRootChildElementSetsIterator();

            IEnumerable<ChildElementSetInfo> GetRootChildElementSetsIterator()
            {
                var elementSet = criteria.GetElementSet(session.DataInstance);
                // Keyed by element type: the first expanded element of that type and the
                // identities of that type not yet reached. The identities shrink only while each
                // returned children sequence is enumerated, so a caller must enumerate every
                // ChildElements before consuming the additional sets that follow.
                var additionalPrimaryElementSets = new Dictionary<ReportElementType, (ReportElementIdentity StartingElement, HashSet<ReportElementIdentity> ElementIdentities)>();
                // Each element is cast to ReportElementIdentity, so this method expects report
                // element identities only.
                foreach (var element in elements.Cast<ReportElementIdentity>())
                {
                    IEnumerable<ReportElementIdentity> children = GetChildren(element, session, reportDate, excludeUncategorized, excludeElimination, level, getChildren, getChildrenNoRollups);
                    if (children != null)
                    {
                        yield return new ChildElementSetInfo(element, TrackChildren(element, children, elementSet, additionalPrimaryElementSets));
                    }
                }

                // Example: if the set for type A holds a1, a2, a3, a4 and only a1 was expanded
                // with child a2, this yields (a1, [a3, a4], true). A type whose identity list came
                // back null yields no additional set.
                foreach (var (startingElement, elementIdentities) in additionalPrimaryElementSets.Values)
                {
                    if (elementIdentities != null)
                    {
                        var allElementsOfType = elementSet.ElementIdentities(startingElement.ElementType);
                        // Intersecting the full list with the remaining set keeps the element
                        // set's order for the leftovers, which enumerating the HashSet would not
                        // guarantee.
                        yield return new ChildElementSetInfo(startingElement, allElementsOfType.Intersect(elementIdentities), true);
                    }
                }
            }
        }

        /// <summary>
        /// Passes children through unchanged while removing the parent and each child from the
        /// leftover set of the parent's type. A null or empty children list neither registers the
        /// type nor removes the parent, so such a parent can still show up among the leftovers.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> TrackChildren(
            ReportElementIdentity element,
            IEnumerable<ReportElementIdentity> children,
            ReportElementSet elementSet,
            Dictionary<ReportElementType, (ReportElementIdentity StartingElement, HashSet<ReportElementIdentity> ElementIdentities)> additionalPrimaryElementSets)
        {
            if (children.IsNullOrEmpty())
            {
                yield break;
            }

            // The first element of a type that reaches this point becomes that type's
            // StartingElement for its additional set.
            if (!additionalPrimaryElementSets.TryGetValue(element.ElementType, out var primaryElementSet))
            {
                var elementIdentities = elementSet.ElementIdentities(element.ElementType);
                primaryElementSet = (element, elementIdentities == null ? null : new HashSet<ReportElementIdentity>(elementIdentities));
                additionalPrimaryElementSets.Add(element.ElementType, primaryElementSet);
            }

            // Null-conditional because ElementIdentities may return null, in which case nothing is
            // tracked for this type.
            primaryElementSet.ElementIdentities?.Remove(element);
            foreach (var child in children)
            {
                primaryElementSet.ElementIdentities?.Remove(child);
                yield return child;
            }
        }

        /// <summary>
        /// Returns an entity's children from its own element node or, for a calendar entity without
        /// a node, from the node it resolves to on reportDate; null means the entity cannot be
        /// expanded and the callers skip it.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetChildren(EntityIdentity element, IInstanceDataAccess session, DateTime reportDate, bool excludeUncategorized, bool excludeElimination, int level = 0, Func<ReportElementNode, bool, bool, IEnumerable<ReportElementIdentity>> getChildren = null, Func<ReportElementNode, int, bool, bool, IEnumerable<ReportElementIdentity>> getChildrenNoRollups = null)
        {
            var elementResult = session.GetElements();
            var elementNode = elementResult.GetElementNode(element);
            if (elementNode != null)
            {
                // level 0 selects getChildren and any other level selects getChildrenNoRollups, so
                // with GetElementsForLevel the caller must pass a nonzero level, otherwise
                // getChildren is null and the element is skipped.
                return level == 0 ? getChildren?.Invoke(elementNode, excludeUncategorized, excludeElimination) : getChildrenNoRollups(elementNode, level, excludeUncategorized, excludeElimination);
            }

            // A calendar identity with no node of its own is resolved on reportDate to a concrete
            // element whose node supplies the children.
            if (element is ReportingCalendarElementIdentity calendarElement)
            {
                var resolvedElement = session.CalendarProvider.GetElement(calendarElement, reportDate);
                if (resolvedElement == null)
                {
                    return null;
                }
                var resolvedElementNode = elementResult.GetElementNode(resolvedElement.Id);

                // Uncategorized and elimination filters are not applied to calendar children, and
                // every child is cast to CalendarElementIdentity.
                var resolvedChildren =
                    level == 0 ? getChildren?.Invoke(resolvedElementNode, false, false).Cast<CalendarElementIdentity>() :
                                    getChildrenNoRollups?.Invoke(resolvedElementNode, level, false, false).Cast<CalendarElementIdentity>();

                var resolvedChildrenElements = resolvedChildren?.Select(x => session.CalendarProvider.GetElement(x, reportDate));

                // Each child is resolved on reportDate and then passed to
                // GetRelativeElementIdentity; the chain is lazy and runs only when the caller
                // enumerates it.
                return resolvedChildrenElements?.Select(x => session.CalendarProvider.GetRelativeElementIdentity(x, reportDate));
            }

            return null;
        }

        /// <summary>
        /// Exactly one of the returned delegates is non-null: leaves for DescendantLeaf, one
        /// generation for DescendantGenerations with ExcludeIntermediateGenerations, and direct
        /// children otherwise, including when hierarchyOptions is null.
        /// </summary>
        protected static (Func<ReportElementNode, bool, bool, IEnumerable<ReportElementIdentity>> getChildren, Func<ReportElementNode, int, bool, bool, IEnumerable<ReportElementIdentity>> getChildrenNoRollups) GetElementSelectors(HierarchyOptions hierarchyOptions)
        {
            if (hierarchyOptions != null && hierarchyOptions.Type == HierarchyType.DescendantLeaf)
            {
                return (GetLeafElements, null);
            }

            if (hierarchyOptions != null && hierarchyOptions.Type == HierarchyType.DescendantGenerations && hierarchyOptions.ExcludeIntermediateGenerations)
            {
                return (null, GetElementsForLevel);
            }

            return (GetChildElements, null);
        }

        /// <summary>
        /// Returns criteria unchanged with empty injectedTypes when neither flag is set; otherwise
        /// builds a new criteria holding one element set. excludeUnknowns drops identities with no
        /// element node that are not resolvable calendar elements, and
        /// includeRootInjectedOnDescendants unwraps injected identities and records their types.
        /// injectedTypes is null, not empty, when the rebuilt path finds no injected identity.
        /// </summary>
        protected static ReportCriteria GetExpansionCriteria(ReportCriteria criteria, IInstanceDataAccess session, DateTime reportDate, bool includeRootInjectedOnDescendants, bool excludeUnknowns, out IEnumerable<ReportElementType> injectedTypes)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (!includeRootInjectedOnDescendants && !excludeUnknowns)
            {
                injectedTypes = Enumerable.Empty<ReportElementType>();
                return criteria;
            }

            var expansionCriteria = new ReportCriteria();
            var expansionElementSet = expansionCriteria.AddElementSet(session.DataInstance);
            List<ReportElementType> injectedElementTypes = null;
            ReportElementResult elementResult = null;
            // The element result is fetched only when the unknown check below needs it.
            if (excludeUnknowns)
            {
                elementResult = session.GetElements();
            }

            foreach (var elementIdentity in criteria.GetElementIdentities(session.DataInstance))
            {
                if (excludeUnknowns && !elementResult.TryGetElementNode(elementIdentity, out _) && !IsCalendarElement(elementIdentity, session, reportDate))
                {
                    continue;
                }

                // The wrapped identity goes into the set while the injected type is reported
                // separately; a type can be listed more than once.
                if (includeRootInjectedOnDescendants && elementIdentity is InjectedElementIdentity injectedElementIdentity)
                {
                    if (injectedElementTypes == null)
                    {
                        injectedElementTypes = new List<ReportElementType>();
                    }

                    injectedElementTypes.Add(injectedElementIdentity.ElementType);
                    expansionElementSet.AddElementIdentity(injectedElementIdentity.WrappedElementIdentity);
                    continue;
                }

                expansionElementSet.AddElementIdentity(elementIdentity);
            }

            injectedTypes = injectedElementTypes;
            return expansionCriteria;
        }

        /// <summary>
        /// Decides where injected types come from. When IncludeRootInjectedOnDescendants is set and
        /// the part sits at a different location than its sheet root, they are the part's element
        /// types missing from the root's non-wrapped identities, and injected identities stay
        /// wrapped; otherwise the injected identities in the part's own criteria are unwrapped and
        /// their types returned.
        /// </summary>
        protected static (ReportCriteria criteria, IEnumerable<ReportElementType> additionalInjectedTypes) GetExpansionCriteria(
            ReportPart part,
            HierarchyOptions options,
            ReportSheetDefinition sheetDefinition,
            IInstanceDataAccess session,
            DateTime reportDate)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            IEnumerable<ReportElementType> additionalInjectedTypes = null;
            if (options.IncludeRootInjectedOnDescendants)
            {
                var root = sheetDefinition.GetRoot(part.Location);
                if (root != null && part.Location != root.Location)
                {
                    var rootTypes = root.Criteria.GetElementIdentities(session.DataInstance).
                        Where(e => !(e is WrappedReportElementIdentity)).
                        Select(e => e.ElementType);

                    // Example: root types {A, B} and part types {A, B, C} give {C}. The result is
                    // lazy and stays non-null even when empty, which still selects the first
                    // branch below.
                    additionalInjectedTypes = part.Criteria.GetElementSet(session.DataInstance).ElementTypes().Except(rootTypes);
                }
            }

            ReportCriteria expansionCriteria;
            if (additionalInjectedTypes != null)
            {
                expansionCriteria = GetExpansionCriteria(
                    part.Criteria,
                    session,
                    reportDate,
                    includeRootInjectedOnDescendants: false,
                    excludeUnknowns: options.IsDynamic,
                    out _);
            }
            else
            {
                expansionCriteria = GetExpansionCriteria(
                    part.Criteria,
                    session,
                    reportDate,
                    includeRootInjectedOnDescendants: options.IncludeRootInjectedOnDescendants,
                    excludeUnknowns: options.IsDynamic,
                    out additionalInjectedTypes);
            }

            return (expansionCriteria, additionalInjectedTypes);
        }

        /// <summary>
        /// True only for a calendar identity that resolves to an element on reportDate; it keeps
        /// such identities even though they have no element node.
        /// </summary>
        protected static bool IsCalendarElement(ReportElementIdentity elementIdentity, IInstanceDataAccess session, DateTime reportDate)
        {
            Throw.IfNull(session, nameof(session));
            return elementIdentity is CalendarElementIdentity calendarElementIdentity &&
                session.CalendarProvider.GetElement(calendarElementIdentity as CalendarElementIdentity, reportDate) != null;
        }

        /// <summary>
        /// Collects every descendant without children, at any depth, skipping node values that are
        /// not ReportElement.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetLeafElements(ReportElementNode node, bool excludeUncategorized, bool excludeElimination)
        {
            Throw.IfNull(node, nameof(node));
            return FilterElements(node.Descendants.Where(n => !n.HasChildren).Select(n => n.Value).OfType<ReportElement>(), excludeUncategorized, excludeElimination);
        }

        private static IEnumerable<ReportElementIdentity> GetChildElements(ReportElementNode node, bool excludeUncategorized, bool excludeElimination)
        {
            Throw.IfNull(node, nameof(node));
            return FilterElements(node.Children.Select(n => n.Value).OfType<ReportElement>(), excludeUncategorized, excludeElimination);
        }

        /// <summary>
        /// Filters lazily; with both flags set, an uncategorized child and an elimination child are
        /// both dropped from the returned identities.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> FilterElements(IEnumerable<ReportElement> elements, bool excludeUncategorized, bool excludeElimination)
        {
            if (excludeUncategorized)
            {
                elements = elements.Where(e => !e.Id.IsUncategorized);
            }

            if (excludeElimination)
            {
                elements = elements.Where(e => e.Id.RollupMode != ReportElementRollupMode.Elimination);
            }

            return elements.Select(e => e.Id);
        }

        /// <summary>
        /// Returns descendants exactly level generations below node by recursing with level - 1
        /// into each child, and branches that end earlier add nothing. Filters apply only to the
        /// final generation. Example: R with child C1 (children G1, G2) and childless C2 gives [G1,
        /// G2] for level 2.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetElementsForLevel(ReportElementNode node, int level, bool excludeUncategorized, bool excludeElimination)
        {
            if (level == 1)
            {
                return GetChildElements(node, excludeUncategorized, excludeElimination);
            }

            IEnumerable<ReportElementIdentity> nested = Enumerable.Empty<ReportElementIdentity>();
            if (!node.HasChildren)
            {
                return nested;
            }

            foreach (ReportElementNode child in node.Children)
            {
                nested = nested.Concat(GetElementsForLevel(child, level - 1, excludeUncategorized, excludeElimination));
            }
            return nested;
        }
    }
}
