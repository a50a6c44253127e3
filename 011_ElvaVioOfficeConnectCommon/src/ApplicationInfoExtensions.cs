/*
 * Converts an ApplicationInfo into key/value pairs for logging. It yields one fixed key per
 * property, skipping any property whose value is null or empty.
 */
using System.Collections.Generic;
using ElvaVio.Common;


namespace ElvaVio.OfficeConnect.Common;

public static class ApplicationInfoExtensions
	{
		/// <summary>
		/// Iterator method, so the null check runs when enumeration starts, not at call time. Pairs
		/// come in the order Version, Platform, ApplicationName, UserAgent.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> ToNamedLoggingProperties(this ApplicationInfo applicationInfo)
		{
			Throw.IfNull(applicationInfo, "applicationInfo");
			if (!string.IsNullOrEmpty(applicationInfo.Version))
			{
				yield return KeyValuePair.Create("ApplicationVersion", applicationInfo.Version);
			}
			if (!string.IsNullOrEmpty(applicationInfo.Platform))
			{
				yield return KeyValuePair.Create("Platform", applicationInfo.Platform);
			}
			if (!string.IsNullOrEmpty(applicationInfo.ApplicationName))
			{
				yield return KeyValuePair.Create("ApplicationName", applicationInfo.ApplicationName);
			}
			if (!string.IsNullOrEmpty(applicationInfo.UserAgent))
			{
				yield return KeyValuePair.Create("UserAgent", applicationInfo.UserAgent);
			}
		}
	}
