/*
 * Carries the logging and metrics logger configurations plus extra string pairs; the values are
 * set only at initialization.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class DataSourceLoggingInfo
    {
        public ILoggerConfiguration LoggerConfiguration { get; init; }
        public ILoggerConfiguration MetricsLoggerConfiguration { get; init; }

        public KeyValuePairEnumerable<string, string> AdditionalInfo { get; init; }
    }
}
