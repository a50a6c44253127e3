/*
 * Describes one metric and enumerates its set fields as named key/value pairs. Only non-empty
 * strings, a MetricValue that has a value, and non-null Details are yielded, always in the same
 * fixed order. Unset fields simply produce no pair.
 */
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common;

public class MetricData : IEnumerable<KeyValuePair<string, object>>, IEnumerable
{
	public string MetricType { get; init; }

	public double? MetricValue { get; init; }

	public string Component { get; init; }

	public IEnumerable<KeyValuePair<string, string>> Details { get; init; }

	public string ActionType { get; init; }

	public string CorrelationId { get; init; }

    /// <summary>
    /// Details is yielded as a single entry holding the whole sequence, not flattened. An empty but
    /// non-null Details still yields that entry. Setting only MetricType yields exactly one pair.
    /// </summary>
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        if (!string.IsNullOrEmpty(MetricType))
        {
            yield return new KeyValuePair<string, object>("MetricType", MetricType);
        }

        // A value of 0 is still emitted; only null is skipped.
        if (MetricValue.HasValue)
        {
            yield return new KeyValuePair<string, object>("MetricValue", MetricValue.Value);
        }

        if (!string.IsNullOrEmpty(Component))
        {
            yield return new KeyValuePair<string, object>("Component", Component);
        }

        if (!string.IsNullOrEmpty(ActionType))
        {
            yield return new KeyValuePair<string, object>("ActionType", ActionType);
        }

        if (!string.IsNullOrEmpty(CorrelationId))
        {
            yield return new KeyValuePair<string, object>("CorrelationId", CorrelationId);
        }

        if (Details != null)
        {
            yield return new KeyValuePair<string, object>("Details", Details);
        }
    }
    

        IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
