using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The display options of a document, read from its definition and edited in the document
    /// settings.
    /// </summary>
    public sealed class SettingsOptionInfo
    {
        public SettingsOptionInfo(ReportDocumentDefinition definition)
        {
            Throw.IfNull(definition, nameof(definition));

            ShowZeroInCellsWithNoData = definition.Options.DisplayZeroForBlank;
            AutoFitColumnsOnRefresh = definition.Options.AutoFitColumnsOnRefresh;
            ClearDataOnSave = definition.Options.ClearDataOnSave;
            Rounding = definition.Options.Rounding;
            // A definition with no settings for its adapter yet uses the organization currency
            // off.
            UseOrganizationHierarchyElementCurrency = definition.InstanceInfo != null
                && definition.ReportSettings.GetAdapterSettings(definition.InstanceInfo.DataAdapterId)?.ReportSettings?.UseLevelCurrency == true;
        }

        public bool ShowZeroInCellsWithNoData { get; set; }

        public bool AutoFitColumnsOnRefresh { get; set; }

        public bool ClearDataOnSave { get; set; }

        public Rounding Rounding { get; set; }

        public bool UseOrganizationHierarchyElementCurrency { get; set; }
    }
}
