/*
 * Extension methods that search the planning client's dimension-value tree by code or id and its
 * plan tree by name or id. Code and name searches trim their input and use ordinal, case-sensitive
 * matching, so they can return several hits. Id searches return the first match or null. The
 * id-returning name and code methods call the value-returning ones, so the null checks and
 * trimming run a second time there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Methods to handle common operations on planning client model objects.
    /// </summary>
    public static class ExcelPlanningClientExtensionMethods
    {
        public static IEnumerable<int> GetDimensionValueIdsByCode(this Dimension dimension, string code)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException(nameof(dimension));
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            code = code.Trim(); // only sometimes does the service do this for us
            // dimension.Values is passed on unchanged. If it is null, the callee throws
            // ArgumentNullException naming dimensionValues. Several values that share one code
            // yield several ids.
            return GetDimensionValuesByCode(dimension.Values, code, StringComparison.Ordinal).Select(d => d.Id);
        }

        public static DimensionValue GetDimensionValueById(this IEnumerable<DimensionValue> dimensionValues, int id)
        {
            if (dimensionValues == null)
            {
                throw new ArgumentNullException(nameof(dimensionValues));
            }

            // Nested values are searched through each value's Values collection, and the result is
            // null when no id matches.
            return dimensionValues.FirstOrDefaultRecursive(v => v.Id == id, v => v.Values);
        }

        public static IEnumerable<DimensionValue> GetDimensionValuesByCode(
            this IEnumerable<DimensionValue> dimensionValues,
            string code,
            StringComparison comparison)
        {
            if (dimensionValues == null)
            {
                throw new ArgumentNullException(nameof(dimensionValues));
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // For example, ' 4000 ' becomes '4000'. That matches a Code of '4000' but not a
            // differently cased code, and values whose Code is null never match.
            code = code.Trim(); // only sometimes does the service do this for us
            return dimensionValues
                .FlattenTree(v => v.Values)
                .Where(v => v.Code?.Equals(code, comparison) ?? false);
        }

        public static IEnumerable<int> GetLevelIdsByName(this AssignablePlan assignablePlan, string name)
        {
            if (assignablePlan == null)
            {
                throw new ArgumentNullException(nameof(assignablePlan));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            name = name.Trim(); // only sometimes does the service do this for us
            // GetPlanValuesByName returns null when Plans is null, so the ?? turns that into an
            // empty sequence and this method never returns null.
            return GetPlanValuesByName(assignablePlan, name)?.Select(p => p.Id) ?? Enumerable.Empty<int>();
        }

        public static IEnumerable<PlanValue> GetPlanValuesByName(this AssignablePlan assignablePlan, string name)
        {
            if (assignablePlan == null)
            {
                throw new ArgumentNullException(nameof(assignablePlan));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            name = name.Trim(); // only sometimes does the service do this for us
            // When Plans is null this returns null, not an empty sequence, and null plans inside
            // the tree are skipped by the ?. in the filter.
            return assignablePlan.Plans
                ?.FlattenTree(plan => plan.Plans)
                .Where(plan => plan?.Name?.Equals(name, StringComparison.Ordinal) == true)
                .Select(p => p);
        }

        public static PlanValue GetPlanValueById(this AssignablePlan assignablePlan, int id)
        {
            if (assignablePlan == null)
            {
                throw new ArgumentNullException(nameof(assignablePlan));
            }

            // The result is null both when Plans is null and when no plan in the flattened tree
            // has the id. When ids repeat, the first in traversal order wins.
            return assignablePlan.Plans?.FlattenTree(plan => plan.Plans)
                .Where(plan => plan?.Id == id).FirstOrDefault();
        }
    }
}
