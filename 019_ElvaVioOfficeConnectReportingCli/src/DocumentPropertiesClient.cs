/*
 * Opens the modal document properties window for a report definition. ShowDialog checks its
 * inputs, builds a tree manager and a criteria service, and combines four section view models into
 * one. It then shows the window, owned by the parent window's handle. The two constructor flags
 * are only passed on to the general section.
 */
using System;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class DocumentPropertiesClient : IDocumentPropertiesClient
    {
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        private readonly bool groupsEnabled;
        private readonly bool isSetValuesSupported;

        public DocumentPropertiesClient(IWindowInfoProvider parentWindowInfoProvider, bool groupsEnabled, bool isSetValuesSupported)
        {
            // The parent provider is required because its handle owns both this dialog and the
            // filter element picker.
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException("parentWindowInfoProvider");
            this.groupsEnabled = groupsEnabled;
            this.isSetValuesSupported = isSetValuesSupported;
        }

        /// <summary>
        /// The two calendar dates are not checked here; they go straight to the general section.
        /// </summary>
        public bool ShowDialog(DataSession session, IDataAccessClient dataAccessClient, DocumentSettingsInfo documentSettingsInfo, ReportDocumentDefinition definition, DateTime earliestCalendarDate, DateTime latestCalendarDate)
        {
            ElvaVio.Common.Throw.IfNull(session, "session");
            ElvaVio.Common.Throw.IfNull(dataAccessClient, "dataAccessClient");
            ElvaVio.Common.Throw.IfNull(documentSettingsInfo, "documentSettingsInfo");
            ElvaVio.Common.Throw.IfNull(definition, "definition");

            var documentTreeManager = new DocumentTreeManager(definition, session);
            var docCriteriaService = new DocumentCriteriaService(dataAccessClient, definition);

            var viewModel = new DocumentPropertiesViewModel(
                new DocumentPropertiesGeneralViewModel(documentSettingsInfo, definition, earliestCalendarDate, latestCalendarDate, session.DataInstance.DataAdapterId, groupsEnabled, isSetValuesSupported),
                new DocumentPropertiesFiltersViewModel(docCriteriaService, new ElementSelectionClient(session, Strings.WorkbookFilters, parentWindowInfoProvider), documentTreeManager, definition),
                new DocumentPropertiesFormatsViewModel(documentSettingsInfo, definition),
                new DocumentPropertiesExploreViewModel(definition));

            var window = new DocumentPropertiesWindow
            {
                DataContext = viewModel
            };

            // A null dialog result counts as false, so callers see true only when the window
            // closed with a true result.
            return window.ShowDialog(parentWindowInfoProvider.WindowHandle, true).GetValueOrDefault();
        }
    }
}
