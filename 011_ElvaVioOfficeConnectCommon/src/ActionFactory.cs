// ElvaVio.OfficeConnect.Common.ActionFactory
using System;


namespace ElvaVio.OfficeConnect.Common;

public abstract class ActionFactory
{
	/// <summary>
	/// Defaults to false. When true, ActionManager asks for a ReversibleAction and pushes it on its
	/// undo stack if it succeeds.
	/// </summary>
	public virtual bool IsActionReversible => false;

	public virtual bool IsActionDestructive => false;

	public abstract IAction CreateAction();

	/// <summary>
	/// Throws InvalidOperationException unless IsActionReversible is true, so
	/// CreateReversibleActionInternal is reached only on reversible factories.
	/// </summary>
	public ReversibleAction CreateReversibleAction()
	{
		if (!IsActionReversible)
		{
			throw new InvalidOperationException($"This factory cannot create a {"ReversibleAction"}. The {"IsActionReversible"} flag is set to false.");
		}
		return CreateReversibleActionInternal();
	}

	protected abstract ReversibleAction CreateReversibleActionInternal();
}
