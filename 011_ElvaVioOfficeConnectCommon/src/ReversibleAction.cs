// ElvaVio.OfficeConnect.Common.ReversibleAction
using System;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Tracks whether the action was last executed or reverted. Status changes only on a Success
/// result.
/// </summary>
public abstract class ReversibleAction : IAction
{
	public ReversibleActionStatus Status { get; protected set; }

	public ActionResult Execute()
	{
		ActionResult actionResult = ExecuteInternal();
		// Equal to ActionResult.Success means Success with no message.
		if (actionResult == ActionResult.Success)
		{
			Status = ReversibleActionStatus.Executed;
		}
		return actionResult;
	}

	public ActionResult Revert()
	{
		// Requires Status Executed, which a successful Execute sets. After a successful revert,
		// another revert throws until Execute succeeds again.
		if (Status != ReversibleActionStatus.Executed)
		{
			throw new InvalidOperationException("The action must be executed before the revert operation is executed.");
		}
		ActionResult actionResult = RevertInternal();
		if (actionResult == ActionResult.Success)
		{
			Status = ReversibleActionStatus.Reverted;
		}
		return actionResult;
	}

	protected abstract ActionResult ExecuteInternal();

	protected abstract ActionResult RevertInternal();
}
