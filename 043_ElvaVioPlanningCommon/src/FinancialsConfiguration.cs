/*
 * Reads the financials API version once from the application's appSettings and shares it through a
 * single lazily created instance.
 */
namespace ElvaVio.Planning.Common
{
    using System;
    using System.Configuration;

    internal sealed class FinancialsConfiguration
    {
        private FinancialsConfiguration()
        {
            // Yields null when the key is absent, and the value is fixed for the process lifetime.
            this.FinancialsApiVersion = ConfigurationManager.AppSettings.Get("FinancialsApiVersion");
        }

        public static FinancialsConfiguration Instance 
        { 
            get 
            { 
                return configurationInstance.Value; 
            } 
        }

        public string FinancialsApiVersion { get; }

        /// <summary>
        /// Default Lazy thread safety runs the constructor once, even when several threads first
        /// read Instance together.
        /// </summary>
        private static readonly Lazy<FinancialsConfiguration> configurationInstance =
            new Lazy<FinancialsConfiguration>(() =>
            {
                return new FinancialsConfiguration();
            });
    }
}
