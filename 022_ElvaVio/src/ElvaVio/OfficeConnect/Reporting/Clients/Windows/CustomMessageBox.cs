using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Message box that shows the text of an <see cref="ApplicationMessage"/> with one button for
    /// each of its buttons. <see cref="Result"/> holds the id of the button that was pressed; closing
    /// the box without pressing a button gives the message's default cancel button id.
    /// </summary>
    public class CustomMessageBox : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMessageBox"/> class.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public CustomMessageBox(ApplicationMessage message)
        {
            Throw.IfNull(message, nameof(message));

            this.Result = message.DefaultCancelMessageButtonId;
            this.Text = CommonStrings.ProductName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Padding = new Padding(12);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { AutoSize = true, MaximumSize = new Size(420, 0), Text = message.Message, Margin = new Padding(0, 0, 0, 12) });

            var buttonPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            // Buttons are shown in the order of the message, right-aligned.
            foreach (var messageButton in message.Buttons.Reverse())
            {
                var button = new Button { AutoSize = true, Text = messageButton.Label, Tag = messageButton.Id };
                button.Click += (sender, args) =>
                {
                    this.Result = (string)((Button)sender).Tag;
                    this.DialogResult = DialogResult.OK;
                };
                buttonPanel.Controls.Add(button);

                if (messageButton.Id == message.DefaultCancelMessageButtonId)
                {
                    this.CancelButton = button;
                }
            }

            layout.Controls.Add(buttonPanel);
            this.Controls.Add(layout);
        }

        /// <summary>
        /// Gets the id of the pressed button, or the default cancel button id when the box was closed.
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Shows the message box as a modal dialog of the specified owner.
        /// </summary>
        /// <param name="owner">The owner window; may be null.</param>
        /// <param name="centerOnOwner">True to center the box on its owner.</param>
        public DialogResult ShowDialog(IWin32Window owner, bool centerOnOwner)
        {
            this.StartPosition = centerOnOwner && owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            return owner == null ? this.ShowDialog() : this.ShowDialog(owner);
        }
    }
}
