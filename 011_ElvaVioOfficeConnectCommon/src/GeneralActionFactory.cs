// ElvaVio.OfficeConnect.Common.GeneralActionFactory
using System;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Factory built from one delegate. It is always reversible, because its only constructor rejects
/// null.
/// </summary>
public class GeneralActionFactory : ActionFactory
{
	private readonly Func<IAction> createAction;

	private readonly Func<ReversibleAction> createReversibleAction;

	public override bool IsActionReversible => createReversibleAction != null;

	public GeneralActionFactory(Func<ReversibleAction> createReversibleAction)
	{
		this.createReversibleAction = createReversibleAction ?? throw new ArgumentNullException("createReversibleAction");
		// The same delegate serves CreateAction, so even non-reversible creation yields a
		// ReversibleAction.
		createAction = createReversibleAction;
	}

	public override IAction CreateAction()
	{
		return createAction();
	}

	protected override ReversibleAction CreateReversibleActionInternal()
	{
		if (createReversibleAction == null)
		{
			throw new InvalidOperationException("The delegate for creating the reversible action must be set.");
		}
		return createReversibleAction();
	}
}
