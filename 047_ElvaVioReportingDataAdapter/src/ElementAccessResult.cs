/*
 * Pairs a report element node with a total count. The constructor stores the values returned by
 * Throw.IfNull and Throw.IfNegative.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ElementAccessResult
    {
        public IReportElementNode Element { get; }

        public int TotalCount { get; }

        public ElementAccessResult(IReportElementNode elements, int count)
        {
            Element = Throw.IfNull(elements, nameof(elements));
            TotalCount = Throw.IfNegative(count, nameof(count));
        }
    }
}
