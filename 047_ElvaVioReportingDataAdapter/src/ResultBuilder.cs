/*
 * Base for builders that fill a Result through its internal members, with subclasses supplying the
 * Result instance. SetRequestFailed only clears Success and adds no message. AddMessage rejects a
 * None type or empty text before wrapping the text and an optional tag in a ResultMessage.
 */
using ElvaVio.Common;
using System;

namespace ElvaVio.Reporting.DataAdapter
{
    public abstract class ResultBuilder<TResult> : IResultMessagesBuilder where TResult : Result
    {
        public abstract TResult Result { get; }

        public void SetRequestFailed()
        {
            this.Result.Success = false;
        }

        public void AddMessage(ResultMessageType messageType, string message)
        {
            this.AddMessage(messageType, message, null);
        }

        public void AddMessage(ResultMessageType messageType, string message, IObjectTag tag)
        {
            if (messageType == ResultMessageType.None) throw new ArgumentException("Value can't be None.", "messageType");
            Throw.IfNullOrEmpty(message, "message");

            var msg = new ResultMessage(message, messageType, tag);
            this.Result.AddMessage(msg);
        }
    }
}
