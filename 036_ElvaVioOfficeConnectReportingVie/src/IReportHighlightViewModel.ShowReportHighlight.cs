/*
 * Declares a call that shows report highlighting for the workbook with the given identity, using a
 * data session and a worksheet refresh threshold.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IReportHighlightViewModel
    {
        void ShowReportHighlight(DataSession dataSession, TimeSpan worksheetRefreshThreshold, Identity workbookIdentity);
    }
}
