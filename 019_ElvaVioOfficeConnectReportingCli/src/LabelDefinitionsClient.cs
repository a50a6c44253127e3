/*
 * Opens the label definitions window for a document, with the parent window handle supplied by the
 * injected provider. ShowDialog checks its arguments and builds the view model. It then validates
 * the current Excel selection with ApplyReportLabelOperation. If the selection fails the rule,
 * only the error message is shown and the window is never opened.
 */
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using System.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto {
	public class LabelDefinitionsClient : ILabelDefinitionsClient {
		private readonly IWindowInfoProvider parentWindowInfoProvider;

		public LabelDefinitionsClient(IWindowInfoProvider parentWindowInfoProvider) {
			if (parentWindowInfoProvider == null) {
				throw new ArgumentNullException("parentWindowInfoProvider");
			}

			this.parentWindowInfoProvider = parentWindowInfoProvider;
		}
		
		public void ShowDialog(Document document,
							   DocumentManager documentManager,
							   string labelExpression,
							   ISpreadsheetApplicationClient applicationClient,
							   IDataAccessClient dataAccessClient,
							   ICriteriaAccessFactory criteriaAccessFactory) {

			// Must have a data access
			Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
			Throw.IfNull(documentManager, nameof(documentManager));
			Throw.IfNull(applicationClient, nameof(applicationClient));
			Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));

			var viewModel = new LabelDefinitionsViewModel(document,
				documentManager,
				dataAccessClient,
				applicationClient.DialogClient,
				applicationClient,
				applicationClient.LocationProvider,
				criteriaAccessFactory);

			// The operation is used here only for its Validate rule on the selected locations; no
			// label is applied.
			var operation = new ApplyReportLabelOperation(applicationClient, documentManager, dataAccessClient, applicationClient.LocationProvider);
			var ruleResult = operation.Validate(applicationClient.LocationProvider.GetSelectedLocations());
			// An invalid selection ends the call after the message, so the user gets feedback
			// instead of a window that could not apply anything.
			if (!ruleResult.IsValid) {
				applicationClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
				return;
			}

			var view = new LabelDefinitionsWindow(viewModel);
			// The window is shown with the handle from the parent window provider; the second
			// argument is passed as true.
			view.ShowDialog(parentWindowInfoProvider.WindowHandle, true);
		}
	}
}
