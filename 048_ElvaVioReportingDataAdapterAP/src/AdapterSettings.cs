namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;

    /// <summary>
    /// Contains settings for the Report Adapter.
    /// </summary>
    internal class AdapterSettings
    {
        /// <summary>
        /// May be null; every property then falls back to its default.
        /// </summary>
        private readonly ISettingsProvider applicationSettingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterSettings"/> class.
        /// </summary>
        /// <param name="applicationSettingsProvider">The application-level settings provider.</param>
        public AdapterSettings(ISettingsProvider applicationSettingsProvider)
        {
            this.applicationSettingsProvider = applicationSettingsProvider;
        }

        /// <summary>
        /// Gets the threshold for checking a scan result's factual cell count against a potential resource exhaustion state.
        /// </summary>
        public int RestrictedDefaultScanCellThreshold => this.applicationSettingsProvider?.GetValue<int>("RestrictedDefaultScanCellThreshold") ?? 0;

        /// <summary>
        /// Gets a value indicating whether XML files should count as data sources for report instances with data.
        /// </summary>
        public bool EnableInstanceXmlDataSource => this.applicationSettingsProvider?.GetValue<bool>("EnableInstanceXmlDataSource") ?? false;

        /// <summary>
        /// Gets the threshold for checking a scan result's cube element count against a potential resource exhaustion state.
        /// </summary>
        public int RestrictedDefaultScanElementThreshold => this.applicationSettingsProvider?.GetValue<int>("RestrictedDefaultScanElementThreshold") ?? 0;

        /// <summary>
        /// Gets a value indicating whether debug features are enabled, such as the close period criteria comparison between arbitrary periods in the review grid.
        /// </summary>
        public bool AreDebugFeaturesEnabled => this.applicationSettingsProvider?.GetValue<bool>("EnableDebugFeatures") ?? false;

        /// <summary>
        /// Gets a value indicating whether XML files should supercede the default planning data provider behavior.
        /// </summary>
        public bool EnableXmlDataSource => this.applicationSettingsProvider?.GetValue<bool>("EnableXmlDataSource") ?? false;

        /// <summary>
        /// Gets the path to write responses from the API to.
        /// </summary>
        public string RequestResponseOutputPath => this.applicationSettingsProvider?.GetValue("RequestResponseOutputPath");

        /// <summary>
        /// Gets the timeout override for requests to the Planning API (in seconds).
        /// </summary>
        public int RequestTimeoutOverride => this.applicationSettingsProvider?.GetValue<int>("RequestTimeout") ?? 0;

        /// <summary>
        /// Gets detail limit.
        /// </summary>
        public int ShowDetailsLimit => this.applicationSettingsProvider?.GetValue<int>("ShowDetailLimit", 300000) ?? 300000;

        /// <summary>
        /// Gets a value indicating whether element caching should be enabled.
        /// </summary>
        public bool EnableElementCaching => this.applicationSettingsProvider?.GetValue<bool>("EnableElementCaching", true) ?? true;

        /// <summary>
        /// Gets when the debug files of a request are kept.
        /// </summary>
        public LogMode LogMode => this.applicationSettingsProvider?.GetValue<LogMode>("LogMode") ?? LogMode.None;

        /// <summary>
        /// Gets a value indicating whether the debug files of requests that were fast enough are kept too.
        /// </summary>
        public bool LowLatencyContainerDebugFiles => this.applicationSettingsProvider?.GetValue<bool>("LowLatencyContainerDebugFiles") ?? false;

        /// <summary>
        /// Gets the duration (in milliseconds) from which a request counts as slow.
        /// </summary>
        public int LatencyThresholdInMilliseconds => this.applicationSettingsProvider?.GetValue<int>("LatencyThresholdInMilliseconds") ?? 0;
    }
}
