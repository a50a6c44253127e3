namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using ElvaVio.Common;

    public static class InstanceExtensions
    {
        /// <summary>
        /// Gets the instance code of the given instance
        /// </summary>
        /// <param name="dataInstance">The instance from which the instance code should be fetched</param>
        public static string GetInstanceCode<T>(this Instance<T> dataInstance) where T : Instance<T>
        {
            if (dataInstance == null) throw new ArgumentNullException(nameof(dataInstance));
            // Ids that are not planning identities give null instead of throwing.
            PlanningInstanceIdentity planningId = dataInstance.Id as PlanningInstanceIdentity;
            return planningId == null ? null : planningId.Code;
        }

    }
}
