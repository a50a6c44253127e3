/*
 * Pairs a report element node with its navigation info. Before storing them, the element goes
 * through Throw.IfNull and the info sequence through Throw.IfNullOrEmpty.
 */
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ElementNavigationResult
    {
        public ElementNavigationResult(IReportElementNode element, IEnumerable<ElementNavigationInfo> navigationInfo)
        {
            Element = Throw.IfNull(element, nameof(element));
            NavigationInfo = Throw.IfNullOrEmpty(navigationInfo, nameof(navigationInfo));
        }

        public IReportElementNode Element { get; }

        public IEnumerable<ElementNavigationInfo> NavigationInfo { get; }
    }
}
