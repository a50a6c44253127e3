/*
 * Parses a trace level name and passes it to the shared logger, unless parsing fails or the name
 * is Off.
 */
using System;
using System.Diagnostics;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows
{
    public static class TraceUtility
    {
        /// <summary>
        /// Sets the Windows trace level
        /// </summary>
        public static void SetTraceLevel(string traceLevel)
        {
            // Matching is case-sensitive, so "warning" fails to parse and the logger keeps its
            // current level.
            if (Enum.TryParse(traceLevel, out SourceLevels level) && level != SourceLevels.Off)
            {
                Logger.SetTraceLevel(level);
            }
        }
    }
}
