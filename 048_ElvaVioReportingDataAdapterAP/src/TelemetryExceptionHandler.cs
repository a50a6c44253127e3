using System;
using System.Net;

using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Event handler that logs the exception and disconnects from the data provider and clears credentials.
    /// This produces that the user will be prompted for credentials when a new access will happen.
    /// </summary>
    internal class TelemetryExceptionHandler : IActionQueueExceptionHandler
    {
        #region Private Fields
        private readonly DataAdapter adapter;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance with the specified parameters.
        /// </summary>
        /// <param name="adapter">The adapter initiating the queue.</param>
        public TelemetryExceptionHandler(DataAdapter adapter)
        {
            this.adapter = adapter ?? throw new ArgumentNullException("adapter");
        }
        #endregion

        #region IActionQueueExceptionHandler Implementation

        /// <summary>
        /// Handles a general exception that has occured in the queue.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="e"></param>
        public void ProcessException(ActionQueue queue, Exception e)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Logged before any type check, so every exception is recorded even when the queue
            // keeps running and credentials stay in place.
            Logger.LogException(e, "Exception processing telemetry request.");

            // Only authentication-type failures disconnect; any other exception leaves the queue
            // running and the credentials untouched.
            switch (e)
            {
                case PlanningAuthenticationException pae:
                    DisconnectAdapter(queue);
                    break;

                case PlanningAuthorizationException pze:
                    DisconnectAdapter(queue);
                    break;

                case PlanningClientException pce when string.Equals(pce.MessageKey, "office-connect-failed-authentication"):
                    DisconnectAdapter(queue);
                    break;

                case WebException webe when webe.IsHttpUnauthorised():
                    DisconnectAdapter(queue);
                    break;

                // An aggregate counts only when its flattened first inner exception is an
                // unauthorised web exception; other inner exceptions fall through.
                case AggregateException aggregate when (aggregate.Flatten().InnerException is WebException webExceptionFlatten) && webExceptionFlatten.IsHttpUnauthorised():
                    DisconnectAdapter(queue);
                    break;

                // A version exception stops the queue rather than pausing it.
                case PlanningVersionException pve:
                    DisconnectAdapter(queue, true);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Clears the credentials from the adapter.
        /// </summary>
        /// <param name="queue">The queue to stop on authentication failure.</param>
        /// <param name="clearQueue">Whether the queue is stopped instead of paused.</param>
        private void DisconnectAdapter(ActionQueue queue, bool clearQueue = false)
        {
            // Both paths clear the credentials afterwards, so the next access prompts the user
            // again.
            if (clearQueue)
                queue.Stop();
            else
                queue.Pause();

            this.adapter.ClearCredentials();
        }
    }
}
