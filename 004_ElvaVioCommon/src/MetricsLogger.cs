using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    /// <summary>
    /// Records metrics (named properties such as the metric type and action) with the metrics
    /// loggers set up with <see cref="Configure"/>; until then, and after a null configuration,
    /// metrics are dropped.
    /// </summary>
    public static class MetricsLogger
    {
        private static ILoggerFactory loggerFactory;
        private static IMetricsLogger configuredLogger;

        /// <summary>
        /// Sends metrics, from now on, to the loggers that <paramref name="configuration"/> sets
        /// up, in place of those of an earlier call; null stops that.
        /// </summary>
        public static void Configure(ILoggerConfiguration configuration)
        {
            ILoggerFactory factory = Logger.CreateLoggerFactory(configuration);
            ILoggerFactory previous = Interlocked.Exchange(ref loggerFactory, factory);
            configuredLogger = factory == null ? null : new CustomMetricsLogger(factory.CreateLogger(Logger.CategoryName));
            previous?.Dispose();
        }

        /// <summary>
        /// Records one metric.
        /// </summary>
        public static void Log(IEnumerable<KeyValuePair<string, object>> metricProperties)
        {
            Throw.IfNull(metricProperties, nameof(metricProperties));
            configuredLogger?.LogMetric(metricProperties);
        }
    }
}
