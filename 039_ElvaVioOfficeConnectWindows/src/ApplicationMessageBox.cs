namespace ElvaVio.OfficeConnect.Windows
{
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Message boxes of the application: each one has the application's name as its caption and,
    /// unless another owner is given, <see cref="DefaultOwner"/> as its owner.
    /// </summary>
    public static class ApplicationMessageBox
    {
        /// <summary>
        /// Gets or sets the window that owns the application's dialogs, usually the host
        /// application's main window.
        /// </summary>
        public static IWin32Window DefaultOwner { get; set; }

        /// <summary>
        /// Gets the name shown in the caption of the application's dialogs.
        /// </summary>
        public static string ApplicationName => ProductInfo.ProductNameShort;

        public static DialogResult Show(string message)
        {
            return Show(DefaultOwner, message, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, MessageBoxButtons buttons)
        {
            return Show(DefaultOwner, message, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(DefaultOwner, message, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return Show(DefaultOwner, message, buttons, icon, defaultButton);
        }

        public static DialogResult Show(IWin32Window owner, string message)
        {
            return Show(owner, message, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string message, MessageBoxButtons buttons)
        {
            return Show(owner, message, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, message, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return owner == null
                ? MessageBox.Show(message, ApplicationName, buttons, icon, defaultButton)
                : MessageBox.Show(owner, message, ApplicationName, buttons, icon, defaultButton);
        }
    }
}
