using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Operations;
using RuleResult = ElvaVio.OfficeConnect.Reporting.Services.RuleResult;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Switches setting values (planning in the report) on and off for the active sheet, submits
    /// the values set, and keeps the formatting of the set values sheets while a workbook is saved
    /// or closed, through the set values service.
    /// </summary>
    public class SetValuesHelper : ISetValuesHelper
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ISetValuesService setValuesService;
        private readonly ISetValuesInfoProvider setValuesInfoProvider;
        private readonly IApplicationViewModel applicationViewModel;
        private readonly IRefreshRunner refreshRunner;
        private readonly IReportMessageClient reportMessageClient;
        private readonly ModelessDialogsClient modelessDialogsClient;

        public SetValuesHelper(
            ISpreadsheetApplicationClient applicationClient,
            ISetValuesService setValuesService,
            ISetValuesInfoProvider setValuesInfoProvider,
            IApplicationViewModel applicationViewModel,
            IRefreshRunner refreshRunner,
            IReportMessageClient reportMessageClient,
            ModelessDialogsClient modelessDialogsClient)
        {
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.setValuesService = Throw.IfNull(setValuesService, nameof(setValuesService));
            this.setValuesInfoProvider = Throw.IfNull(setValuesInfoProvider, nameof(setValuesInfoProvider));
            this.applicationViewModel = Throw.IfNull(applicationViewModel, nameof(applicationViewModel));
            this.refreshRunner = Throw.IfNull(refreshRunner, nameof(refreshRunner));
            this.reportMessageClient = Throw.IfNull(reportMessageClient, nameof(reportMessageClient));
            this.modelessDialogsClient = Throw.IfNull(modelessDialogsClient, nameof(modelessDialogsClient));
        }

        /// <summary>
        /// Setting values can be switched off where it is on, and switched on where the selection allows it.
        /// </summary>
        public bool CanSetValues()
        {
            IWorkbookClient workbookClient = this.applicationClient.HasActiveWorkbook ? this.applicationClient.GetActiveWorkbookClient() : null;
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            if (worksheetClient == null || !worksheetClient.IsReportingSheet || this.refreshRunner.IsRefreshInProgress(workbookClient))
            {
                return false;
            }

            if (this.setValuesInfoProvider.IsSetValuesEnabled(workbookClient.Identity, worksheetClient.GetSheetId()))
            {
                return true;
            }

            List<ILocationInfo> locations = this.GetSelectedLocations();
            return locations.Count > 0 && this.setValuesService.CanSetValues(workbookClient, locations).IsValid;
        }

        public Task<bool> ToggleSetValues(IWorkbookClient workbookClient, bool enable)
        {
            return this.ToggleSetValues(workbookClient, enable, false);
        }

        /// <summary>
        /// Switching on closes the modeless dialogs of the workbook first; switching off refreshes
        /// the sheet afterwards (unless asked not to) so that values set and not submitted are
        /// replaced by the stored ones.
        /// </summary>
        public async Task<bool> ToggleSetValues(IWorkbookClient workbookClient, bool enable, bool skipRefresh)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            IWorksheetClient worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null)
            {
                return false;
            }

            if (enable)
            {
                this.modelessDialogsClient.Close(workbookClient.Identity);
                EnableSetValuesResult result = await this.setValuesService.EnableSetValues(workbookClient, this.GetSelectedLocations()).ConfigureAwait(false);
                if (!result.Success)
                {
                    workbookClient.DialogClient.ShowError(string.IsNullOrEmpty(result.Message) ? Strings.EnableSetValuesGeneralError : result.Message);
                }

                return result.Success;
            }

            bool disabled = await this.setValuesService.DisableSetValuesAsync(workbookClient, worksheetClient).ConfigureAwait(false);
            if (disabled && !skipRefresh)
            {
                await this.refreshRunner.RefreshActiveSheet(workbookClient).ConfigureAwait(false);
            }

            return disabled;
        }

        /// <summary>
        /// Submits the values set on the active sheet, and refreshes the part of the report they changed.
        /// </summary>
        public async Task SetValues()
        {
            IWorkbookClient workbookClient = this.applicationClient.GetActiveWorkbookClient();
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            if (worksheetClient == null)
            {
                return;
            }

            SetValuesResult result = await this.setValuesService.SetValues(workbookClient.Identity, worksheetClient.GetSheetId()).ConfigureAwait(false);

            // Values the data source refused are listed in the message list of the workbook.
            IEnumerable<ReportMessage> messages = result.WriteCoordinatesResult?.Messages;
            if (messages != null && messages.Any())
            {
                await this.reportMessageClient.DisplayMessages(workbookClient, messages).ConfigureAwait(false);
            }

            if (!result.Succeeded)
            {
                if (!string.IsNullOrEmpty(result.Message))
                {
                    workbookClient.DialogClient.ShowError(result.Message);
                }

                return;
            }

            if (result.ReportScope != null)
            {
                await this.refreshRunner.RefreshScope(workbookClient, result.ReportScope).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tells the user that the workbook is busy setting values; true when it is.
        /// </summary>
        public bool ShowSetValuesEnabledMessage(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            if (!this.setValuesInfoProvider.IsSetValuesEnabled(workbookClient.Identity))
            {
                return false;
            }

            workbookClient.DialogClient.ShowMessage(Strings.SetValuesApplicationBusyMessage);
            return true;
        }

        /// <summary>
        /// Switches setting values off on every sheet of a workbook that is closing; true when the
        /// workbook may close.
        /// </summary>
        public async Task<bool> HandleSetValuesActiveOnExit(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            foreach (Guid sheetId in this.setValuesInfoProvider.GetSetValuesSheets(workbookClient.Identity).ToList())
            {
                IWorksheetClient worksheetClient = workbookClient.GetWorksheetClient(sheetId);
                if (worksheetClient != null && !await this.setValuesService.DisableSetValuesAsync(workbookClient, worksheetClient).ConfigureAwait(false))
                {
                    return false;
                }
            }

            return true;
        }

        public void UpdateFormatting(IWorkbookClient workbookClient, bool applyFormatting)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            foreach (Guid sheetId in this.setValuesInfoProvider.GetSetValuesSheets(workbookClient.Identity).ToList())
            {
                this.setValuesService.UpdateFormatting(workbookClient.Identity, sheetId, applyFormatting);
            }
        }

        private List<ILocationInfo> GetSelectedLocations()
        {
            return this.applicationClient.LocationProvider.GetSelectedLocations()?.ToList() ?? new List<ILocationInfo>();
        }
    }
}
