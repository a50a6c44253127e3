/*
 * Builds a tree of PartExpansionInfo that records how a report part splits into child parts along
 * element hierarchies. GetExpansionInfo mirrors the child parts already in a sheet definition.
 * UpdateExpansionInfo rebuilds an existing tree against current session data, reusing and
 * recursing into children that were expanded before. Both paths call GetExpandData, which gathers
 * the children of each expanded entity and combines them into primary element sets; each non-empty
 * set becomes one child criteria through AddChild. The count and limits fields are instance state
 * changed during a call: count is reset at each public entry and AddChild checks it against every
 * limit.
 */
using System;
using ElvaVio.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Helper class for determining family expansion
    /// </summary>
    public class PartExpansionInfoHelper : PartExpansionHelper<PartExpansionInfo>
    {
        /// <summary>
        /// Result of GetExpandData: each primary set joined with SecondaryElements forms one child
        /// criteria; ExpandedEntities holds the non-additional entities that had children;
        /// AdditionalPrimaryElements is non-null only when isRoot was true.
        /// </summary>
        private class ExpandData
        {
            public IEnumerable<IEnumerable<ReportElementIdentity>> PrimaryElementSets { get; set; }
            public IEnumerable<ReportElementIdentity> SecondaryElements { get; set; }
            public IEnumerable<EntityIdentity> ExpandedEntities { get; set; }
            public IEnumerable<ReportElementIdentity> AdditionalPrimaryElements { get; set; }
        }
        /// <summary>
        /// Checked in AddChild after every added child; GetExpansionInfo swaps it out for the
        /// duration of a sheet-based build.
        /// </summary>
        private ExpansionLimitCollection limits;
        /// <summary>
        /// Running number of children added across the whole recursion; AddChild passes it as each
        /// child's index and compares it to every limit's Value.
        /// </summary>
        private int count;
        /// <summary>
        /// Cancellation is polled only when count is a multiple of this value, e.g. at counts 0, 10
        /// and 20.
        /// </summary>
        private const int CancellationBatchCount = 10;
        /// <summary>
        /// Stays null when the single-argument constructor is used; AddChild calls it with ?. so
        /// telemetry is then skipped.
        /// </summary>
        private readonly ITelemetryTracker telemetryTracker;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartExpansionInfoHelper"/> class.
        /// </summary>
        /// <param name="expansionLimits">The expansion limits.</param>
        /// <exception cref="System.ArgumentNullException">expansionLimits</exception>
        public PartExpansionInfoHelper(ExpansionLimitCollection expansionLimits)
        {
            if (expansionLimits == null)
            {
                throw new System.ArgumentNullException(nameof(expansionLimits));
            }

            this.limits = expansionLimits;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PartExpansionInfoHelper"/> class.
        /// </summary>
        /// <param name="expansionLimits">The expansion limits.</param>
        /// <param name="telemetryTracker">Telemetry tracker</param>
        /// <exception cref="System.ArgumentNullException">expansionLimits</exception>
        public PartExpansionInfoHelper(ExpansionLimitCollection expansionLimits, ITelemetryTracker telemetryTracker) : this(expansionLimits)
        {
            // Chained to the first constructor, so expansionLimits is validated before the tracker
            // is stored.
            this.telemetryTracker = Throw.IfNull(telemetryTracker, nameof(telemetryTracker));
        }

        /// <summary>
        /// Gets the expansion info.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition.</param>
        /// <param name="part">The part.</param>
        /// <param name="session">The session to get hierarchy from.</param>
        /// <param name="rootOnly">Indicates if only need the root part, not its descendants.</param>
        /// <returns>The PartExpansionInfo.</returns>
        public PartExpansionInfo GetExpansionInfo(ReportSheetDefinition sheetDefinition, ReportPart part, IInstanceDataAccess session, bool rootOnly)
        {
            if (sheetDefinition == null)
            {
                throw new System.ArgumentNullException(nameof(sheetDefinition));
            }

            if (part == null)
            {
                throw new System.ArgumentNullException(nameof(part));
            }

            if (session == null)
            {
                throw new System.ArgumentNullException(nameof(session));
            }

            // Child indexes restart at zero for each call.
            this.count = 0;
            // The configured limits are set aside and replaced by a new collection while the
            // sheet-based tree is built, then put back, so the constructor's limits don't govern
            // this build.
            var oldLimit = this.limits;
            this.limits = new ExpansionLimitCollection();
            var partExpansionInfo = this.GetExpansionInfoInternal(sheetDefinition, part, session, rootOnly);
            this.limits = oldLimit;

            return partExpansionInfo;
        }

        /// <summary>
        /// Returns None when there are no hierarchy options or no children, Collapse with
        /// RetainHierarchy when a dynamic hierarchy names unknown entity types, Collapse when the
        /// rebuild yields null, and otherwise the rebuilt info with the number of children added.
        /// </summary>
        internal UpdatePartExpansionResult UpdateExpansionInfo(          
            PartExpansionInfo expansionInfo,
            ReportPart part,
            ReportSheetDefinition sheetDefinition,
            IInstanceDataAccess session,
            System.DateTime reportDate,
            IExpansionFilter filter,
            CancellationToken cancellationToken)
        {
            if (expansionInfo == null)
            {
                throw new System.ArgumentNullException(nameof(expansionInfo));
            }

            if (part == null)
            {
                throw new System.ArgumentNullException(nameof(part));
            }

            if (session == null)
            {
                throw new System.ArgumentNullException(nameof(session));
            }

            // No hierarchy options
            if (expansionInfo.HierarchyOptions == null)
            {
                return new UpdatePartExpansionResult(UpdatePartExpansionAction.None);
            }

            // Nonzero only for Relative hierarchies that skip intermediate generations, e.g. Depth
            // 3 gives 3 extra levels for the level selector; otherwise 0.
            int additionalLevels = expansionInfo.HierarchyOptions.Type == HierarchyType.Relative && expansionInfo.HierarchyOptions.ExcludeIntermediateGenerations ? expansionInfo.HierarchyOptions.Depth : 0;
            var selectors = GetElementSelectors(expansionInfo.HierarchyOptions);
            var selector = selectors.Item1;
            var levelSelector = selectors.Item2;

            // Look for unknown expansion entities
            if (expansionInfo.HierarchyOptions.IsDynamic && HasUnknownExpandEntities(session, expansionInfo.ExpandEntities, reportDate))
            {
                return new UpdatePartExpansionResult(UpdatePartExpansionAction.Collapse) { RetainHierarchy = true };
            }

            // Used here only to test for children; UpdateExpansionInfoInternal recomputes the sets
            // through GetExpandData with isRoot true.
            var childElementSets = GetChildElementSets(
                    expansionInfo.ExpandEntities,
                    session,
                    reportDate,
                    expansionInfo.HierarchyOptions.ExcludeUncategorized,
                    expansionInfo.HierarchyOptions.ExcludeElimination,
                    additionalLevels,
                    selector,
                    levelSelector);
            // No children found
            if (!childElementSets.Any())
            {
                return new UpdatePartExpansionResult(UpdatePartExpansionAction.None);
            }

            this.count = 0; // The ALG behavior is that the count doesn't propagate down for the changes in one cell resolve (not affecting the initial parts expansion).
            // Item1 is the criteria the rebuild starts from; Item2 lists element types that each
            // rebuilt root excludes from its description.
            var expansionCriteria = GetExpansionCriteria(part, expansionInfo.HierarchyOptions, sheetDefinition, session, reportDate);
            var partCriteria = expansionCriteria.Item1;
            var injectedTypes = expansionCriteria.Item2;
            // Starts at the root with isRoot true and the depth GetDepth derives from the part's
            // own hierarchy options.
            var newPartExpansionInfo = this.UpdateExpansionInfoInternal(
                expansionInfo,
                partCriteria,
                session,
                reportDate,
                GetDepth(expansionInfo.HierarchyOptions),
                expansionInfo.HierarchyOptions.ExcludeUncategorized,
                expansionInfo.HierarchyOptions.ExcludeElimination,
                filter,
                true,
                injectedTypes,
                cancellationToken);          

            // Null comes back when the depth is 0 or GetExpandData found nothing, which turns the
            // part into a collapse.
            return newPartExpansionInfo == null ? new UpdatePartExpansionResult(UpdatePartExpansionAction.Collapse) : new UpdatePartExpansionResult(newPartExpansionInfo, this.count);
        }

        /// <summary>
        /// Returns true only when some element type has no resolvable identity at all; an identity
        /// counts as resolved if it is in the session's elements or is a calendar element. Example:
        /// A missing, A found, B missing gives {A, B} minus {A} = {B}, so true.
        /// </summary>
        private static bool HasUnknownExpandEntities(IInstanceDataAccess session, IEnumerable<EntityIdentity> expandEntities, System.DateTime reportDate)
        {
            var expandEntityTypes = new HashSet<ReportElementType>();
            var expandEntityTypeFound = new HashSet<ReportElementType>();
            var elementResult = session.GetElements();
            // Every expand entity is cast to ReportElementIdentity, so an entity of another kind
            // makes the cast throw.
            foreach (ReportElementIdentity identity in expandEntities.Cast<ReportElementIdentity>())
            {
                ReportElementNode node;
                if (!elementResult.TryGetElementNode(identity, out node) && !IsCalendarElement(identity, session, reportDate))
                {
                    expandEntityTypes.Add(identity.ElementType);
                }
                else
                {
                    expandEntityTypeFound.Add(identity.ElementType);
                }
            }

            expandEntityTypes.ExceptWith(expandEntityTypeFound);
            return expandEntityTypes.Count > 0;        
        }

        /// <summary>
        /// Recursively find the hierachy in the report hierarchy.
        /// </summary>
        /// <param name="expandedEntities">The expanded entities.</param>
        /// <param name="criteria">The report criteria.</param>
        /// <param name="session">The session to get hierarchy from.</param>
        /// <param name="reportDate">The report date.</param>
        /// <param name="depth">The remaining expansion depth.</param>
        /// <param name="excludeUncategorized">Indicates if uncategorized elements are excluded.</param>
        /// <param name="excludeElimination">Indicates if elimination elements are excluded.</param>
        /// <param name="hierarchyOption">HierarchyOptions from Part</param>
        /// <param name="isRoot">Indicates if this is the root part.</param>
        /// <param name="injectedTypes">Additional element types that needs handling</param>
        /// <returns>The PartExpansionInfo, or null when nothing expands.</returns>
        protected override PartExpansionInfo GetExpansionInfoInternal(IEnumerable<EntityIdentity> expandedEntities, ReportCriteria criteria, IInstanceDataAccess session, System.DateTime reportDate, int depth, bool excludeUncategorized, bool excludeElimination, HierarchyOptions hierarchyOption, bool isRoot, IEnumerable<ReportElementType> injectedTypes)
        {
            // Forwards to the private overload with no expansion filter.
            return GetExpansionInfoInternal(expandedEntities, criteria, session, reportDate, depth, excludeUncategorized, excludeElimination, hierarchyOption, null, isRoot, injectedTypes);
        }

        /// <summary>
        /// Depth-limited recursive build. Each non-empty primary set becomes a child: a leaf for
        /// level-based or generation-skipping hierarchies and for root sets holding additional
        /// elements, otherwise a subtree built one level deeper.
        /// </summary>
        private PartExpansionInfo GetExpansionInfoInternal(IEnumerable<EntityIdentity> expandedEntitites, ReportCriteria criteria, IInstanceDataAccess session, System.DateTime reportDate, int depth, bool excludeUncategorized, bool excludeElimination, HierarchyOptions hierarchyOption, IExpansionFilter filter, bool isRoot, IEnumerable<ReportElementType> injectedTypes = null)
        {
            if (criteria == null)
            {
                throw new System.ArgumentNullException(nameof(criteria));
            }

            if (session == null)
            {
                throw new System.ArgumentNullException(nameof(session));
            }

            // Recursion stops here: Relative depth n allows n levels, while Descendants uses
            // int.MaxValue and in practice stops only when no children remain.
            if (depth == 0)
            {
                return null;
            }

            var data = GetExpandData(criteria, expandedEntitites, hierarchyOption, session, reportDate, excludeUncategorized, excludeElimination, filter, isRoot);
            if (data == null)
            {
                return null;
            }
            
            // Only the call that receives options stores them; recursive children get null and
            // carry just their expanded entities.
            var expansionInfo = hierarchyOption == null ? new PartExpansionInfo(data.ExpandedEntities) : new PartExpansionInfo(data.ExpandedEntities, hierarchyOption);
            if (injectedTypes != null)
            {
                AddExcludeTypes(expansionInfo, injectedTypes);
            }

            foreach (var primaryElementSetForCriteria in data.PrimaryElementSets)
            {
                // remove the empty sets. When the input is empty, the cartesian product is empty too.
                if (!primaryElementSetForCriteria.IsNullOrEmpty())
                {
                    var childCriteria = new ReportCriteria(session.DataInstance, primaryElementSetForCriteria.Concat(data.SecondaryElements));
                    // These hierarchy types reach their target level in one step through the level
                    // selector, so their children are added unexpanded.
                    if ((hierarchyOption != null && hierarchyOption.Type == HierarchyType.LevelBased) || (hierarchyOption != null && hierarchyOption.Type == HierarchyType.Relative && hierarchyOption.ExcludeIntermediateGenerations))
                    {
                        AddChild(expansionInfo, childCriteria, session, null);
                    }
                    else if (isRoot && data.AdditionalPrimaryElements.Intersect(primaryElementSetForCriteria).Any())
                    {
                        AddChild(expansionInfo, childCriteria, session, null);
                    }
                    else
                    {
                        // Children pass on the filter, take their exclusion flags from the options
                        // when present, and pass null options with isRoot false.
                        var child = this.GetExpansionInfoInternal(primaryElementSetForCriteria, childCriteria, session, reportDate, depth - 1, hierarchyOption == null ? excludeUncategorized : hierarchyOption.ExcludeUncategorized, hierarchyOption == null ? excludeElimination : hierarchyOption.ExcludeElimination, null, filter, false);
                        AddChild(expansionInfo, childCriteria, session, child);
                    }
                }
            }

            return expansionInfo;
        }

        /// <summary>
        /// Mirrors the sheet's part tree. A part without child parts returns null unless rootOnly,
        /// which makes it a non-expanded child of its parent; with rootOnly the info has no
        /// children even if child parts exist.
        /// </summary>
        private PartExpansionInfo GetExpansionInfoInternal(ReportSheetDefinition sheetDefinition, ReportPart part, IInstanceDataAccess session, bool rootOnly)
        {
            if (!rootOnly && !sheetDefinition.HasChildParts(part.Location))
            {
                return null;
            }

            IEnumerable<EntityIdentity> entities = sheetDefinition.GetParentEntities(part.Location);
            HierarchyOptions options = sheetDefinition.GetHierarchyOptions(part.Location);

            PartExpansionInfo partExpansionInfo = options == null ? new PartExpansionInfo(entities, true) : new PartExpansionInfo(entities, options, true);
                        
            if (!rootOnly)
            {
                foreach (ReportPart childPart in sheetDefinition.GetChildParts(part.Location))
                {
                    // Each child part is expanded recursively, never root-only, and keyed by its
                    // own criteria.
                    PartExpansionInfo childExpansionInfo = this.GetExpansionInfoInternal(sheetDefinition, childPart, session, false);
                    AddChild(partExpansionInfo, childPart.Criteria, session, childExpansionInfo);
                }
            }

            return partExpansionInfo;
        }

        /// <summary>
        /// Applies each injected type to the info's description exclusions, one call per type.
        /// </summary>
        private static void AddExcludeTypes(PartExpansionInfo expansonInfo, IEnumerable<ReportElementType> types)
        {
            foreach(ReportElementType t in types)
            {
                expansonInfo.ExcludeTypeFromDescription(t);
            }
        }

        /// <summary>
        /// Rebuilds an existing expansion against current data, re-expanding the same
        /// ExpandEntities. For each new primary set it looks up a matching existing child and
        /// updates or regenerates it; sets with no expanded match get a fresh subtree.
        /// </summary>
        private PartExpansionInfo UpdateExpansionInfoInternal(PartExpansionInfo expansionInfo, ReportCriteria criteria, IInstanceDataAccess session, System.DateTime reportDate, int depth, bool excludeUncategorized, bool excludeElimination, IExpansionFilter filter, bool isRoot, IEnumerable<ReportElementType> injectedTypes, CancellationToken cancellationToken)
        {
            // Recomputed for each existing expanded child and passed to its update as isRoot.
            bool injectedTypeFound = false;
            if (depth == 0)
            {
                return null;
            }

            // The stored ExpandEntities and options drive the recomputation, so a changed
            // hierarchy produces a different child set.
            var data = GetExpandData(criteria, expansionInfo.ExpandEntities, expansionInfo.HierarchyOptions, session, reportDate, excludeUncategorized, excludeElimination, filter, isRoot);
            if (data == null)
            {
                return null;
            }

            var newExpansionInfo = expansionInfo.HierarchyOptions == null ? new PartExpansionInfo(data.ExpandedEntities, true) : new PartExpansionInfo(data.ExpandedEntities, expansionInfo.HierarchyOptions, true);
            if (injectedTypes != null)
            {
                AddExcludeTypes(newExpansionInfo, injectedTypes);
            }

            foreach (var primaryElementSetForCriteria in data.PrimaryElementSets)
            {
                // A cancellation request will be issued when a subsequent change to the workbook occurs.         
                if (this.count % CancellationBatchCount == 0 && cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // remove the empty sets. When the input is empty, the cartesian product is empty too.
                if (!primaryElementSetForCriteria.IsNullOrEmpty())
                {
                    var childCriteria = new ReportCriteria(session.DataInstance, primaryElementSetForCriteria.Concat(data.SecondaryElements));
                    // Built from all identities of the child criteria so it can be matched against
                    // the children stored in the old info.
                    ReportElementCriteria expansionChildCriteria = new ReportElementCriteria(childCriteria.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.IncludeAll));
                    var childDepth = depth - 1;
                    // A child depth of 0 makes any freshly built subtree return null at once, so
                    // these children stay unexpanded.
                    if (expansionInfo.HierarchyOptions?.Type == HierarchyType.Relative && expansionInfo.HierarchyOptions.ExcludeIntermediateGenerations)
                    {
                        childDepth = 0;
                    }

                    // At nested levels isRoot is the injectedTypeFound flag computed by the
                    // caller.
                    if (isRoot && data.AdditionalPrimaryElements.Intersect(primaryElementSetForCriteria).Any())
                    {
                        this.AddChild(newExpansionInfo, childCriteria, session, null);
                    }
                    else
                    {
                        PartExpansionInfo child = null;
                        PartExpansionInfo expandInfo = null;
                        // if the children are expanded
                        if (expansionInfo.TryGetChildExpansionInfo(expansionChildCriteria, out expandInfo) && expandInfo != null)
                        {
                            // The child criteria's types that aren't among the child's expand
                            // entities. Example: criteria {A1 Account, E1 Entity} with expand
                            // entities {A2 Account} gives {Account, Entity}; Account appears among
                            // the expand entity types, so the flag is set.
                            var expandedInjectedTypes = expansionChildCriteria.ElementIdentities.Except(expandInfo.ExpandEntities).Cast<ReportElementIdentity>().Select(x => x.ElementType);
                            injectedTypeFound = false;
                            if (expandInfo.ExpandEntities.Cast<ReportElementIdentity>().Select(y => y.ElementType).Intersect(expandedInjectedTypes).Any())
                            {
                                injectedTypeFound = true;
                            }
                            // check if the child partExpansionInfo is inherit, if it is, don't regenerate it.
                            if (expandInfo.InheritsHierarchyOptions)
                            {
                                // Regenerated from the stored entities with the parent's exclusion
                                // flags and childDepth.
                                child = this.GetExpansionInfoInternal(expandInfo.ExpandEntities, childCriteria, session, reportDate, childDepth, excludeUncategorized, excludeElimination, null, filter, false, null);
                            }
                            else
                            {
                                // Otherwise updated recursively with the depth and exclusion flags
                                // from the child's own options.
                                child = this.UpdateExpansionInfoInternal(expandInfo, childCriteria, session, reportDate, GetDepth(expandInfo.HierarchyOptions), expandInfo.HierarchyOptions.ExcludeUncategorized, expandInfo.HierarchyOptions.ExcludeElimination, filter, injectedTypeFound, null, cancellationToken);
                            }

                            // Checked again after a possibly deep recursion; breaking here drops
                            // the just-computed child without adding it.
                            if (this.count % CancellationBatchCount == 0 && cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // No usable match: a fresh subtree is built from this primary set.
                            child = this.GetExpansionInfoInternal(primaryElementSetForCriteria, childCriteria, session, reportDate, childDepth, excludeUncategorized, excludeElimination, null, filter, false, null);
                        }

                        this.AddChild(newExpansionInfo, childCriteria, session, child);
                    }
                }
            }

            return newExpansionInfo;
        }

        /// <summary>
        /// count is incremented before the limit check, so it is this child's 1-based position;
        /// with a limit of 100 the 101st child throws. Nothing is added when the exception is
        /// thrown. Telemetry is sent only for the ExpansionDescendants type, but exceeding any
        /// limit throws.
        /// </summary>
        private void AddChild(PartExpansionInfo expansionInfo, ReportCriteria childCriteria, IInstanceDataAccess session, PartExpansionInfo childExpansionInfo = null)
        {
            this.count++;
            foreach (ExpansionLimit limit in this.limits)
            {
                if (this.count > limit.Value)
                {
                    Logger.WriteInformation($"The expansion exceeded the {limit.Type} limit of {limit.Value} parts");
                    // Only capture limit for Descendants (different from old Excel C# usage but this is what is relevant right now).
                    if (limit.Type == ExpansionLimitType.ExpansionDescendants)
                    {
                        TelemetryFeatureData telemetryData = new TelemetryFeatureData(System.DateTime.UtcNow, session.DataInstance.Id.ToString(), CommonStrings.ProductName, CommonStrings.UnknownElementName, FeatureUse.ExpansionLimitHit.GetDescription());
                        this.telemetryTracker?.TrackTelemetry(telemetryData);
                    }

                    throw new ExpansionOutOfRangeException($"The expansion exceeded the {limit.Type} limit of {limit.Value} parts", limit.Type);
                }
            }

            // A null child info is recorded as a non-expanded child; otherwise the subtree is
            // attached.
            if (childExpansionInfo == null)
            {
                expansionInfo.AddNonExpandedChild(childCriteria, session.DataInstance, this.count);
            }
            else
            {
                expansionInfo.AddExpandedChild(childCriteria, session.DataInstance, childExpansionInfo, this.count);
            }
        }

        /// <summary>
        /// Relative returns its Depth; LevelBased returns 1 because the level selector jumps
        /// straight to the target level; Descendants is effectively unbounded; any other type
        /// returns 0, which makes the internal builders return null at once.
        /// </summary>
        private static int GetDepth(HierarchyOptions hierarchyOptions)
        {
            // For LevelBased, the "hierarchyOptions.Depth" is 0 based
            switch (hierarchyOptions.Type)
            {
                case HierarchyType.Relative:
                    return hierarchyOptions.Depth;
                case HierarchyType.LevelBased:
                    return 1;
                case HierarchyType.Descendants:
                    return int.MaxValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Groups each entity's child elements by that entity's element type and combines the
        /// groups into primary element sets. Returns null when no entity had children.
        /// </summary>
        private static ExpandData GetExpandData(ReportCriteria criteria, IEnumerable<EntityIdentity> expandedElements, HierarchyOptions hierarchyOptions, IInstanceDataAccess session, System.DateTime reportDate, bool excludeUncategorized, bool excludeElimination, IExpansionFilter filter, bool isRoot)
        {
            var expandedEntities = new List<EntityIdentity>();
            var nonExpandedElements = new Dictionary<ReportElementType, List<ReportElementIdentity>>();
            // Only the root tracks common non-expanded types and additional primary elements;
            // elsewhere both stay null and the ?. calls skip them.
            var commonNonExpandedTypes = isRoot ? new HashSet<ReportElementType>() : null;
            var additionalPrimaryElements = isRoot ? new List<ReportElementIdentity>() : null;
            var additionalLevels = hierarchyOptions != null && hierarchyOptions.Type == HierarchyType.Relative && hierarchyOptions.ExcludeIntermediateGenerations ? hierarchyOptions.Depth : 0;
            Func<ReportElementNode, bool, bool, IEnumerable<ReportElementIdentity>> selector = null;
            Func<ReportElementNode, int, bool, bool, IEnumerable<ReportElementIdentity>> levelSelector = null;
            
            var selectors = GetElementSelectors(hierarchyOptions);
            selector = selectors.Item1;
            levelSelector = selectors.Item2;
            var childElementSets = isRoot ? GetRootChildElementSets(criteria, expandedElements, session, reportDate, excludeUncategorized, excludeElimination, additionalLevels, selector, levelSelector) :
                GetChildElementSets(expandedElements, session, reportDate, excludeUncategorized, excludeElimination, additionalLevels, selector, levelSelector);
            foreach (ChildElementSetInfo childResult in childElementSets)
            {
                if (childResult.IsAdditional)
                {
                    // The type is recorded even when the additional entity has no children, so it
                    // is still removed from the secondary elements.
                    commonNonExpandedTypes?.Add(((ReportElementIdentity)childResult.EntityIdentity).ElementType);
                }

                if (childResult.ChildElements.Any())
                {
                    // Additional and regular children of the same element type share one list and
                    // end up in the same combination.
                    List<ReportElementIdentity> nonExpandedElementsForType =
                                    nonExpandedElements.GetOrAdd(((ReportElementIdentity)childResult.EntityIdentity).ElementType, _ => new List<ReportElementIdentity>());

                    if (childResult.IsAdditional)
                    {
                        additionalPrimaryElements?.AddRange(childResult.ChildElements);                        
                    }
                    else
                    {
                        expandedEntities.Add(childResult.EntityIdentity);
                    }

                    nonExpandedElementsForType.AddRange(childResult.ChildElements);
                }
            }

            // Callers treat null as nothing to expand.
            if (nonExpandedElements.Count == 0)
            {
                return null;
            }

            // Criteria elements other than the expanded entities stay fixed and are joined to
            // every primary set.
            IEnumerable<ReportElementIdentity> secondaryElements = criteria.GetElementIdentities(session.DataInstance).Except(expandedEntities).Cast<ReportElementIdentity>();
            // exclude the common non expanded element, which would be unionized in the primary element sets.
            if (commonNonExpandedTypes?.Count > 0)
            {
                secondaryElements = secondaryElements.Where(e => !commonNonExpandedTypes.Contains(e.ElementType));
            }

            IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets;
            if (filter != null)
            {
                // A filter fully decides the sets, replacing both branches below.
                primaryElementSets = filter.GetFilteredExpansionResult(nonExpandedElements.Values, secondaryElements);
            }
            else if (nonExpandedElements.Count == 1)
            {
                // One type: each element forms its own set, e.g. [a, b, c] gives {a}, {b}, {c}.
                primaryElementSets = nonExpandedElements.Single().Value.Select(l => new[] { l });
            }
            else
            {
                // Several types: one element of each type per set, e.g. accounts [a1, a2] and
                // entities [e1] give {a1, e1} and {a2, e1}.
                primaryElementSets = nonExpandedElements.Values.CartesianProduct();
            }
            return new ExpandData() { PrimaryElementSets = primaryElementSets, SecondaryElements = secondaryElements, ExpandedEntities = expandedEntities, AdditionalPrimaryElements = additionalPrimaryElements };
        }
    }
}
