// ElvaVio.OfficeConnect.Common.ReversibleAsyncAction
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Async subclasses implement only the Task-returning hooks. The synchronous Execute and Revert
/// inherited from ReversibleAction block on those same hooks, so both paths share one
/// implementation and one Status.
/// </summary>
public abstract class ReversibleAsyncAction : ReversibleAction, IAsyncAction
{
	public async Task<ActionResult> ExecuteAsync()
	{
		// ConfigureAwait(false) resumes without the captured context, so Status may be set on a
		// thread-pool thread.
		ActionResult actionResult = await ExecuteInternalAsync().ConfigureAwait(continueOnCapturedContext: false);
		if (actionResult == ActionResult.Success)
		{
			Status = ReversibleActionStatus.Executed;
		}
		return actionResult;
	}

	protected override ActionResult ExecuteInternal()
	{
		// Blocks until the task completes. GetResult rethrows the task's exception directly rather
		// than wrapped in an AggregateException.
		return ExecuteInternalAsync().GetAwaiter().GetResult();
	}

	public async Task<ActionResult> RevertAsync()
	{
		// Same precondition as the synchronous Revert, checked before any await.
		if (base.Status != ReversibleActionStatus.Executed)
		{
			throw new InvalidOperationException("The action must be executed before the revert operation is executed.");
		}
		ActionResult actionResult = await RevertInternalAsync().ConfigureAwait(continueOnCapturedContext: false);
		if (actionResult == ActionResult.Success)
		{
			Status = ReversibleActionStatus.Reverted;
		}
		return actionResult;
	}

	protected override ActionResult RevertInternal()
	{
		return RevertInternalAsync().GetAwaiter().GetResult();
	}

	protected abstract Task<ActionResult> ExecuteInternalAsync();

	protected abstract Task<ActionResult> RevertInternalAsync();
}
