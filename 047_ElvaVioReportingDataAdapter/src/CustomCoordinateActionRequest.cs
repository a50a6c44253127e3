using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Adds a payload to an ordinary coordinate action request. Action id and elements are still
    /// checked by the base constructor.
    /// </summary>
    public class CustomCoordinateActionRequest : CoordinateActionRequest
    {
        public CustomCoordinateActionRequest(Identity actionId, IEnumerable<ReportElement> coordinateElements,
            CustomCoordinateActionPayload payload) : base(
            actionId, coordinateElements)
        {
            // The payload gets no check, so it may be null.
            Payload = payload;
        }

        public CustomCoordinateActionPayload Payload { get; }
    }
}
