/*
 * Resolves the update URL from an ordered list of sources and caches the first non-null result.
 * Create builds the default order: the registry UpdateUrl value comes first and the
 * configuration-manager ProductUpdateUrl setting second, so a registry value overrides the
 * configuration file. The lookup runs on the first read of ProductUpdateUrl, and it throws
 * ProductConfigurationException when no source gives a URL.
 */
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using ElvaVio.Common;
    using ElvaVio.Common.Windows;
    using System;
    using System.Collections.Generic;

    public sealed class ProductUpdateConfigurationProvider : IProductUpdateConfiguration
    {
        private readonly IEnumerable<IProductUpdateConfiguration> productUpdateConfigurations;
        private Uri productUpdateUri;

        public Uri ProductUpdateUrl
        {
            get
            {
                // A failed lookup leaves the cache null, so the next read asks every source again
                // and throws again if all of them still return null.
                if (productUpdateUri is null)
                {
                    SetProductUpdateUri();
                }

                return productUpdateUri;
            }
        }

        public ProductUpdateConfigurationProvider(IEnumerable<IProductUpdateConfiguration> productUpdateConfigurations)
        {
            this.productUpdateConfigurations = productUpdateConfigurations ?? throw new ArgumentNullException(nameof(productUpdateConfigurations));
        }

        public static ProductUpdateConfigurationProvider Create()
        {
            var registryProductUpdateConfiguration = new RegistryProductUpdateConfiguration();
            var configurationManagerSettingsProvider = new ConfigurationManagerSettingsProvider();
            var productUpdateConfiguration = new ProductUpdateConfiguration(configurationManagerSettingsProvider);

            return new ProductUpdateConfigurationProvider(new List<IProductUpdateConfiguration>()
            {
                registryProductUpdateConfiguration,
                productUpdateConfiguration
            });
        }

        private void SetProductUpdateUri()
        {
            Uri productUpdateUri = null;

            foreach (var configuration in productUpdateConfigurations)
            {
                // Null entries in the list are skipped. An exception thrown by a source is not
                // caught here.
                if (configuration?.ProductUpdateUrl != null)
                {
                    productUpdateUri = configuration.ProductUpdateUrl;
                    break;
                }
            }

            if (productUpdateUri == null)
            {
                throw new ProductConfigurationException("Application configuration isn't valid. The ProductUpdateUrl setting doesn't contain a valid URL.");
            }

            this.productUpdateUri = productUpdateUri;
        }
    }
}
