using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace ExcelHost
{
    /// <summary>
    /// The add-ins the host can load, as Office finds them through their registration: the
    /// add-in's assembly, whose start class carries the VSTO start-up attribute, and the registry
    /// key its settings are kept in.
    /// </summary>
    public sealed class AddInCatalog
    {
        private static readonly Dictionary<string, AddInCatalog> Entries = new Dictionary<string, AddInCatalog>(StringComparer.OrdinalIgnoreCase)
        {
            ["planning"] = new AddInCatalog("ElvaVio.Planning.ExcelAddIn.dll", @"SOFTWARE\ElvaVio", null),
            ["reporting"] = new AddInCatalog("CrossfireDesigner.dll", @"Software\ElvaVio\OfficeConnect", "CrossfireDesigner.dll.config", "UpdateUrl", @"reporting\updates"),
        };

        private AddInCatalog(string assemblyFile, string settingsKey, string configurationFile, string updateUrlSetting = null, string updateFolder = null)
        {
            this.AssemblyFile = assemblyFile;
            this.SettingsKey = settingsKey;
            this.ConfigurationFile = configurationFile;
            this.UpdateUrlSetting = updateUrlSetting;
            this.UpdateFolder = updateFolder;
        }

        public static IEnumerable<string> Names => Entries.Keys;

        /// <summary>
        /// Gets the file of the add-in's assembly, beside the host.
        /// </summary>
        public string AssemblyFile { get; }

        /// <summary>
        /// Gets the current user's registry key that holds the add-in's settings.
        /// </summary>
        public string SettingsKey { get; }

        /// <summary>
        /// Gets the add-in's configuration file beside the host, or <c>null</c> when the add-in has
        /// none. Office runs such an add-in in an application domain of its own that reads this file
        /// as its configuration.
        /// </summary>
        public string ConfigurationFile { get; }

        /// <summary>
        /// Gets the setting in which the add-in's installer writes where the add-in looks for its
        /// updates, or <c>null</c>.
        /// </summary>
        public string UpdateUrlSetting { get; }

        /// <summary>
        /// Gets the folder beside the host that stands in for the add-in's update location: it
        /// holds the update definition of the installed version.
        /// </summary>
        public string UpdateFolder { get; }

        public static bool Contains(string name) => name != null && Entries.ContainsKey(name);

        public static AddInCatalog Get(string name) => Entries[name];

        /// <summary>
        /// Finds the add-in's start class: the class marked with the start-up attribute.
        /// </summary>
        public Type FindStartClass()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.AssemblyFile));
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Types that need an assembly this runtime lacks (WPF under Mono) stay unloaded.
                types = exception.Types.Where(t => t != null).ToArray();
            }

            return types.Single(t => t.GetCustomAttributes(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute), false).Any());
        }

        /// <summary>
        /// Writes settings into the add-in's registry key, as its installer or an administrator
        /// would.
        /// </summary>
        public void WriteSettings(IEnumerable<KeyValuePair<string, string>> settings)
        {
            if (this.UpdateUrlSetting != null && !settings.Any(s => s.Key == this.UpdateUrlSetting))
            {
                // As the installer does, the update location is set: here the folder beside the host.
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.UpdateFolder.Replace('\\', Path.DirectorySeparatorChar));
                settings = settings.Concat(new[] { new KeyValuePair<string, string>(this.UpdateUrlSetting, new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri) });
            }

            if (!settings.Any())
            {
                return;
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.SettingsKey))
            {
                foreach (var setting in settings)
                {
                    key.SetValue(setting.Key, setting.Value);
                }
            }
        }
    }
}
