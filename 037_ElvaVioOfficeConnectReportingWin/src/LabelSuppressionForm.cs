/*
 * Binds the grid to the view model's list of label suppression rows and keeps the view model told
 * which grid row is current, so that cells selected in the sheet land in that row. After each edit
 * the edited row validates itself, and filling in the last row appends a new blank one. OK checks
 * the view model's IsValid flag: if the list is invalid it shows an error through the dialog
 * client; otherwise it commits and closes with OK. The window title follows the view model's
 * Title. On close the form unhooks from the view model and calls Cleanup.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    /// <summary>
    /// The label suppression dialog: a list of the rows whose labels are suppressed, each given as
    /// a row number or a "from:to" range, typed in or taken from the cells selected in the sheet
    /// while the dialog is open. OK applies the list to the report part.
    /// </summary>
    public class LabelSuppressionForm : Form
    {
        /// <summary>
        /// The view model owns the rows, the title, the validity check and the commit. The form
        /// only reads it and pushes grid state into it.
        /// </summary>
        private readonly LabelSuppressionViewModel viewModel;
        private readonly IDialogClient dialogClient;

        private DataGridView suppressionsGrid;
        private Button okButton;
        private Button cancelButton;

        public LabelSuppressionForm(LabelSuppressionViewModel viewModel, IDialogClient dialogClient)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));

            this.InitializeComponent();

            this.Text = viewModel.Title;
            this.suppressionsGrid.DataSource = viewModel.LabelSuppressions;
            this.suppressionsGrid.CurrentCellChanged += this.SuppressionsGrid_CurrentCellChanged;
            this.suppressionsGrid.CellEndEdit += this.SuppressionsGrid_CellEndEdit;
            this.okButton.Click += this.OkButton_Click;
            this.cancelButton.Click += (sender, e) => this.Close();
            viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            // Called once here because CurrentCellChanged has not fired yet, so the view model
            // needs the starting row now.
            this.UpdateCurrentRow();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The event's delegate references this form, so unhooking keeps the view model from
            // holding the closed form.
            this.viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            this.viewModel.Cleanup();
            base.OnFormClosed(e);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Title is mirrored. Every other property change is ignored.
            if (e.PropertyName == nameof(LabelSuppressionViewModel.Title))
            {
                this.Text = this.viewModel.Title;
            }
        }

        private void SuppressionsGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            this.UpdateCurrentRow();
        }

        /// <summary>
        /// The cells selected in the sheet go to the row that is current in the grid.
        /// </summary>
        private void UpdateCurrentRow()
        {
            var row = this.suppressionsGrid.CurrentRow;
            // With an empty grid, CurrentRow is null, so the view model gets a null row and index
            // -1.
            this.viewModel.CurrentRow = row?.DataBoundItem as LabelSuppressionRow;
            this.viewModel.CurrentRowIndex = row?.Index ?? -1;
        }

        private void SuppressionsGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Rows whose bound item is not a LabelSuppressionRow are ignored.
            if (!(this.suppressionsGrid.Rows[e.RowIndex].DataBoundItem is LabelSuppressionRow row))
            {
                return;
            }

            row.Validate();

            // A blank row stays at the end for the next entry.
            if (e.RowIndex == this.suppressionsGrid.Rows.Count - 1 && !string.IsNullOrEmpty(row.Value))
            {
                // Example: with three rows, typing "5" in row index 2 adds a fourth row. Editing
                // row index 1, or leaving the last row empty, adds none. AllowUserToAddRows is
                // false, so this is the only way rows grow.
                this.viewModel.AddRow();
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // An invalid list keeps the dialog open with nothing committed.
            if (!this.viewModel.IsValid)
            {
                this.dialogClient.ShowError(Strings.InvalidLabelSuppressionStateError);
                return;
            }

            this.viewModel.CommitChanges();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// AutoGenerateColumns is off, so only the editable Value column and the read-only
        /// ValueDescription column appear. Enter triggers OK through AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.suppressionsGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            this.suppressionsGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Value",
                DataPropertyName = nameof(LabelSuppressionRow.Value),
                HeaderText = Strings.RowColumnHeader
            });
            this.suppressionsGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "ValueDescription",
                DataPropertyName = nameof(LabelSuppressionRow.ValueDescription),
                HeaderText = string.Empty,
                ReadOnly = true
            });

            this.okButton = new Button { Text = Strings.OKButtonText };
            this.cancelButton = new Button { Text = Strings.CancelButtonText };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(this.cancelButton);
            buttons.Controls.Add(this.okButton);

            this.Controls.Add(this.suppressionsGrid);
            this.Controls.Add(buttons);

            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(320, 300);
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
        }
    }
}
