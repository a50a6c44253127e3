/*
 * Supplies the update URL from the UpdateUrl value, which ApplicationRegistry keeps under its
 * Install key. ApplicationRegistry.Initialize must have run first, otherwise the read throws
 * InvalidOperationException. A missing or non-absolute value yields null.
 */
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using System;

    internal sealed class RegistryProductUpdateConfiguration : IProductUpdateConfiguration
    {
        public RegistryProductUpdateConfiguration() { }

        public Uri ProductUpdateUrl
        {
            get
            {
                Uri.TryCreate(ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.UpdateUrl), UriKind.Absolute, out Uri serviceUrl);
                return serviceUrl;
            }
        }
    }
}
