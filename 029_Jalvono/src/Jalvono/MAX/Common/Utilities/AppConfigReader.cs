/*
 * Resolves the process-wide default trace level from the system.diagnostics switch named Default,
 * and falls back to Warning.
 */
using System;
using System.Diagnostics;
using System.Linq;


namespace Jalvono.MAX.Common.Utilities
{
	public static class AppConfigReader
	{
		private const string defaultLevel = "Default"; //== Server side trace level 
		private static readonly object syncObj = new object();
		
        public static TraceLevel GetDefaultTraceLevel()
		{
            TraceLevel traceLevel = TraceLevel.Warning; 
			try
			{
				// Holding the lock means concurrent callers read the configuration one at a time.
				lock (syncObj)
				{
					var diagnosticSettingList = AvailableDiagnosticsConfigSection.GetDiagnosticSettings();
					if(diagnosticSettingList != null)
					{
                         var defaultTraceLevel = diagnosticSettingList.Where(x => x.DiagnosticName.Equals(defaultLevel)).Select(x => x.TraceLevelValue).FirstOrDefault();
                         if (!string.IsNullOrEmpty(defaultTraceLevel))
                         {
                             // The value must be an integer: "4" becomes Verbose. Text such as
                             // "Verbose" makes Int32.Parse throw; the error is logged and Warning
                             // is returned.
                             traceLevel = (TraceLevel)(Int32.Parse(defaultTraceLevel));
                         }
					}
				}
			}
			catch (Exception exc)
			{
                TraceUtility.WriteLineError(exc.Message);
			}
			return traceLevel;
		}
	}
}
