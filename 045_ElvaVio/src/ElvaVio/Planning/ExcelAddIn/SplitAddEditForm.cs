using System;
using System.Windows.Forms;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Asks for the name of a split: a new split in Add mode, the new name of the selected split in
    /// Rename mode. OK is enabled only while the name holds more than white space.
    /// </summary>
    public partial class SplitAddEditForm : Form
    {
        public SplitAddEditForm(DialogMode mode)
        {
            InitializeComponent();

            Mode = mode;
            Text = mode == DialogMode.Rename ? Strings.RenameSplitCommandLabel : Strings.AddSplitCommandLabel;
            UpdateOkButton();
        }

        public DialogMode Mode { get; }

        /// <summary>
        /// The name shown in the box; read back trimmed.
        /// </summary>
        public string SplitName
        {
            get
            {
                return splitNameTextBox.Text.Trim();
            }

            set
            {
                splitNameTextBox.Text = value ?? string.Empty;
                splitNameTextBox.SelectAll();
            }
        }

        private void SplitNameTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateOkButton();
        }

        private void UpdateOkButton()
        {
            okButton.Enabled = !string.IsNullOrWhiteSpace(splitNameTextBox.Text);
        }
    }
}
