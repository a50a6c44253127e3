using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Helper for logging the events related to TraceEventType: Error, Warning, Information, Critical and Verbose
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Creates the log exporter with the Windows DW app
        /// </summary>
        public static EventLogExporter CreateLogExporter()
        {
            // The event log exporter reads the shared source name and the category ids defined in
            // EventLogConstants (1, 2, 3, 6), with a 30-minute span.
            return new EventLogExporter(ProductInfo.ProductNameShort, new string[] { EventLogConstants.SourceName },
                new int[] { 20 }, new int[] { 1, 2, 3, 6 },
                TimeSpan.FromMinutes(30), true, true, true);
        }
    }
}
