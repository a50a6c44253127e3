using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a result of report refresh for the document.
    /// </summary>
    public class DocumentResult : IReportResult
    {
        /// <summary>
        /// A concurrent bag lets messages be added from several threads, but it keeps no insertion
        /// order, so Messages may enumerate them in any order.
        /// </summary>
        private readonly ConcurrentBag<ReportMessage> messages = new ConcurrentBag<ReportMessage>();
        private DateTime resultTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentResult"/> class.
        /// </summary>
        public DocumentResult()
        {
            // The result time is stamped at construction; calling SetResultTime later moves it to
            // the moment the refresh actually finished.
            this.SetResultTime();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this refresh is succeeded.
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// Gets messages.
        /// </summary>
        public IEnumerable<ReportMessage> Messages { get { return this.messages; } }

        /// <summary>
        /// Gets a time of result in UTC. 
        /// </summary>
        public DateTime ResultTime
        {
            get
            {
                return this.resultTime;
            }
        }

        /// <summary>
        /// Adds messages
        /// </summary>
        /// <param name="messages">Messages to add.</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="messages"/> is null.</exception>
        internal void AddMessages(IEnumerable<ReportMessage> messages)
        {
            if (messages == null)
            {
                throw new ArgumentNullException("messages");
            }

            foreach (var message in messages)
            {
                // Only document-level messages are accepted here; any message carrying a sheet key
                // rejects the call.
                if (message.SheetKey != Guid.Empty)
                {
                    // Messages that came before the offending one in the sequence have already
                    // been added and stay in the bag.
                    throw new ArgumentException("Sheet messages are not allowed on the document result", "messages");
                }

                this.messages.Add(message);
            }
        }

        /// <summary>
        /// Sets time for result.
        /// </summary>
        internal void SetResultTime()
        {
            // Stored in UTC so that results recorded on different machines or time zones compare
            // directly.
            this.resultTime = DateTime.UtcNow;
        }
    }
}
