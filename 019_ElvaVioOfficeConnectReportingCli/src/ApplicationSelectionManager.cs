namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using Microsoft.Office.Interop.Excel;
    using ISelectionManager = OfficeConnect.Reporting.Clients.Interfaces.ISelectionManager;

    /// <summary>The class is responsible for operations related to Application and Selection.</summary>
    public class ApplicationSelectionManager : ISelectionManager
    {
        /// <summary>
        /// The reference to application.
        /// </summary>
        private readonly _Application application;

        /// <summary>
        /// The Range where there are stored values relative to selection.
        /// </summary>
        private Range selection;

        public ApplicationSelectionManager(_Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public void ClearSelection() => selection = null;

        /// <summary>
        /// Does nothing when no selection has been stored or it was cleared, so the current
        /// selection is left as is.
        /// </summary>
        public void RestoreLocationSelection()
        {
            if (selection != null)
            {
                selection.Select();
            }
        }

        public void StoreLocationSelection()
        {
            // Keeps the active window's selected range, which stays selected even when another
            // cell is active, so a later restore reselects the whole block.
            selection = application.ActiveWindow.RangeSelection;
        }
    }
}
