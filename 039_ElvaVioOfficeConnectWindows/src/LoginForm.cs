namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Drawing;
    using System.Security;
    using System.Windows.Forms;
    using ElvaVio.Connection;

    /// <summary>
    /// Asks for a user name and password and builds the credential with the login provider's
    /// credential factory.
    /// </summary>
    public class LoginForm : Form
    {
        private readonly IWin32Window owner;
        private readonly CredentialFactory credentialFactory;
        private readonly TextBox userNameTextBox;
        private readonly TextBox passwordTextBox;
        private readonly CheckBox rememberUserNameCheckBox;
        private readonly Button okButton;

        public LoginForm(IWin32Window owner, string userName, string password, CredentialFactory credentialFactory)
        {
            this.owner = owner;
            this.credentialFactory = credentialFactory ?? throw new ArgumentNullException(nameof(credentialFactory));

            this.Text = Strings.LoginTitle;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(340, 160);

            var userNameLabel = new Label { Text = Strings.UserNameLabel, Location = new Point(12, 15), Size = new Size(90, 20) };
            this.userNameTextBox = new TextBox { Location = new Point(108, 12), Size = new Size(220, 20), Text = userName ?? string.Empty };
            var passwordLabel = new Label { Text = Strings.PasswordLabel, Location = new Point(12, 45), Size = new Size(90, 20) };
            this.passwordTextBox = new TextBox { Location = new Point(108, 42), Size = new Size(220, 20), UseSystemPasswordChar = true, Text = password ?? string.Empty };
            this.rememberUserNameCheckBox = new CheckBox { Text = Strings.RememberUserNameLabel, Location = new Point(108, 72), Size = new Size(220, 20) };
            this.okButton = new Button { Text = Strings.OkButtonText, DialogResult = DialogResult.OK, Location = new Point(172, 120), Size = new Size(75, 26) };
            var cancelButton = new Button { Text = Strings.CancelButtonText, DialogResult = DialogResult.Cancel, Location = new Point(253, 120), Size = new Size(75, 26) };

            this.userNameTextBox.TextChanged += (sender, e) => this.UpdateOkButton();
            this.passwordTextBox.TextChanged += (sender, e) => this.UpdateOkButton();

            this.Controls.AddRange(new Control[] { userNameLabel, this.userNameTextBox, passwordLabel, this.passwordTextBox, this.rememberUserNameCheckBox, this.okButton, cancelButton });
            this.AcceptButton = this.okButton;
            this.CancelButton = cancelButton;
            this.UpdateOkButton();
        }

        public string UserName
        {
            get => this.userNameTextBox.Text;
            set => this.userNameTextBox.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Sets whether the user name is locked, so that only the password can be entered.
        /// </summary>
        public bool DisableUserName
        {
            set => this.userNameTextBox.Enabled = !value;
        }

        public bool RememberUserName
        {
            get => this.rememberUserNameCheckBox.Checked;
            set => this.rememberUserNameCheckBox.Checked = value;
        }

        /// <summary>
        /// Shows the form and returns the credential that was entered, or null when the user
        /// cancelled.
        /// </summary>
        public ICredential GetCredential()
        {
            if (this.ShowDialog(this.owner) != DialogResult.OK)
            {
                return null;
            }

            var securePassword = new SecureString();
            foreach (var character in this.passwordTextBox.Text)
            {
                securePassword.AppendChar(character);
            }

            securePassword.MakeReadOnly();
            return this.credentialFactory.CreateCredentialAsync(new UserCredentialSource(this.UserName, securePassword)).Result;
        }

        private void UpdateOkButton()
        {
            this.okButton.Enabled = this.userNameTextBox.Text.Length > 0 && this.passwordTextBox.Text.Length > 0;
        }
    }
}
