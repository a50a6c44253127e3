/*
 * Backs the reporting context menu. It exposes enablement flags read from a MenuState and runs two
 * actions: copying or moving a sheet, and clearing design elements from the selected locations.
 * The view model is built with only the log-on view model. SetApplicationViewModel must be called
 * before any other member, because it supplies the application view model and creates the
 * MenuState that the properties and CanClearDesignElements read. ClearDesignElements goes from the
 * current selection to the active workbook and then to its tracked document, and hands the
 * selection to a ClearReportContentOperation.
 */
using System;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
   public class ContextMenuViewModel
    {
        private readonly ILogOnViewModel logOnViewModel;
        private IApplicationViewModel applicationViewModel;
        /// <summary>
        /// Null until SetApplicationViewModel runs, and both properties below dereference it.
        /// </summary>
        private MenuState menuState;

        public bool CanCopyReport => menuState.CanEditWorkbookStructure;
        public bool AreElementsAvailable => menuState.AreElementsAvailable;

        public ContextMenuViewModel(ILogOnViewModel logOnViewModel)
        {
            this.logOnViewModel = logOnViewModel ?? throw new ArgumentNullException(nameof(logOnViewModel));
        }

        public void ShowCopyMoveSheetDialog()
        {
            // The copy/move handler runs as the callback of ExecuteWithoutFormatting on the active
            // workbook client, so its work happens inside that wrapper.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient(), () =>
            {
                CopyMoveSheetHandler.StartCopyMoveSheet(this.applicationViewModel.ApplicationClient, this.applicationViewModel.ApplicationClient.DialogClient,
                                                         this.applicationViewModel.CopyMoveSheetService, this.applicationViewModel.ApplicationDataStorage);
            });
        }

        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = Throw.IfNull(applicationViewModel, nameof(applicationViewModel));
            // A new MenuState is created on each call, so the flags read the application view
            // model most recently supplied.
            this.menuState = new MenuState(this.applicationViewModel, this.logOnViewModel);
        }

        public bool CanClearDesignElements()
        {
            return this.menuState.CanEditReportingDocument && this.menuState.IsActiveWorksheetReporting;
        }

        public void ClearDesignElements()
        {
            // Each early return below leaves the workbook untouched. This happens when nothing is
            // selected, when there is no active workbook, or when the DocumentManager does not
            // track the workbook's document id.
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            if (selectedLocations.IsNullOrEmpty())
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (null == workbookClient)
            {
                return;
            }

            if (!this.applicationViewModel.ApplicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
            {
                return;
            }

            var operation = new ClearReportContentOperation(this.applicationViewModel.ApplicationClient, workbookClient, this.applicationViewModel.ApplicationSession.DocumentManager,
                                                            new UpdateLocationsService(workbookClient.LocationManager, this.applicationViewModel.ApplicationSession.DocumentManager, document));
            operation.Clear(selectedLocations);
        }
    }
}
