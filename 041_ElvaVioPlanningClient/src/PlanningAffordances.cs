namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Names of the affordances of the planning service.
    /// </summary>
    public static class PlanningAffordances
    {
        /// <summary>
        /// The affordance replacing data access control.
        /// </summary>
        public const string DataAccessControlReplacement = "usePerformantRollupFunction";

        /// <summary>
        /// The affordance allowing write back.
        /// </summary>
        public const string CanWrite = "enableWriteBack";
    }
}
