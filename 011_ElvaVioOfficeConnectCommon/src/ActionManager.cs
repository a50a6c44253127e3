// ElvaVio.OfficeConnect.Common.ActionManager
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common;

public sealed class ActionManager
{
	/// <summary>
	/// Holds reversible actions whose execute or redo succeeded. The top entry is the one Undo
	/// reverts next.
	/// </summary>
	private readonly Stack<ReversibleAction> undoStack = new Stack<ReversibleAction>();

	/// <summary>
	/// Holds actions reverted by Undo. Executing a new action does not empty it; only Clear,
	/// directly or through a destructive factory, does.
	/// </summary>
	private readonly Stack<ReversibleAction> redoStack = new Stack<ReversibleAction>();

	public int UndoActionCount => undoStack.Count;

	public int RedoActionCount => redoStack.Count;

	public void CreateAndExecuteAction(ActionFactory factory)
	{
		if (factory == null)
		{
			throw new ArgumentNullException("factory");
		}
		// A reversible action joins the undo stack only when its execution ends in Success. Failed
		// or canceled results leave both stacks as they were.
		if (factory.IsActionReversible)
		{
			ReversibleAction reversibleAction = factory.CreateReversibleAction();
			if (ExecuteAction(reversibleAction))
			{
				undoStack.Push(reversibleAction as ReversibleAction);
			}
		}
		else
		{
			IAction action = factory.CreateAction();
			ExecuteAction(action);
		}
		// Runs after execution, so a destructive reversible action is pushed and then immediately
		// discarded along with everything else.
		if (factory.IsActionDestructive)
		{
			Clear();
		}
	}

	public void Undo()
	{
		if (undoStack.Count > 0)
		{
			ReversibleAction reversibleAction = undoStack.Pop();
			// If the revert does not succeed, the action is dropped: it is already popped and goes
			// onto neither stack.
			if (RevertAction(reversibleAction))
			{
				redoStack.Push(reversibleAction);
			}
		}
	}

	public void Redo()
	{
		if (redoStack.Count > 0)
		{
			ReversibleAction reversibleAction = redoStack.Pop();
			// Same rule as Undo: a failed redo loses the action from both stacks.
			if (ExecuteAction(reversibleAction))
			{
				undoStack.Push(reversibleAction);
			}
		}
	}

	public void Clear()
	{
		undoStack.Clear();
		redoStack.Clear();
	}

	private static bool ExecuteAction(IAction action)
	{
		try
		{
			return HandleResult(action.Execute());
		}
		catch (ActionExecutionException x)
		{
			Logger.LogException(x);
			// Logs, then rethrows the inner exception when present, otherwise the wrapper itself.
			// Other exception types pass through without logging here.
			throw x.InnerException ?? x;
		}
	}

	private static bool RevertAction(ReversibleAction action)
	{
		try
		{
			return HandleResult(action.Revert());
		}
		catch (ActionExecutionException x)
		{
			Logger.LogException(x);
			throw x.InnerException ?? x;
		}
	}

	/// <summary>
	/// Success maps to true. Failed writes its message, if any, as an error and gives false.
	/// Canceled or any other state gives false silently.
	/// </summary>
	private static bool HandleResult(ActionResult result)
	{
		switch (result.EndState)
		{
			case ActionEndState.Success:
				return true;
			case ActionEndState.Failed:
				if (!string.IsNullOrEmpty(result.Message))
				{
					Logger.WriteError(result.Message);
				}
				break;
		}
		return false;
	}
}
