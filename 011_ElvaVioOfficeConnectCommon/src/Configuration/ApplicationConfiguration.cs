namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Represents the application configuration.
    /// </summary>
    /// <remarks>This configuration can be used for the libraries: Common, Connection, OfficeConnect.Common, etc.</remarks>
    public sealed class ApplicationConfiguration : IApplicationConfiguration
    {
        private readonly ISettingsProvider settingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationConfiguration"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <exception cref="ArgumentNullException">settingsProvider</exception>
        public ApplicationConfiguration(ISettingsProvider settingsProvider)
        {
            // Every property reads the provider on each access. ConfigurationInfo caches the
            // results.
            this.settingsProvider = Throw.IfNull(settingsProvider, nameof(settingsProvider));
        }

        /// <inheritdoc cref="IApplicationConfiguration.AppNameSuffix"/>
        public string AppNameSuffix => this.settingsProvider.GetValue("AppNameSuffix");

        /// <inheritdoc cref="IApplicationConfiguration.DataAdapterId"/>
        public int DataAdapterId => this.settingsProvider.GetValue("DataAdapterId", -1);

        /// <inheritdoc cref="IApplicationConfiguration.IsMachineInstallation"/>
        public bool IsMachineInstallation => this.settingsProvider.GetValue("IsMachineInstallation", false);

        /// <inheritdoc cref="IApplicationConfiguration.BuildVariant"/>
        public BuildVariant BuildVariant => this.settingsProvider.GetValue("BuildVariant", BuildVariant.None);

        /// <inheritdoc cref="IApplicationConfiguration.IsInternal"/>
        public bool IsInternal => this.settingsProvider.GetValue("IsInternal", false);

        /// <inheritdoc cref="IApplicationConfiguration.Timeout"/>
        public TimeSpan Timeout => TimeSpan.FromSeconds(this.settingsProvider.GetValue("Timeout", 3600));

        /// <inheritdoc cref="IApplicationConfiguration.PresentationTimeout"/>
        public TimeSpan PresentationTimeout => TimeSpan.FromMinutes(this.settingsProvider.GetValue("PresentationTimeoutInMinutes", 30));

        /// <inheritdoc cref="IApplicationConfiguration.PresentationBatchCellCount"/>
        public int PresentationBatchCellCount => this.settingsProvider.GetValue("PresentationBatchCellCount", 100000);

        /// <inheritdoc cref="IApplicationConfiguration.IsPresentationBatchingEnabled"/>
        public bool IsPresentationBatchingEnabled => this.settingsProvider.GetValue("IsPresentationBatchingEnabled", false);
    }
}
