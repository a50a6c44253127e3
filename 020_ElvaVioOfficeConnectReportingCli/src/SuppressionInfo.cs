/*
 * Turns the suppression flags of a document definition into four editable booleans, one for each
 * hide option. After construction the properties no longer follow the definition.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The suppression settings of a document, read from its definition and edited in the
    /// document settings.
    /// </summary>
    public sealed class SuppressionInfo
    {
        public SuppressionInfo(ReportDocumentDefinition definition)
        {
            Throw.IfNull(definition, nameof(definition));

            // HasFlag is true only when every bit of the tested flag is set, so each property
            // reads its own flag from the combined value.
            HideRowsWithAllZeros = definition.Suppressions.HasFlag(ReportSuppressions.HideRowsWithAllZeros);
            HideColumnsWithAllZeros = definition.Suppressions.HasFlag(ReportSuppressions.HideColumnsWithAllZeros);
            HideRowsWithNoData = definition.Suppressions.HasFlag(ReportSuppressions.HideRowsWithNoData);
            HideColumnsWithNoData = definition.Suppressions.HasFlag(ReportSuppressions.HideColumnsWithNoData);
        }

        public bool HideRowsWithAllZeros { get; set; }

        public bool HideColumnsWithAllZeros { get; set; }

        public bool HideRowsWithNoData { get; set; }

        public bool HideColumnsWithNoData { get; set; }
    }
}
