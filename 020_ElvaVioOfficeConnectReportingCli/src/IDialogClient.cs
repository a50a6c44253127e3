/*
 * Extends the asynchronous dialog contract with blocking counterparts that return the user's
 * answer directly, plus the about form and the user settings dialog.
 */
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDialogClient : IDialogClientAsync
    {
        void ShowAboutForm();
        void ShowMessage(string message);
        void ShowError(string message);
        /// <summary>
        /// Takes the settings sources and the capability and login flags as arguments rather than
        /// reading them itself.
        /// </summary>
        void ShowUserSettingsDialog(IApplicationSettings applicationSettingsClient, ISharedSettingsClient sharedSettingsClient, ProductFeatures supportedFeatures, bool isSetValuesSupported, bool isLoggedIn);
        bool GetYesNoInput(string message);
        bool? GetYesNoCancelInput(string message);
        bool GetOkCancelInput(string message);
    }
}
