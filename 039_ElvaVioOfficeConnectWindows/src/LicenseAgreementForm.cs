/*
 * Builds a fixed license dialog in code, with a read-only text box showing the agreement formatted
 * with the product name, plus Accept and Decline buttons that set the dialog result. OnFormClosing
 * turns every result other than Yes into No, so callers only need to test for Yes.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the license agreement. The dialog result is <see cref="DialogResult.Yes"/> only when
    /// the user accepts it; declining or closing gives <see cref="DialogResult.No"/>.
    /// </summary>
    public class LicenseAgreementForm : Form
    {
        private readonly TextBox agreementTextBox;

        public LicenseAgreementForm()
        {
            this.Text = Strings.LicenseAgreementTitle;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(520, 400);

            this.agreementTextBox = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new Point(12, 12),
                Size = new Size(496, 340),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            };

            var acceptButton = new Button
            {
                Text = Strings.AcceptButtonText,
                DialogResult = DialogResult.Yes,
                Location = new Point(352, 362),
                Size = new Size(75, 26),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };

            var declineButton = new Button
            {
                Text = Strings.DeclineButtonText,
                DialogResult = DialogResult.No,
                Location = new Point(433, 362),
                Size = new Size(75, 26),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };

            this.Controls.Add(this.agreementTextBox);
            this.Controls.Add(acceptButton);
            this.Controls.Add(declineButton);
            // Escape acts as Decline. No accept button is assigned, so only Accept itself gives
            // Yes.
            this.CancelButton = declineButton;
            // Setting the name here fills the agreement text even if the caller never sets a
            // product name.
            this.ProductDisplayName = string.Empty;
        }

        /// <summary>
        /// Gets or sets the product name that the agreement is shown for.
        /// </summary>
        public string ProductDisplayName
        {
            get => this.productDisplayName;
            set
            {
                // Null is stored as empty, so the format never receives null and the getter never
                // returns null.
                this.productDisplayName = value ?? string.Empty;
                this.agreementTextBox.Text = string.Format(CultureInfo.CurrentCulture, Strings.LicenseAgreementText, this.productDisplayName);
            }
        }

        /// <summary>
        /// Backing field of ProductDisplayName; it is non-null from the end of construction on.
        /// </summary>
        private string productDisplayName;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing the window any other way than with Accept counts as declining.
            if (this.DialogResult != DialogResult.Yes)
            {
                // For example, closing with the title-bar button, which would otherwise give
                // Cancel, gives No here.
                this.DialogResult = DialogResult.No;
            }

            base.OnFormClosing(e);
        }
    }
}
