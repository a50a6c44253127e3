namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Contains helper methods for loading product configuration values.
    /// </summary>
    /// <remarks>
    /// This class is complementary to the <see cref="ApplicationConfiguration"/> class.
    /// This class uses lazy loading to retrieve the configuration values on demand.
    /// This class is thread-safe.  
    /// The is not exactly an implementation of the singleton pattern.
    /// </remarks>
    public sealed class ConfigurationInfo
    {
        /// <summary>
        /// Custom header name for passing it in HTTP requests
        /// </summary>
        public const string CustomAppNameHeaderName = "X-Custom-App-Name";

        private int? dataAdapterId;
        private readonly IApplicationConfiguration configuration;
        private string appNameSuffix;
        private bool? isMachineInstall;
        private bool? isInternal;
        private bool? isPresentationBatchingEnabled;
        private BuildVariant? buildVariant;
        private TimeSpan? timeout;
        private TimeSpan? presentationTimeout;
        private int? presentationBatchCellCount;
        /// <summary>
        /// Replaced on every InitializeConfiguration call. Instances already obtained keep their
        /// old cached values.
        /// </summary>
        private static Lazy<ConfigurationInfo> instance;

        /// <summary>
        /// Initializes the configuration.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        public static void InitializeConfiguration(ISettingsProvider settingsProvider)
        {
            // The null check on the provider runs only when Instance is first read, not here.
            instance = new Lazy<ConfigurationInfo>(() => new ConfigurationInfo(new ApplicationConfiguration(Throw.IfNull(settingsProvider, nameof(settingsProvider)))));
        }

        /// <summary>Gets the instance.</summary>
        /// <value>The instance.</value>
        /// <exception cref="System.InvalidOperationException">ConfigurationInfo is not initialized. Call InitializeConfiguration first.</exception>
        public static ConfigurationInfo Instance
        {
            get
            {
                // Reading before initialization yields null, which is reported as an
                // InvalidOperationException below.
                var value = instance?.Value;

                if (value == null)
                {
                    // Note: this is a programming error and therefore not wrapped in ProductConfigurationException intentionally.
                    throw new InvalidOperationException($"{nameof(ConfigurationInfo)} is not initialized. Call {nameof(InitializeConfiguration)} first.");
                }

                return value;
            }
        }

        /// <summary>
        /// Gets the get Data Adapter identifier.
        /// </summary>
        /// <value>
        /// The data adapter id.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'DataAdapterId' configuration value is missing or invalid.</exception>
        public int DataAdapterId
        {
            get
            {
                // An invalid id is never cached. SetDataAdapter throws before storing it, so
                // later reads try the setting again and throw while it stays invalid.
                if (!this.dataAdapterId.HasValue)
                {
                    this.SetDataAdapter();
                }

                return this.dataAdapterId.Value;
            }
        }

        /// <summary>
        /// Gets the type of the build.
        /// </summary>
        /// <value>
        /// The type of the build.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'BuildVariant' configuration value is missing or invalid.</exception>
        public BuildVariant BuildVariant
        {
            get
            {
                // Each nullable field caches the first value read. Later changes to the underlying
                // settings are not seen by this instance.
                this.buildVariant ??= this.configuration.BuildVariant;

                return this.buildVariant.Value;
            }
        }

        /// <summary>
        /// Gets the application name suffix.
        /// </summary>
        /// <value>
        /// The application name suffix.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'AppNameSuffix' configuration value is missing or invalid.</exception>
        public string AppNameSuffix
        {
            get
            {
                {
                    // Null or empty suffixes are never cached, so a missing setting is read again
                    // on every access.
                    if (string.IsNullOrEmpty(this.appNameSuffix))
                    {
                        this.appNameSuffix = this.configuration.AppNameSuffix;
                    }

                    return this.appNameSuffix;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether office connect has been machine wide installed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is machine installation; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'IsMachineInstallation' configuration value is missing or invalid.</exception>
        public bool IsMachineInstallation
        {
            get
            {
                {
                    this.isMachineInstall ??= this.configuration.IsMachineInstallation;

                    return this.isMachineInstall.Value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this PA environment is internal.
        /// </summary>
        /// <value>
        /// <c>true</c> if this PA environment is internal; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'IsInternal' configuration value is missing or invalid.</exception>
        public bool IsInternal
        {
            get
            {
                this.isInternal ??= this.configuration.IsInternal;

                return this.isInternal.Value;
            }
        }

        /// <summary>Gets the timeout.</summary>
        /// <value>The timeout.</value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'Timeout' configuration value is missing or invalid.</exception>
        public TimeSpan Timeout
        {
            get
            {
                this.timeout ??= this.configuration.Timeout;

                return this.timeout.Value;
            }
        }

        /// <summary>Gets the presentation timeout.</summary>
        /// <value>The presentation timeout.</value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'PresentationTimeoutInMinutes' configuration value is missing or invalid.</exception>
        public TimeSpan PresentationTimeout
        {
            get
            {
                this.presentationTimeout ??= this.configuration.PresentationTimeout;

                return this.presentationTimeout.Value;
            }
        }

        /// <summary>Gets the presentation batch cell count.</summary>
        /// <value>The presentation batch cell count.</value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'PresentationBatchCellCount' configuration value is missing or invalid.</exception>
        public int PresentationBatchCellCount
        {
            get
            {
                this.presentationBatchCellCount ??= this.configuration.PresentationBatchCellCount;

                return this.presentationBatchCellCount.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is presentation batching enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is presentation batching enabled; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'IsPresentationBatchingEnabled' configuration value is missing or invalid.</exception>
        public bool IsPresentationBatchingEnabled
        {
            get
            {
                this.isPresentationBatchingEnabled ??= this.configuration.IsPresentationBatchingEnabled;

                return this.isPresentationBatchingEnabled.Value;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="ConfigurationInfo" /> class.</summary>
        /// <param name="configuration">The configuration.</param>
        /// <exception cref="System.ArgumentNullException">configuration</exception>
        internal ConfigurationInfo(IApplicationConfiguration configuration)
        {
            this.configuration = Throw.IfNull(configuration, nameof(configuration));
        }

        /// <summary>Sets the data adapter.</summary>
        /// <exception cref="ElvaVio.Common.ProductConfigurationException">'Data Adapter Id' configuration value is missing or invalid.</exception>
        private void SetDataAdapter()
        {
            // The value is validated before it is assigned. A negative id is not cached.
            var id = this.configuration.DataAdapterId;

            // Zero is accepted. Only negative ids, such as the -1 default, are rejected.
            if (id < 0)
            {
                throw new ProductConfigurationException("Data Adapter Id configuration value is missing or invalid.");
            }

            this.dataAdapterId = id;
        }
    }
}
