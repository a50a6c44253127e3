using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf.Windows;
using ElvaVio.Reporting.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Client for all dialog boxes used in Excel.
    /// </summary>
    public class DialogClient : IDialogClient, IDialogClientAsync
    {
        /// <summary>
        /// Null means the owner is taken from ApplicationMessageBox.DefaultOwner each time a dialog
        /// is shown.
        /// </summary>
        private readonly IWin32Window owner;

        /// <summary>
        /// Get the owner of the dialog, which defaults to the owner set within <see cref="ApplicationMessageBox" />.
        /// </summary>
        private IWin32Window Owner => this.owner ?? ApplicationMessageBox.DefaultOwner;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogClient"/> class.
        /// </summary>
        public DialogClient()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogClient"/> class.
        /// </summary>
        public DialogClient(IWin32Window owner)
        {
            // An explicit owner must not be null; use the parameterless constructor for the
            // default owner.
            this.owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Show about form.
        /// </summary>
        public void ShowAboutForm()
        {
            AboutForm.Show(
                this.Owner,
                CommonStrings.ProductName,
                string.Format(CultureInfo.CurrentCulture, Strings.CopyrightText, System.DateTime.Now.Year),
                System.Environment.UserName);
        }

        /// <summary>
        /// Show a message to user.
        /// </summary>
        public void ShowMessage(string message)
        {
            ApplicationMessageBox.Show(this.Owner, message);
        }

        /// <summary>
        /// Show a error message to user.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public void ShowError(string message)
        {
            ApplicationMessageBox.Show(this.Owner, message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Show user setting dialog.
        /// </summary>
        public void ShowUserSettingsDialog(IApplicationSettings applicationSettingsClient, ISharedSettingsClient sharedSettingsClient, ProductFeatures supportedFeatures, bool isSetValuesSupported, bool isLoggedIn)
        {
            // The dialog is disposed once the modal call returns.
            using (UserSettingsDialog settingsDialog = new UserSettingsDialog(applicationSettingsClient, sharedSettingsClient, supportedFeatures, isSetValuesSupported, isLoggedIn))
            {
                settingsDialog.ShowDialog(this.Owner);
            }
        }

        /// <summary>
        /// Get yes/no/cancel input from user.
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <returns>True if user confirmed yes, false if user confirmed no, null if user cancelled.</returns>
        public bool? GetYesNoCancelInput(string message)
        {
            // Closing the box without choosing is reported the same as Cancel: null.
            switch (ApplicationMessageBox.Show(this.Owner, message, MessageBoxButtons.YesNoCancel))
            {
                case DialogResult.Yes:
                    return true;
                case DialogResult.No:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get yes/no input from user.
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <returns>True if user confirmed yes, false if user confirmed no or cancelled.</returns>
        public bool GetYesNoInput(string message)
        {
            // Any result other than Yes, including closing the box, counts as No.
            switch (ApplicationMessageBox.Show(this.Owner, message, MessageBoxButtons.YesNo))
            {
                case DialogResult.Yes:
                    return true;
                case DialogResult.No:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get OK/Cancel input from user.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <returns>True if user confirmed OK, false if user cancelled.</returns>
        public bool GetOkCancelInput(string message)
        {
            // Only OK returns true; closing the box counts as cancel.
            return ApplicationMessageBox.Show(this.Owner, message, MessageBoxButtons.OKCancel) == DialogResult.OK;
        }

        #region Asynchronous methods

        /// <summary>
        /// Show a message to user.
        /// </summary>
        public Task ShowMessageAsync(string message)
        {
            // These async variants run synchronously and block the caller until the modal dialog
            // closes; the returned task is already complete.
            ShowMessage(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Show a confirmation dialog based on the ApplicationMessage object passed in.
        /// </summary>
        /// <param name="message">The Application message.</param>
        /// <returns>The selected result by user.</returns>
        public Task<string> ShowMessageAsync(ApplicationMessage message)
        {
            Throw.IfNull(message, nameof(message));

            var customMessageBox = new CustomMessageBox(message);
            // The modal call returns only after the user closes the box, so Result is set before
            // it is read.
            customMessageBox.ShowDialog(this.Owner, true);

            return Task.FromResult(customMessageBox.Result);
        }

        /// <summary>
        /// Show a error message to user.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public Task ShowErrorAsync(string message)
        {
            ShowError(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Get yes/no input from user.
        /// </summary>
        public Task<bool> GetYesNoInputAsync(string message)
        {
            return Task.FromResult(GetYesNoInput(message));
        }

        /// <summary>
        /// Get yes/no/cancel input from user.
        /// </summary>
        public Task<bool?> GetYesNoCancelInputAsync(string message)
        {
            return Task.FromResult(GetYesNoCancelInput(message));
        }

        /// <summary>
        /// Get OK/Cancel input from user.
        /// </summary>
        public Task<bool> GetOkCancelInputAsync(string message)
        {
            return Task.FromResult(GetOkCancelInput(message));
        }

        #endregion
    }
}
