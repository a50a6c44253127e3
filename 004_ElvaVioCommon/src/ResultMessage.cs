namespace ElvaVio.Common
{
    /// <summary>
    /// A message produced by an operation, with its type and an optional tag.
    /// </summary>
    public class ResultMessage
    {
        public ResultMessage(string message, ResultMessageType messageType)
            : this(message, messageType, null)
        {
        }

        public ResultMessage(string message, ResultMessageType messageType, IObjectTag tag)
        {
            this.Message = message;
            this.MessageType = messageType;
            this.Tag = tag;
        }

        /// <summary>
        /// The message text.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The kind of message.
        /// </summary>
        public ResultMessageType MessageType { get; }

        /// <summary>
        /// Optional tag that the producer attached to the message.
        /// </summary>
        public IObjectTag Tag { get; }

        public override string ToString()
        {
            return this.MessageType + ": " + this.Message;
        }
    }
}
