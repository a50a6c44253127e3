/*
 * Reads the name and value of each entry under switches in the system.diagnostics configuration
 * section into DiagnosticSetting objects, keeping their configuration order. Returns null when
 * that section cannot be read as a ConfigurationSection, and an empty list when the section exists
 * but has no switches.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Jalvono.MAX.Common.Utilities
{
	public class AvailableDiagnosticsConfigSection : ConfigurationSection
	{
		public static List<DiagnosticSetting> GetDiagnosticSettings()
		{
			List<DiagnosticSetting> diagnosticSettingList = null;
            ConfigurationSection diagnosticsConfigSection = ConfigurationManager.GetSection("system.diagnostics") as ConfigurationSection;
			if(diagnosticsConfigSection != null)
			{
                // The elements are read through ElementInformation.Properties by name, so the
                // section's own type does not have to expose them.
                var configurationElementCollection = diagnosticsConfigSection.ElementInformation.Properties["switches"].Value as ConfigurationElementCollection;

                diagnosticSettingList = new List<DiagnosticSetting>();
                foreach (ConfigurationElement configurationElement in configurationElementCollection)
				{
                    diagnosticSettingList.Add(new DiagnosticSetting()
                                                  {
                                                      DiagnosticName = configurationElement.ElementInformation.Properties["name"].Value.ToString(),
											TraceLevelValue = configurationElement.ElementInformation.Properties["value"].Value.ToString()
										});
				}
			}
			return diagnosticSettingList;
		}
	}
}
