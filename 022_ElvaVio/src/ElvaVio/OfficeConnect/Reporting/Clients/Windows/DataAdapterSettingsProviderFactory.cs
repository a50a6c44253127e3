using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Contains the settings provider factory implementation for Windows.
    /// </summary>
    public class DataAdapterSettingsProviderFactory : IDataAdapterSettingsProviderFactory
    {
        /// <summary>
        /// Read <see cref="SettingsProviderConfiguration"/> objects for each provider defined in the configuration.
        /// </summary>
        private readonly Dictionary<int, SettingsProviderConfiguration> adapterSettingProviders = new Dictionary<int, SettingsProviderConfiguration>();

        /// <summary>
        /// Attribute for Id.
        /// </summary>
        private const string IdAttribute = "Id";

        /// <summary>
        /// Attribute for settings provider type.
        /// </summary>
        private const string ProviderAttribute = "Provider";

        /// <summary>
        /// Attribute for initialization data for a provider.
        /// </summary>
        private const string InitializationDataAttribute = "InitializeData";

        /// <summary>
        /// Configuration data passed to the factory implementation.
        /// </summary>
        private readonly string configurationData;

        /// <summary>
        /// Name-Value pairs seeded from installer.
        /// </summary>
        private readonly KeyValuePairEnumerable<string, object> seededValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterSettingsProviderFactory"/> class.
        /// </summary>
        /// <param name="configurationData">The configuration data for <see cref="Common.ISettingsProvider"/> implementation.</param>
        public DataAdapterSettingsProviderFactory(string configurationData)
        {
            this.configurationData = configurationData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterSettingsProviderFactory"/> class.
        /// </summary>
        /// <param name="configurationData">The configuration data for <see cref="Common.ISettingsProvider"/> implementation.</param>
        /// <param name="seededValues">The configuration values seeded from installer.</param>
        public DataAdapterSettingsProviderFactory(string configurationData, KeyValuePairEnumerable<string, object> seededValues)
            : this(configurationData)
        {
            this.seededValues = seededValues;
        }

        /// <summary>
        /// Creates a new settings provider.
        /// </summary>
        /// <param name="identifier">The identifier of the settings provider to create.</param>
        /// <returns>The new settings provider instance.</returns>
        public ISettingsProvider CreateSettingsProvider(int identifier)
        {
            // With no configuration, no identifier ever gets a provider.
            if (string.IsNullOrEmpty(this.configurationData))
            {
                return null;
            }

            // The configuration is parsed lazily on the first call and cached; an empty result is
            // parsed again on every call.
            if (this.adapterSettingProviders.Count == 0)
            {
                // Entries are comma-separated; a later entry with the same Id overwrites an
                // earlier one. Example:
                // "Id=1;Provider=Registry;InitializeData=X,Id=2;Provider=Registry" gives two
                // entries.
                var configurationData = this.configurationData.Split(',');
                foreach (var config in configurationData)
                {
                    var settingsProviderConfiguration = SettingsProviderConfiguration.ReadProviderConfiguration(config);
                    if (settingsProviderConfiguration != null)
                    {
                        this.adapterSettingProviders[settingsProviderConfiguration.Id] = settingsProviderConfiguration;
                    }
                }
            }

            // An unknown identifier yields null, never an exception.
            if (!this.adapterSettingProviders.TryGetValue(identifier, out var populatedData) || populatedData == null)
            {
                return null;
            }

            switch (populatedData.ProviderType)
            {
                // Registry is the only provider type handled; every other type yields null.
                case SettingsProviderType.Registry:
                    return new RegistrySettingsProvider(populatedData.InitializeData, new RegistryAccess(), this.seededValues);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A hepler class which server to take the settings provider configuration.
        /// </summary>
        private sealed class SettingsProviderConfiguration
        {
            /// <summary>
            /// Gets the adapter identifier.
            /// </summary>
            public int Id { get; }

            /// <summary>
            /// Gets the settings provider type.
            /// </summary>
            public SettingsProviderType ProviderType { get; }

            /// <summary>
            /// Gets the initialization for the provider.
            /// </summary>
            public string InitializeData { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SettingsProviderConfiguration"/> class.
            /// </summary>
            /// <param name="adapterId">The adapter identifier.</param>
            /// <param name="providerType">The provider type.</param>
            /// <param name="initializeData">The initialize data.</param>
            public SettingsProviderConfiguration(int adapterId, SettingsProviderType providerType, string initializeData)
            {
                this.Id = adapterId;
                this.InitializeData = initializeData;
                this.ProviderType = providerType;
            }

            /// <summary>
            /// reads the settings provider configuration.
            /// </summary>
            /// <param name="configData">The configuration data.</param>
            /// <returns>The setting provider configuration.</returns>
            public static SettingsProviderConfiguration ReadProviderConfiguration(string configData)
            {
                // False means the key did not match, or it matched but had no value (logged), so
                // the caller moves on to the next key check.
                bool ValidateConfigValue(string[] values, string keyAttribute, string errorMessage)
                {
                    if (!string.Equals(keyAttribute, values[0], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    // "Id" or "Id=" counts as a missing value; a value containing '=' keeps only
                    // the text before the second '='.
                    if (values.Length == 1 || string.IsNullOrEmpty(values[1]))
                    {
                        Logger.WriteError(errorMessage);
                        return false;
                    }

                    return true;
                }

                if (string.IsNullOrEmpty(configData))
                {
                    Logger.WriteError("Configuration data is null for data adapter settings factory.");
                    return null;
                }

                // Missing keys keep these defaults, so an entry without Id maps to adapter 0.
                var id = 0;
                var settingProviderType = default(SettingsProviderType);
                var initData = string.Empty;

                var configValues = configData.Split(';');
                foreach (var configValue in configValues)
                {
                    var keyValuePair = configValue.Split('=');
                    if (ValidateConfigValue(keyValuePair, IdAttribute, "Id key must have a value."))
                    {
                        if (!int.TryParse(keyValuePair[1], out id))
                        {
                            Logger.WriteError("Id key must have a valid value.");
                            return null;
                        }
                    }
                    else if (ValidateConfigValue(keyValuePair, ProviderAttribute, "Provider key must have a value."))
                    {
                        // An unparsable provider name leaves the enum default without logging.
                        Enum.TryParse(keyValuePair[1], out settingProviderType);
                    }
                    else if (ValidateConfigValue(keyValuePair, InitializationDataAttribute, "InitializationData key must have a value."))
                    {
                        initData = keyValuePair[1];
                    }
                }

                // A configuration is returned whenever the Id parses, even if all the other keys
                // were absent or invalid.
                return new SettingsProviderConfiguration(id, settingProviderType, initData);
            }
        }
    }
}
