/*
 * A command that runs a delegate supplied at construction, optionally guarded by a predicate.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class RelayCommand : BaseCommand
	{
		protected Predicate<object> Predicate { get; }

		protected Action<object> Action { get; }

		public RelayCommand(Action<object> execute)
		{
			Action = execute ?? throw new ArgumentNullException("execute");
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			Action = execute ?? throw new ArgumentNullException("execute");
			Predicate = canExecute;
		}

		/// <summary>
		/// The parameterless CanExecute and Execute pass null to the predicate and the action.
		/// </summary>
		public bool CanExecute()
		{
			return CanExecuteInternal(null);
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			// Without a predicate the command is always executable.
			if (Predicate != null)
			{
				return Predicate(parameter);
			}
			return true;
		}

		protected void Execute()
		{
			ExecuteInternal(null);
		}

		protected override void ExecuteInternal(object parameter)
		{
			Action(parameter);
		}
	}
}
