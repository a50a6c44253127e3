/*
 * Reads setting values from the application configuration by searching the named sections in the
 * order given and then appSettings, so an earlier source shadows a later one. Single lookups go
 * through GetValueInternal, and GetValuePairs lists all values with the same precedence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Collections.Specialized;

namespace ElvaVio.Common
{
    public class ConfigurationManagerSettingsProvider : SettingsProvider
    {
        private readonly List<string> sectionNames = new List<string>();

        public ConfigurationManagerSettingsProvider()
        {
        }

        public ConfigurationManagerSettingsProvider(IEnumerable<string> sectionNames)
        {
            this.sectionNames.AddRange(sectionNames);
        }

        protected override object GetValueInternal(string valueName, object defaultValue)
        {
            Throw.IfNullOrEmpty(valueName, "valueName");

            foreach (var name in sectionNames)
            {
                // A section that is missing, or that is not a NameValueCollection, yields null and
                // is skipped by the null-conditional index.
                var namespacedAppSettings = ConfigurationManager.GetSection(name) as NameValueCollection;
                var val = namespacedAppSettings?[valueName];
                // An empty string found in a section is still returned, because only null moves
                // the search on.
                if (val != null)
                    return val;
            }
            var appSetting = ConfigurationManager.AppSettings[valueName];
            // In appSettings, both a missing key and an empty value fall back to defaultValue.
            return string.IsNullOrEmpty(appSetting) ? defaultValue : appSetting;
        }

        /// <summary>
        /// Lists the values of the sections, in the order given, and then the application settings;
        /// a name listed twice keeps its first value, as in <see cref="GetValueInternal"/>.
        /// </summary>
        public override KeyValuePairEnumerable<string, object> GetValuePairs()
        {
            var pairs = new Dictionary<string, object>();
            foreach (var collection in sectionNames.Select(name => ConfigurationManager.GetSection(name) as NameValueCollection).Append(ConfigurationManager.AppSettings))
            {
                // A missing section gives a null collection, which is treated as having no keys.
                foreach (string key in collection?.AllKeys ?? new string[0])
                {
                    if (!pairs.ContainsKey(key) && collection[key] != null)
                    {
                        pairs.Add(key, collection[key]);
                    }
                }
            }

            return new KeyValuePairEnumerable<string, object>(pairs);
        }
    }
}
