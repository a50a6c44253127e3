/*
 * Contract that records one metric as a sequence of named property values.
 */
using System.Collections.Generic;

namespace ElvaVio.Common
{
    public interface IMetricsLogger
    {
        void LogMetric(IEnumerable<KeyValuePair<string, object>> metricProperties);
    }
}
