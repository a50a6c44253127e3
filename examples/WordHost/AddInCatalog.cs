using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WordHost
{
    /// <summary>
    /// The add-ins the host can load, as Word finds them through their registration: the add-in's
    /// assembly, whose start class carries the VSTO start-up attribute.
    /// </summary>
    public sealed class AddInCatalog
    {
        private static readonly Dictionary<string, AddInCatalog> Entries = new Dictionary<string, AddInCatalog>(StringComparer.OrdinalIgnoreCase)
        {
            ["designer"] = new AddInCatalog("Briterel.Crossfire.WordDesigner.dll"),
        };

        private AddInCatalog(string assemblyFile)
        {
            this.AssemblyFile = assemblyFile;
        }

        public static IEnumerable<string> Names => Entries.Keys;

        /// <summary>
        /// Gets the file of the add-in's assembly, beside the host.
        /// </summary>
        public string AssemblyFile { get; }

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
    }
}
