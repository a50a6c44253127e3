/*
 * Builds a HierarchyExcludeOptions flag value by OR-ing one flag per requested exclusion onto
 * None. The second overload reads the four settings from a HierarchyOptions object and passes them
 * to the first, so both give the same result for the same settings.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Helper for Create a HierarchyExcludeOptions flag enum
    /// </summary>
    public static class HierarchyExcludeOptionsFactory
    {
        public static HierarchyExcludeOptions Create(bool excludeUncategorized, bool excludeElimination,
                                                     bool excludeAncestors, bool includeRootInjectedOnDescendants)
        {
            HierarchyExcludeOptions filter = HierarchyExcludeOptions.None;

            if (excludeUncategorized)
            {
                filter |= HierarchyExcludeOptions.Uncategorized;
            }

            if (excludeElimination)
            {
                filter |= HierarchyExcludeOptions.Elimination;
            }

            if (excludeAncestors)
            {
                filter |= HierarchyExcludeOptions.IntermediateGenerations;
            }

            // Unlike the other three inputs, this one is negated because the flag marks an
            // exclusion. For example, all four arguments false give just
            // RootInjectedOnDescendants.
            if (!includeRootInjectedOnDescendants)
            {
                filter |= HierarchyExcludeOptions.RootInjectedOnDescendants;
            }

            return filter;
        }

        public static HierarchyExcludeOptions Create(HierarchyOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            // ExcludeIntermediateGenerations feeds the excludeAncestors parameter, which sets
            // IntermediateGenerations.
            return Create(
                options.ExcludeUncategorized,
                options.ExcludeElimination,
                options.ExcludeIntermediateGenerations,
                options.IncludeRootInjectedOnDescendants);
        }
    }
}
