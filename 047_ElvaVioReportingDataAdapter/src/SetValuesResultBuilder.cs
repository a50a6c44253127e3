/*
 * Builder for SetValuesResult that owns a single result instance and adds messages tied to a
 * coordinate. The identities, message type and text are checked in that order before a
 * ResultMessage is created, so invalid input throws without changing the result.
 */
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class SetValuesResultBuilder : ResultBuilder<SetValuesResult>
    {
        public override SetValuesResult Result { get; } = new SetValuesResult();

        public void AddCoordinateMessage(IEnumerable<ReportElementIdentity> elements, ResultMessageType messageType, string message)
        {
            this.AddCoordinateMessage(elements, messageType, message, null);
        }

        public void AddCoordinateMessage(IEnumerable<ReportElementIdentity> elements, ResultMessageType messageType, string message, IObjectTag tag)
        {
            Throw.IfNullOrEmpty(elements, "elements");

            if (messageType == ResultMessageType.None)
                throw new System.ArgumentException("Value can't be None.", "messageType");
            Throw.IfNullOrEmpty(message, "message");

            var msg = new ResultMessage(message, messageType, tag);
            this.Result.AddCoordinateMessage(elements, msg);
        }
    }
}
