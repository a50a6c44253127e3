namespace ElvaVio.Reporting.DataAdapter
{
    using System;
    using System.Diagnostics.Tracing;

    [EventSource(Name = "ElvaVio.Reporting.DataAdapter")]
    public class DataAdapterEventSource : EventSource
    {
        /// <summary>
        /// The instance is created lazily, so no event source is registered until Log is first
        /// read. DisposeIfCreated depends on this to avoid creating one just to dispose it.
        /// </summary>
        private static readonly Lazy<DataAdapterEventSource> instance = new Lazy<DataAdapterEventSource>(() => new DataAdapterEventSource());

        public static DataAdapterEventSource Log
        {
            get
            {
                return instance.Value;
            }
        }

        private DataAdapterEventSource()
        {
        }

        /// <summary>
        /// Logs the start of request creation. This method should be called after SetRequest is called to begin associating events with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the request creation to log.</param>
        [NonEvent]
        public void RequestCreationStarted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            // The correlation ID is written as the first payload field, so "{0}" in each event
            // message renders the correlation ID, not the request ID.
            this.RequestCreationStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs the end of request creation. This method should be called prior to calling ClearRequest so events are associated with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the request creation to log.</param>
        [NonEvent]
        public void RequestCreationCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            this.RequestCreationCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs the start of request submission. This method should be called after SetRequest is called to begin associating events with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the request submission to log.</param>
        [NonEvent]
        public void RequestSubmissionStarted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            this.RequestSubmissionStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs the end of request submission. This method should be called prior to calling ClearRequest so events are associated with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the request submission to log.</param>
        [NonEvent]
        public void RequestSubmissionCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            this.RequestSubmissionCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs the start of response processing. This method should be called after SetRequest is called to begin associating events with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the response processing to log.</param>
        [NonEvent]
        public void ResponseProcessingStarted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            this.ResponseProcessingStarted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// Logs the end of response processing. This method should be called prior to calling ClearRequest so events are associated with requestProperties.RequestId.
        /// </summary>
        /// <param name="requestProperties">The <see cref="RequestProperties"/> of the response processing to log.</param>
        [NonEvent]
        public void ResponseProcessingCompleted(RequestProperties requestProperties)
        {
            if (requestProperties == null)
            {
                throw new ArgumentNullException(nameof(requestProperties));
            }

            this.ResponseProcessingCompleted(requestProperties.CorrelationId, requestProperties.RequestId, requestProperties.Name);
        }

        /// <summary>
        /// The event IDs 1 to 6 must match the number passed to WriteEvent in each method body.
        /// Renumbering or reordering one without the other breaks decoding of the manifest.
        /// </summary>
        [Event(1, Message = "Request creation started for request {0}")]
        public void RequestCreationStarted(Guid id, Guid requestId, string requestName)
        {
            // No WriteEvent overload takes two Guids and a string, so this call falls back to the
            // object-array overload, which is slower than the typed ones.
            this.WriteEvent(1, id, requestId, requestName);
        }

        [Event(2, Message = "Request creation completed for request {0}")]
        public void RequestCreationCompleted(Guid id, Guid requestId, string requestName)
        {
            this.WriteEvent(2, id, requestId, requestName);
        }

        [Event(3, Message = "Request submission started for request {0}")]
        public void RequestSubmissionStarted(Guid id, Guid requestId, string requestName)
        {
            this.WriteEvent(3, id, requestId, requestName);
        }

        [Event(4, Message = "Request submission completed for request {0}")]
        public void RequestSubmissionCompleted(Guid id, Guid requestId, string requestName)
        {
            this.WriteEvent(4, id, requestId, requestName);
        }

        [Event(5, Message = "Response processing started for request {0}")]
        public void ResponseProcessingStarted(Guid id, Guid requestId, string requestName)
        {
            this.WriteEvent(5, id, requestId, requestName);
        }

        [Event(6, Message = "Response processing completed for request {0}")]
        public void ResponseProcessingCompleted(Guid id, Guid requestId, string requestName)
        {
            // Each event writes the same three fields in the same order: correlation ID, request
            // ID, then name. Listeners read payloads by position.
            this.WriteEvent(6, id, requestId, requestName);
        }
        public static void DisposeIfCreated()
        {
            // Checking IsValueCreated keeps shutdown from creating a source only to throw it away.
            // After disposal, Log keeps returning the same disposed instance.
            if (instance.IsValueCreated)
            {
                instance.Value.Dispose();
            }
        }
    }
}
