using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public static class SettingProviderExtensions
    {
        /// <summary>
        /// Used when the setting is absent; for example, a report that expands to 300000 cells is
        /// over this limit.
        /// </summary>
        public const int DefaultMaximumExpansionCount = 275000;

        /// <summary>
        /// Gets the maximum allow expansion count.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>The maximum expansion count.</returns>
        public static int GetMaximumExpansionCount(this ISettingsProvider settingsProvider)
        {
            Throw.IfNull(settingsProvider, nameof(settingsProvider));
            // The key must match the stored setting name exactly; a misspelled key silently falls
            // back to the default.
            return settingsProvider.GetValue("MaximumExpansionCount", DefaultMaximumExpansionCount);
        }
    }
}
