/*
 * Asks the user which report elements to repeat a report over and how to name the repeated
 * reports. The session's elements, the report name and the excluded element types feed a view
 * model. If no element type is left, a message is shown and the call fails. Otherwise a modal form
 * edits the view model, and on OK its chosen name option, selected identities and refresh flag
 * become the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class RepeatingReportClient : IRepeatingReportClient
    {
        private readonly IDialogClient dialogClient;

        public RepeatingReportClient(IDialogClient dialogClient)
        {
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
        }

        public RepeatingReportSelectionResult GetSelection(
            Controller.DataSession dataSession,
            string reportName,
            IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementType> excludedTypes)
        {
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (string.IsNullOrEmpty(reportName))
            {
                throw new ArgumentException("The report name cannot be null or empty.", nameof(reportName));
            }

            var viewModel = new RepeatingReportsViewModel(dataSession.GetElements(), reportName, excludedTypes);
            // Without this check the form would open with nothing to pick; here the user learns
            // that every element type is already used as a parameter.
            if (!viewModel.HasElementTypes)
            {
                dialogClient.ShowMessage(Properties.Resources.AllElementTypesInUseAsParameters);
                return RepeatingReportSelectionResult.Failed;
            }

            // The using declaration disposes the form when the method returns, whether or not the
            // user pressed OK.
            using var form = new RepeatingReportsForm(viewModel);
            if (form.ShowDialog(ApplicationMessageBox.DefaultOwner) == DialogResult.OK)
            {
                // The first argument is the negation of SheetNameFirst, so it is true when the
                // sheet name does not come first.
                var nameFormat = new RepeatingReportNameFormat(
                    !viewModel.SelectedReportNameOption.SheetNameFirst,
                    viewModel.SelectedReportNameOption.Delimiter.Value);
                return new RepeatingReportSelectionResult(nameFormat, viewModel.SelectedIdentities, viewModel.RefreshRepeatedReports);
            }

            // Any result other than OK, such as Cancel or closing the form, gives Failed.
            return RepeatingReportSelectionResult.Failed;
        }
    }
}
