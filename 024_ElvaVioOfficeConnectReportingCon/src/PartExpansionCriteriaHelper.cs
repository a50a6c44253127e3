using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Works out the criteria of the parts that the hierarchy of a part expands to, for example the
    /// rows that a dynamic hierarchy adds below its root when the report is refreshed.
    /// </summary>
    internal class PartExpansionCriteriaHelper : PartExpansionHelper<IEnumerable<ReportCriteria>>
    {
        /// <summary>
        /// Gets an empty sequence, returned when the part does not expand.
        /// </summary>
        protected override IEnumerable<ReportCriteria> DefaultReturnValue => Enumerable.Empty<ReportCriteria>();

        /// <summary>
        /// Gets the criteria of all the parts that the hierarchy of the part expands to, each part
        /// followed by the parts it expands to in turn.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition holding the part.</param>
        /// <param name="part">The part.</param>
        /// <param name="session">The session to get the elements from.</param>
        /// <param name="reportDate">The report date.</param>
        /// <returns>The criteria, or none when the part has no hierarchy.</returns>
        public IEnumerable<ReportCriteria> GetExpansionInfo(ReportSheetDefinition sheetDefinition, ReportPart part, IInstanceDataAccess session, DateTime reportDate)
        {
            Throw.IfNull(sheetDefinition, nameof(sheetDefinition));
            Throw.IfNull(part, nameof(part));
            Throw.IfNull(session, nameof(session));

            var hierarchyOptions = sheetDefinition.GetHierarchyOptions(part.Location);
            var expandedEntities = sheetDefinition.GetParentEntities(part.Location);
            if (hierarchyOptions == null || expandedEntities.IsNullOrEmpty())
            {
                return this.DefaultReturnValue;
            }

            return this.GetExpansionInfo(part, expandedEntities, hierarchyOptions, sheetDefinition, session, reportDate)
                ?? this.DefaultReturnValue;
        }

        /// <summary>
        /// Gets the elements that every part of the expansion shares with the part, and the
        /// hierarchy options of the part.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition holding the part.</param>
        /// <param name="part">The part.</param>
        /// <param name="session">The session to get the elements from.</param>
        /// <param name="reportDate">The report date.</param>
        /// <returns>The summary; without hierarchy options it holds no elements.</returns>
        public static ExpansionSummaryInfo GetExpansionSummaryInfo(ReportSheetDefinition sheetDefinition, ReportPart part, IInstanceDataAccess session, DateTime reportDate)
        {
            Throw.IfNull(sheetDefinition, nameof(sheetDefinition));
            Throw.IfNull(part, nameof(part));
            Throw.IfNull(session, nameof(session));

            var hierarchyOptions = sheetDefinition.GetHierarchyOptions(part.Location);
            if (hierarchyOptions == null)
            {
                return new ExpansionSummaryInfo(Enumerable.Empty<ReportElementIdentity>(), null);
            }

            // The expanded types are replaced by the elements of the expansion, so only the
            // elements of the other types are common to all of its parts.
            var expandedTypes = new HashSet<ReportElementType>(
                sheetDefinition.GetParentEntities(part.Location).OfType<ReportElementIdentity>().Select(e => e.ElementType));
            var (criteria, _) = GetExpansionCriteria(part, hierarchyOptions, sheetDefinition, session, reportDate);
            var commonElements = criteria.GetElementIdentities(session.DataInstance)
                .Where(e => !expandedTypes.Contains(e.ElementType))
                .ToList();

            return new ExpansionSummaryInfo(commonElements, hierarchyOptions);
        }

        /// <summary>
        /// Gets the criteria of the children of the expanded entities and, down to the depth, of
        /// their descendants.
        /// </summary>
        protected override IEnumerable<ReportCriteria> GetExpansionInfoInternal(IEnumerable<EntityIdentity> expandedEntities, ReportCriteria criteria,
            IInstanceDataAccess session, DateTime reportDate, int depth, bool excludeUncategorized,
            bool excludeElimination, HierarchyOptions hierarchyOption, bool isRoot, IEnumerable<ReportElementType> injectedTypes)
        {
            var result = new List<ReportCriteria>();
            this.AddExpansionCriteria(result, expandedEntities, criteria, session, reportDate, depth, excludeUncategorized, excludeElimination, hierarchyOption, isRoot);
            return result;
        }

        private void AddExpansionCriteria(List<ReportCriteria> result, IEnumerable<EntityIdentity> expandedEntities, ReportCriteria criteria,
            IInstanceDataAccess session, DateTime reportDate, int depth, bool excludeUncategorized,
            bool excludeElimination, HierarchyOptions hierarchyOption, bool isRoot)
        {
            if (depth == 0)
            {
                return;
            }

            // Generations without their intermediate levels are reached in one step, and are not
            // expanded any further.
            var additionalLevels = hierarchyOption != null && hierarchyOption.Type == HierarchyType.DescendantGenerations && hierarchyOption.ExcludeIntermediateGenerations
                ? hierarchyOption.Depth
                : 0;
            var (getChildren, getChildrenNoRollups) = GetElementSelectors(hierarchyOption);
            var childElementSets = isRoot
                ? GetRootChildElementSets(criteria, expandedEntities, session, reportDate, excludeUncategorized, excludeElimination, additionalLevels, getChildren, getChildrenNoRollups)
                : GetChildElementSets(expandedEntities, session, reportDate, excludeUncategorized, excludeElimination, additionalLevels, getChildren, getChildrenNoRollups);

            var childElements = new Dictionary<ReportElementType, List<ReportElementIdentity>>();
            var expanded = new List<EntityIdentity>();
            var additionalTypes = new HashSet<ReportElementType>();
            var additionalElements = new HashSet<ReportElementIdentity>();
            foreach (var childElementSet in childElementSets)
            {
                var elementType = ((ReportElementIdentity)childElementSet.EntityIdentity).ElementType;
                if (childElementSet.IsAdditional)
                {
                    additionalTypes.Add(elementType);
                }

                var children = childElementSet.ChildElements.ToList();
                if (children.Count == 0)
                {
                    continue;
                }

                if (childElementSet.IsAdditional)
                {
                    additionalElements.UnionWith(children);
                }
                else
                {
                    expanded.Add(childElementSet.EntityIdentity);
                }

                childElements.GetOrAdd(elementType, _ => new List<ReportElementIdentity>()).AddRange(children);
            }

            if (childElements.Count == 0)
            {
                return;
            }

            // The elements that are not expanded go unchanged into the criteria of every child.
            var secondaryElements = criteria.GetElementIdentities(session.DataInstance)
                .Except(expanded)
                .Cast<ReportElementIdentity>()
                .Where(e => !additionalTypes.Contains(e.ElementType))
                .ToList();

            // One type gives one child per element; several types give one child per combination
            // of one element of each type.
            var primaryElementSets = childElements.Count == 1
                ? childElements.Single().Value.Select(e => (IEnumerable<ReportElementIdentity>)new[] { e })
                : childElements.Values.CartesianProduct();

            foreach (var primaryElementSet in primaryElementSets.Select(s => s.ToList()).Where(s => s.Count > 0))
            {
                var childCriteria = new ReportCriteria(session.DataInstance, primaryElementSet.Concat(secondaryElements));
                result.Add(childCriteria);

                // Elements that no expansion reached stay at the root and are not expanded.
                if (additionalLevels > 0 || primaryElementSet.Any(additionalElements.Contains))
                {
                    continue;
                }

                this.AddExpansionCriteria(result, primaryElementSet, childCriteria, session, reportDate, depth == int.MaxValue ? depth : depth - 1, excludeUncategorized, excludeElimination, null, false);
            }
        }
    }
}
