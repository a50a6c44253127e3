using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Creates the settings provider of each data adapter.
    /// </summary>
    public interface IDataAdapterSettingsProviderFactory
    {
        /// <summary>
        /// Creates the settings provider of a data adapter.
        /// </summary>
        /// <param name="identifier">The data adapter ID.</param>
        /// <returns>The settings provider.</returns>
        ISettingsProvider CreateSettingsProvider(int identifier);
    }
}
