/*
 * Supplies the update URL from the ProductUpdateUrl setting of a settings provider and reads it
 * again on every access. Uri.TryCreate with UriKind.Absolute leaves the result null for a missing,
 * relative or malformed value, so a bad setting yields null rather than an exception.
 */
using ElvaVio.Common;
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using System;

    internal sealed class ProductUpdateConfiguration : IProductUpdateConfiguration
    {
        private readonly ISettingsProvider settingsProvider;

        public ProductUpdateConfiguration(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
        }

        public Uri ProductUpdateUrl
        {
            get
            {
                var updateUrlString = settingsProvider.GetValue("ProductUpdateUrl");
                Uri.TryCreate(updateUrlString, UriKind.Absolute, out Uri serviceUrl);

                return serviceUrl;
            }
        }
    }
}
