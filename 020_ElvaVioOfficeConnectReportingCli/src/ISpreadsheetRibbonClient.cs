namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Marks individual ribbon buttons as dirty so the host queries their state again.
    /// </summary>
    public interface ISpreadsheetRibbonClient : IRibbonClient
    {
        /// <summary>
        /// Marks the Apply button as dirty and indicates that it should get refreshed
        /// </summary>
        void InvalidateApplyButton();

        /// <summary>
        /// Marks selection refresh buttons as dirty so that they can be updated
        /// </summary>
        void InvalidateSelectionRefreshButton();

        /// <summary>
        /// Marks the selected sheet refresh buttons as dirty so that they can be updated
        /// </summary>
        void InvalidateSelectedSheetsRefreshButtons();

        /// <summary>
        /// Invalidate all refresh buttons
        /// </summary>
        void InvalidateAllRefreshButtons();

        /// <summary>
        /// Invalidates the UpdateElementsButton for data refresh
        /// </summary>
        void InvalidateUpdateElementsButton();

        /// <summary>
        /// Marks the Label button for refresh again
        /// </summary>
        void InvalidateLabelApplyButton();

        /// <summary>
        /// Marks the CopyReport button for refresh again
        /// </summary>
        void InvalidateCopyReportButton();

        /// <summary>
        /// Marks the LabelSuppression button for refresh
        /// </summary>
        void InvalidateLabelSuppressionButton();

        /// <summary>
        /// Marks the SelectionProperties button for refresh
        /// </summary>
        void InvalidateSelectionPropertiesButton();

        /// <summary>
        /// Marks the ShowTaskPane button for refresh
        /// </summary>
        void InvalidateShowTaskPaneButton();

        /// <summary>
        /// Marks the ShowFilters button for refresh
        /// </summary>
        void InvalidateShowFiltersButton();

        /// <summary>
        /// Marks the ShowReviewPane button for refresh
        /// </summary>
        void InvalidateShowReviewPaneButton();

        /// <summary>
        /// Marks the AdaptiveCells button for refresh.
        /// </summary>
        void InvalidateAdaptiveCellsButton();

        /// <summary>
        /// Marks the CellExplorer button for refresh.
        /// </summary>
        void InvalidateCellExplorerButton();

        /// <summary>
        /// Marks the ViewBy button for refresh.
        /// </summary>
        void InvalidateViewByButton();

        /// <summary>
        /// Marks the RepeatingReports button for refresh
        /// </summary>
        void InvalidateRepeatingReportsButton();

        /// <summary>
        /// Marks the Paste ReportGroup button for refresh
        /// </summary>
        void InvalidatePasteButton();

        /// <summary>
        /// Invalidates the ClearData button for refresh
        /// </summary>
        void InvalidateClearDataButton();

        /// <summary>
        /// Marks the ShowDetails button for refresh.
        /// </summary>
        void InvalidateShowDetailsButton();

        /// <summary>
        /// Marks all report group buttons for refresh.
        /// </summary>
        void InvalidateReportGroupButtons();

        /// <summary>
        /// Marks the SetValues button for refresh
        /// </summary>
        void InvalidateSetValuesButton();

        /// <summary>
        /// Marks the SubmitValues button for refresh.
        /// </summary>
        void InvalidateSubmitValuesButton();

    }
}
