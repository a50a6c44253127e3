using ElvaVio.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	public static class LoadElementsHelper
	{
		/// <summary>
		/// Asynchronously wait until no flow is fetching elements. A good use case for this method is to prevent
		/// asynchronous actions from running while flows are being fetching elements and updates would cause corruption
		/// of the report.
		/// </summary>
		public static async Task WaitForGetElementsIfRunning(DataSession session, CancellationToken cancellationToken)
		{
			Throw.IfNull(session, nameof(session));

			if (!session.IsGettingElements)
			{
				return;
			}

			var waitSource = new TaskCompletionSource<bool>();
			// Any completion event ends the wait, whatever the event data holds.
			EventHandler<ElementResultCompletedEventArgs> completedHandler = (s, e) => { waitSource.TrySetResult(false); };

			try
			{
				// Cancellation faults the awaited task, so the caller sees a cancellation
				// exception instead of hanging.
				cancellationToken.Register(() => waitSource.TrySetCanceled());
				session.ElementResultCompleted += completedHandler;
				if (!session.IsGettingElements)
				{
					waitSource.TrySetResult(false);
				}
				await waitSource.Task.ConfigureAwait(false);
			}
			finally
			{
				// Always detach, even on cancellation, so the session does not keep the handler
				// alive.
				session.ElementResultCompleted -= completedHandler;
			}
		}
	}
}
