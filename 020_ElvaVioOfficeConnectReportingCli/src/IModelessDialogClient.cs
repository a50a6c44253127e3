using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Tracks modeless dialogs by workbook identity.
    /// </summary>
    public interface IModelessDialogClient
    {
        /// <summary>
        /// Closes all dialogs.
        /// </summary>
        void CloseAll();

        /// <summary>
        /// Closes the dialog associated with the identity.
        /// </summary>
        void Close(Identity workbookIdentity);

        /// <summary>
        /// Checks if a dialog is visible.
        /// </summary>
        bool IsVisible(Identity workbookIdentity);
    }
}
