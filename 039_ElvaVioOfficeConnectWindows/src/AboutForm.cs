/*
 * Builds a fixed-size about dialog entirely in code. Its labels are filled through properties or
 * through the static Show method. The properties write straight into the labels, so a new value
 * shows at once, while the user line has no property and is filled only by Show. Show creates the
 * form, sets all text, opens it modally over the owner and disposes it once it closes.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the product's name, version and copyright.
    /// </summary>
    public class AboutForm : Form
    {
        private readonly Label productLabel;
        private readonly Label versionLabel;
        private readonly Label copyrightLabel;
        private readonly Label userLabel;
        private Version version;

        public AboutForm()
        {
            this.Text = Strings.AboutTitle;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(380, 170);

            // The product name uses a bold copy of the form's own font, so it keeps the form's
            // typeface and size.
            this.productLabel = new Label { Location = new Point(12, 12), Size = new Size(356, 24), Font = new Font(this.Font, FontStyle.Bold) };
            this.versionLabel = new Label { Location = new Point(12, 42), Size = new Size(356, 20) };
            this.copyrightLabel = new Label { Location = new Point(12, 68), Size = new Size(356, 36) };
            this.userLabel = new Label { Location = new Point(12, 106), Size = new Size(356, 20) };
            var okButton = new Button { Text = Strings.OkButtonText, DialogResult = DialogResult.OK, Location = new Point(293, 134), Size = new Size(75, 26) };

            this.Controls.AddRange(new Control[] { this.productLabel, this.versionLabel, this.copyrightLabel, this.userLabel, okButton });
            // OK is both the accept and the cancel button, so Enter and Escape both close the box
            // with OK.
            this.AcceptButton = okButton;
            this.CancelButton = okButton;
            // Set through the property rather than the field so the version label is filled as
            // well; a caller may set another version afterwards.
            this.Version = typeof(AboutForm).Assembly.GetName().Version;
        }

        public string ProductDisplayName
        {
            get => this.productLabel.Text;
            set => this.productLabel.Text = value;
        }

        public string CopyrightText
        {
            get => this.copyrightLabel.Text;
            set => this.copyrightLabel.Text = value;
        }

        public Version Version
        {
            get => this.version;
            set
            {
                this.version = value;
                // The label text is rebuilt on every set, so it always matches the stored version.
                this.versionLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.VersionText, value);
            }
        }

        /// <summary>
        /// Shows the about box for the product and the signed-in user.
        /// </summary>
        public static void Show(IWin32Window owner, string productName, string copyrightText, string userName)
        {
            // The using block disposes the form and its controls as soon as the modal dialog
            // returns.
            using (var aboutForm = new AboutForm())
            {
                aboutForm.ProductDisplayName = productName;
                aboutForm.CopyrightText = copyrightText;
                // The user line is written to the label directly because it has no public
                // property.
                aboutForm.userLabel.Text = string.Format(CultureInfo.CurrentCulture, Strings.UserText, userName);
                aboutForm.ShowDialog(owner);
            }
        }
    }
}
