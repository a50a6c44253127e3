/*
 * Sends a set of metric properties to a Microsoft logger as the state of one Information entry.
 * Empty sets are skipped.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Common
{
    internal class CustomMetricsLogger : IMetricsLogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        /// <summary>
        /// Starts at zero and rises by one for each logged metric, so the first entry gets event id
        /// 0 and the next gets 1.
        /// </summary>
        private int eventIdCounter;

        public CustomMetricsLogger(Microsoft.Extensions.Logging.ILogger logger)
        {
            this.logger = logger;
        }

        public void LogMetric(IEnumerable<KeyValuePair<string, object>> properties)
        {
            if (properties.Any())
            {
                logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(this.eventIdCounter++), properties, null, null);
            }
        }
    }
}
