namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents the planning constants for folders
    /// </summary>
    public static class PlanningConstants
    {
        /// <summary>
        /// The company named folder constant used when company folder has been unified or to preserve standard folder name for both planning and prism.
        /// </summary>
        public const string CompanyFolder = "ElvaVio";

        /// <summary>
        /// The planning-named folder constant, used when preservation of old planning name is desired, or when company field has been split to differentiated planning and prism folders.
        /// </summary>
        public const string PlanningFolder = "Planning";
    }
}
