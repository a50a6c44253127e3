using System;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>Implements the logic behind the Reporting HighlightViewModel.</summary>
    public interface IReportHighlightViewModel
    {
        /// <summary>Apply highlighting or debugging of error highlighting in the report.</summary>
        /// <param name="workbookClient">Workbook client to apply the highlight.</param>
        /// <param name="isHighlightingActive">boolean if highlight is active</param>
        void Apply(IWorkbookClient workbookClient, bool isHighlightingActive);

        /// <summary>Suppress formatting in the workbook.</summary>
        /// <param name="workbookClient">Workbook client to suppress formatting in.</param>
        void SuppressFormatting(IWorkbookClient workbookClient);

        /// <summary>Resume formatting that has been suppressed. Formatting logic should update the formats that
        /// have been changed when formatting was suppressed.</summary>
        /// <param name="workbookClient">Workbook client that formatting was suppressed.</param>
        /// <remarks>The caller should have called <see cref="SuppressFormatting"/> before calling this function.</remarks>
        void ResumeFormatting(IWorkbookClient workbookClient);

        /// <summary>Execute the given action without any formatting. The formatting will remain disabled after the given
        /// action is executed.</summary>
        /// <param name="workbookClient">Workbook client to execute the action in.</param>
        /// <param name="action">Action that doesn't include any formatting, or formatting operations are harmless in the context
        /// of report refresh.</param>
        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, Action action);

        /// <summary>Execute the given action without any formatting. The formatting will remain disabled after the given
        /// action is executed.</summary>
        /// <param name="workbookClient">Workbook client to execute the action in.</param>
        /// <param name="worksheetClient">Worksheet client to execute the action in, or null to execute in the active worksheet.</param>
        /// <param name="action">Action that doesn't include any formatting, or formatting operations are harmless in the context
        /// of report refresh.</param>
        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action);

        /// <summary>Execute the given action without any formatting. The formatting will remain disabled after the given
        /// action is executed.</summary>
        /// <param name="workbookClient">Workbook client to execute the action in.</param>
        /// <param name="scope">Scope to execute the action in.</param>
        /// <param name="action">Action that doesn't include any formatting, or formatting operations are harmless in the context
        /// of report refresh.</param>
        void ExecuteWithoutFormatting(IWorkbookClient workbookClient, ReportScope scope, Action action);

        /// <summary>Clears all highlight and error debug formatting.
        /// Implementers must use the document model API when available instead of client APIs.</summary>
        void ClearAllFormatting();

        /// <summary>Query whether formatting is enabled for the given worksheet.</summary>
        /// <param name="worksheetClient">Worksheet client to check formatting.</param>
        bool IsEnabled(IWorksheetClient worksheetClient);

        /// <summary>Invalidate formatting information in the given workbook</summary>
        /// <param name="workbookClient">Workbook client.</param>
        void InvalidateWorkbook(IWorkbookClient workbookClient);
    }
}
