/*
 * Wraps another ICommand and records a feature-use telemetry event, tagged with the user action
 * origin and feature, each time the command runs. Enablement is left entirely to the inner
 * command.
 */
using System;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Reporting.Common;
using ApplicationSession = ElvaVio.OfficeConnect.Reporting.Controller.ApplicationSession;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class TelemetryCommand : ICommand
	{
		public TelemetryCommand(ICommand innerCommand, ApplicationSession applicationSession, UserActionOrigin userActionOrigin, FeatureUse featureUse)
		{
			this.innerCommand = innerCommand ?? throw new ArgumentNullException(nameof(innerCommand));
			this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
			this.userActionOrigin = userActionOrigin;
			this.featureUse = featureUse;
		}

		/// <summary>
		/// Re-query notifications come from WPF's CommandManager rather than from the inner
		/// command. The UI therefore re-checks CanExecute whenever CommandManager suggests it.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter)
		{
			return innerCommand.CanExecute(parameter);
		}

		public void Execute(object parameter)
		{
			// Telemetry is recorded before the inner command runs, so the event is logged even if
			// the inner command then throws.
			applicationSession.TrackFeatureTelemetry(this.userActionOrigin, this.featureUse);
			innerCommand.Execute(parameter);
		}

		private readonly ICommand innerCommand;
		private readonly ApplicationSession applicationSession;
		private readonly UserActionOrigin userActionOrigin;
		private readonly FeatureUse featureUse;
	}
}
