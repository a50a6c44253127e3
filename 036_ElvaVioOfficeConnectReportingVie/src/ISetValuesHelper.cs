using System.Threading.Tasks;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>Utility that handles the details needed to update report values.</summary>
    public interface ISetValuesHelper
    {
        /// <summary>Determine if the workbook can support updating values.</summary>
        bool CanSetValues();

        /// <summary>Asynchronously toggles the Set Values SR on or off.</summary>
        /// <param name="workbookClient">WorkbookClient to toggle Set Values on or off.</param>
        /// <param name="enable">True to enable Set Values, false to disable Set Values.</param>
        /// <remarks>This method makes no changes to the currently selected SR in the workbook.</remarks>
        Task<bool> ToggleSetValues(IWorkbookClient workbookClient, bool enable);

        /// <summary> Asynchronously toggles the Set Values SR on or off.</summary>
        /// <param name="workbookClient">WorkbookClient to toggle Set Values on or off.</param>
        /// <param name="enable">True to enable Set Values, false to disable Set Values.</param>
        /// <param name="skipRefresh">True to skip refresh after toggling.</param>
        /// <remarks>This method makes no changes to the currently selected SR in the workbook.</remarks>
        Task<bool> ToggleSetValues(IWorkbookClient workbookClient, bool enable, bool skipRefresh);

        /// <summary>Asynchronously enables Set Values and hides ribbon buttons that can't update values when Set Values is on.</summary>
        Task SetValues();

        /// <summary>Check if the "Set values enabled" option is set, and show a message to the user if it's not.
        /// If the user has set the option, this function will return true. Otherwise, it will return the user's choice.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient that determines the current workbook to check the Set Values option in.</param>
        /// <returns>true if Set Values can be active.</returns>
        bool ShowSetValuesEnabledMessage(IWorkbookClient workbookClient);

        /// <summary>Handle disabling Set Values if it is enabled when the Setup task pane is closed.</summary>
        /// <param name="workbookClient">WorkbookClient to check Set Values on.</param>
        /// <returns>True if Set Values was disabled, false otherwise.</returns>
        Task<bool> HandleSetValuesActiveOnExit(IWorkbookClient workbookClient);

        /// <summary>Formatting and related info may be stored between user actions. In the case of set values, the stored
        /// set value info should be disposed in some cases. This function should be called when setup operations are performed.</summary>
        /// <param name="workbookClient">workbook to update formatting for.</param>
        /// <param name="applyFormatting">True to apply formatting, false otherwise.</param>
        void UpdateFormatting(IWorkbookClient workbookClient, bool applyFormatting);
    }
}
