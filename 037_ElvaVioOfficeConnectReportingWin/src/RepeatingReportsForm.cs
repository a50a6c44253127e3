/*
 * Shows the repeating reports view model in four controls: an element type combo, a checked list
 * of that type's elements, a name option combo and a refresh box. Every control change is written
 * straight into the view model, so OK copies nothing back. Picking a new element type stores it in
 * the view model and calls LoadElementType, which refills the elements and name options from the
 * view model. OK stays open with a message while SelectedIdentities is empty; otherwise it sets
 * the result to OK.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows;

    /// <summary>
    /// The repeating reports dialog: the element type the report is repeated over, the elements
    /// to make a copy of the report for, how the copies are named and whether they are refreshed.
    /// The dialog result is OK when the user confirmed with at least one element chosen.
    /// </summary>
    public class RepeatingReportsForm : Form
    {
        /// <summary>
        /// The view model holds every choice. The form writes each change into it at once.
        /// </summary>
        private readonly RepeatingReportsViewModel viewModel;

        private ComboBox elementTypesComboBox;
        private CheckedListBox elementsListBox;
        private ComboBox nameOptionsComboBox;
        private CheckBox refreshCheckBox;
        private Button okButton;
        private Button cancelButton;

        public RepeatingReportsForm(RepeatingReportsViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            this.InitializeComponent();

            this.elementTypesComboBox.DisplayMember = "Name";
            this.elementTypesComboBox.DataSource = viewModel.ElementTypes.ToList();
            // The SelectedIndexChanged handler is attached after the DataSource and SelectedItem
            // are set, so the initial binding does not trigger a reload. LoadElementType at the
            // end of the constructor does the first load instead.
            this.elementTypesComboBox.SelectedItem = viewModel.SelectedElementType;
            this.elementTypesComboBox.SelectedIndexChanged += this.ElementTypesComboBox_SelectedIndexChanged;
            this.refreshCheckBox.Checked = viewModel.RefreshRepeatedReports;
            this.refreshCheckBox.CheckedChanged += (sender, e) => viewModel.RefreshRepeatedReports = this.refreshCheckBox.Checked;
            this.elementsListBox.ItemCheck += this.ElementsListBox_ItemCheck;
            this.nameOptionsComboBox.DisplayMember = "DisplayText";
            // This handler is attached before LoadElementType binds the combo's DataSource, so
            // that binding fires it. That is why LoadElementType saves the option first.
            this.nameOptionsComboBox.SelectedIndexChanged += (sender, e) =>
                viewModel.SelectedReportNameOption = (RepeatingReportsNameOption)this.nameOptionsComboBox.SelectedItem;
            this.okButton.Click += this.OkButton_Click;

            this.LoadElementType();
        }

        private void ElementTypesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The view model is told the new type before the reload, because LoadElementType reads
            // that type's Elements and NameOptions.
            this.viewModel.SelectedElementType = (ElvaVio.Reporting.DataAdapter.ReportElementType)this.elementTypesComboBox.SelectedItem;
            this.LoadElementType();
        }

        /// <summary>
        /// Shows the elements and name options of the element type chosen.
        /// </summary>
        private void LoadElementType()
        {
            // The list is rebuilt, with each element's check state taken from its IsSelected flag.
            this.elementsListBox.Items.Clear();
            foreach (var element in this.viewModel.Elements)
            {
                this.elementsListBox.Items.Add(element, element.IsSelected);
            }

            // The option is saved before binding, because binding fires SelectedIndexChanged and
            // overwrites the view model's option with the new list's first item. The next two
            // lines restore it.
            var selectedOption = this.viewModel.SelectedReportNameOption;
            this.nameOptionsComboBox.DataSource = this.viewModel.NameOptions.ToList();
            this.nameOptionsComboBox.SelectedItem = selectedOption;
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so NewValue, not the current check state, is
        /// what gets stored.
        /// </summary>
        private void ElementsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ((RepeatingReportElement)this.elementsListBox.Items[e.Index]).IsSelected = e.NewValue == CheckState.Checked;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // With no element selected, a message is shown and the dialog stays open.
            if (!this.viewModel.SelectedIdentities.Any())
            {
                ApplicationMessageBox.Show(this, Strings.NoRepeatingElementSelectedMessage);
                return;
            }

            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Cancel carries DialogResult.Cancel and closes without a handler. OK has no DialogResult
        /// of its own, so only OkButton_Click can return OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementTypesComboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            this.elementsListBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            this.nameOptionsComboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            this.refreshCheckBox = new CheckBox { Dock = DockStyle.Top, Text = Strings.RefreshRepeatedReportsLabel, AutoSize = true };
            this.okButton = new Button { Text = Strings.OKButtonText, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            this.cancelButton = new Button { Text = Strings.CancelButtonText, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(this.cancelButton);
            buttons.Controls.Add(this.okButton);

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 80 };
            bottom.Controls.Add(this.refreshCheckBox);
            bottom.Controls.Add(this.nameOptionsComboBox);
            bottom.Controls.Add(new Label { Dock = DockStyle.Top, Text = Strings.RepeatingReportNameLabel, AutoSize = true });

            this.Controls.Add(this.elementsListBox);
            this.Controls.Add(this.elementTypesComboBox);
            this.Controls.Add(new Label { Dock = DockStyle.Top, Text = Strings.RepeatingElementTypeLabel, AutoSize = true });
            this.Controls.Add(bottom);
            this.Controls.Add(buttons);

            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.Text = Strings.RepeatingReportsWindowTitle;
            this.ClientSize = new System.Drawing.Size(360, 420);
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
        }
    }
}
