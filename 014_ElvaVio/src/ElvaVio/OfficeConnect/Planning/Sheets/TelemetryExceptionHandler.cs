/*
 * Decides how an action queue reacts to a failed telemetry request: every exception is logged,
 * credential, authentication, authorization and HTTP-unauthorized failures pause the queue, a
 * version exception stops it, and anything else leaves the queue as it is.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
	using System;
	using ElvaVio.Common;
	using ElvaVio.Planning.Client;

	/// <summary>
	/// Handles exceptions raised while processing queued telemetry requests.
	/// </summary>
	internal class TelemetryExceptionHandler : IActionQueueExceptionHandler
	{
		#region IActionQueueExceptionHandler Members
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

			// Logging comes before any queue change, so every non-null exception is recorded
			// whatever its type.
			Logger.LogException(e, "Exception processing telemetry request.");

			// we ran into an unauthorized exception, so we pause all queued actions.
			if (e is CredentialValidationException ||
				 e is PlanningAuthenticationException ||
				 e is PlanningAuthorizationException ||
				 (e is PlanningClientException && ((PlanningClientException) e).Message == "office-connect-failed-authentication") ||
				 (e is System.Net.WebException && ((System.Net.WebException)e).IsHttpUnauthorised()) ||
				 (e is AggregateException && ((e as AggregateException).Flatten().InnerException as System.Net.WebException != null) && (((e as AggregateException).Flatten().InnerException as System.Net.WebException)).IsHttpUnauthorised()))
			{
				// An AggregateException triggers this only when its flattened inner exception is a
				// WebException reporting unauthorized.
				queue.Pause();
			}
			else if (e is PlanningVersionException)
			{
				// Checked after the unauthorized cases, so an exception matching both pauses
				// rather than stops.
				queue.Stop();
			}
		}
		#endregion
	}
}
