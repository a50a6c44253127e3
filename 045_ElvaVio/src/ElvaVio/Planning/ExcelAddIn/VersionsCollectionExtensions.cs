using System;
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Lookups of versions by their second key, the name.
    /// </summary>
    internal static class VersionsCollectionExtensions
    {
        /// <summary>
        /// Returns the version with the name, or null.
        /// </summary>
        public static Version GetValue(this VersionsCollection versions, string versionName)
        {
            if (versions == null)
            {
                throw new ArgumentNullException(nameof(versions));
            }

            return string.IsNullOrEmpty(versionName) ? null : versions.FirstOrDefault(v => string.Equals(v.Name, versionName, StringComparison.Ordinal));
        }
    }
}
