/*
 * Base for operation results: it starts out successful, collects messages in the order they are
 * added, and lets internal code set Success. HasErrors looks only at message types, so a result
 * can report errors while Success is still true, or fail with no messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public abstract class Result
    {
        private readonly List<ResultMessage> messages = new List<ResultMessage>();

        protected Result()
        {
            this.Success = true;
        }

        public bool Success { get; internal set; }

        public IEnumerable<ResultMessage> Messages
        {
            get { return this.messages.AsReadOnly(); }
        }

        public bool HasErrors
        {
            get { return this.Messages.Any(m => m.MessageType == ResultMessageType.Error); }
        }

        /// <summary>
        /// Without an override this stays Guid.Empty, since nothing sets it.
        /// </summary>
        public virtual Guid RequestId { get; }

        public IEnumerable<KeyValuePair<string, long>> TimingResults { get; set; }

        internal void AddMessage(ResultMessage message)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (message.MessageType == ResultMessageType.None) throw new ArgumentException("Message type can't be None.", "message");

            this.messages.Add(message);
        }
    }
}
