/*
 * Declares an organization hierarchy identity that adds no state or logic, forwarding each
 * constructor to PlanningElementIdentity and marking itself as IOrganizationHierarchyIdentity.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Runtime.CompilerServices;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The Identity class for OrganizationHierarchy.
    /// </summary>
    public class OrganizationHierarchyIdentity : PlanningElementIdentity, IOrganizationHierarchyIdentity
    {
        /// <summary>
        /// Passes the id and element type straight to the base constructor.
        /// </summary>
        public OrganizationHierarchyIdentity(String id, PlanningElementType planningElementType)
            : base(id, planningElementType)
        {
        }

        /// <summary>
        /// Forwards the uncategorized flag unchanged along with the id and type.
        /// </summary>
        public OrganizationHierarchyIdentity(String id, PlanningElementType planningElementType, Boolean isUncategorized)
            : base(id, planningElementType, isUncategorized)
        {
        }

        /// <summary>
        /// Forwards a rollup mode instead of the flag; no overload takes both.
        /// </summary>
        public OrganizationHierarchyIdentity(String id, PlanningElementType planningElementType, ReportElementRollupMode rollupMode)
            : base(id, planningElementType, rollupMode)
        {
        }
    }
}
