/*
 * Configuration element with name and value attributes, stored in the base property bag under
 * those attribute names.
 */
using System.Configuration;


namespace Jalvono.MAX.Common.Utilities
{
	public class DiagnosticSetting : ConfigurationElement
	{
		[ConfigurationProperty("name")]
		public string DiagnosticName
		{
			get { return (string)base["name"]; }
			set { base["name"] = value; }
		}

		[ConfigurationProperty("value")]
		public string TraceLevelValue
		{
			get { return (string)base["value"]; }
			set { base["value"] = value; }
		}
	}
}
