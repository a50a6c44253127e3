namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Report processing options.
    /// </summary>
    public class ReportProcessingOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to remember the expansion members.
        /// </summary>
        public bool UpdateExpansions { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to process dynamic expansion coordinates.
        /// </summary>
        public bool ProcessDynamicExpansionCoordinates { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to update report part row and column groups.
        /// </summary>
        public bool UpdateGroups { get; set; } = true;

        /// <summary>
        /// A static instance of the default report processing options.
        /// </summary>
        public static readonly ReportProcessingOptions Default = new ReportProcessingOptions();

        /// <summary>
        /// A static instance of the report processing options that does not perform structure
        /// update-related operations: updating expansions, gouping, etc.
        /// </summary>
        public static readonly ReportProcessingOptions NoStructureUpdates = new ReportProcessingOptions()
        {
            UpdateExpansions = false,
            UpdateGroups = false,
            ProcessDynamicExpansionCoordinates = false
        };
    }
}
