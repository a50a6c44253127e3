/*
 * Asks for one action, given by its identity, to be run on a set of report elements. The
 * constructor passes both values through the Throw helpers and stores what they return.
 */
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class CoordinateActionRequest : Request
    {
        public CoordinateActionRequest(Identity actionId, IEnumerable<ReportElement> coordinateElements)
        {
            ActionId = Throw.IfNull(actionId, nameof(actionId));
            CoordinateElements = Throw.IfNullOrEmpty(coordinateElements, nameof(coordinateElements));
        }

        public Identity ActionId { get; }

        public IEnumerable<ReportElement> CoordinateElements { get; }
    }
}
