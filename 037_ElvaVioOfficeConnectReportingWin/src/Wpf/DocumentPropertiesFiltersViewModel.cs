/*
 * Extends the shared report filters view model with a setting for showing unknown filter elements.
 * That setting is stored on the report document definition's options rather than in the view
 * model. The constructor passes the criteria service, selection client and tree manager to the
 * base class and rejects a null definition.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesFiltersViewModel : ReportFiltersViewModel
    {
        private readonly ReportDocumentDefinition reportDocumentDefinition;

        public override bool ShowUnknownFilterElements
        {
            get { return reportDocumentDefinition.Options.EnableUnknownFilters; }
            set
            {
                // PropertyChanged is raised only when the stored value actually changes, so a
                // binding that writes back the same value causes no extra notification.
                if (reportDocumentDefinition.Options.EnableUnknownFilters != value)
                {
                    reportDocumentDefinition.Options.EnableUnknownFilters = value;
                    OnPropertyChanged(nameof(ShowUnknownFilterElements));
                }
            }
        }

        public DocumentPropertiesFiltersViewModel(
            IReportCriteriaService filterService, 
            IElementSelectionClient elementSelectionClient,
            ITreeManager<ITreeItem> treeManager,
            ReportDocumentDefinition reportDocumentDefinition)
            : base(filterService, elementSelectionClient, treeManager)
        {
            this.reportDocumentDefinition = reportDocumentDefinition ?? throw new ArgumentNullException(nameof(reportDocumentDefinition));
        }
    }
}
