/*
 * Runs a modal dialog for the display options of a planning view: the time range (start and end
 * period types, leaf periods and offsets), a grid of checkbox columns per stratum with a "select
 * all" checkbox in each header, optional zero-row suppression, and up to two comparison versions
 * with year offsets. Most controls are data-bound to a DisplayOptionsViewModel built from the info
 * passed in, and the event handlers push the values that the bindings do not carry, then re-run
 * validation. A shared Suppression guard makes the handlers ignore changes the form makes itself,
 * both during construction and while grid or header updates run. OK copies the view model's
 * ViewState into the ViewState property, and only when the model reports a valid state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Controls;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using Period = ElvaVio.Planning.Client.ExcelPlanning.Period;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn
{
    public partial class DisplayOptionsForm : Form
    {
        /// <summary>
        /// Holds all editable state; nearly every binding and handler below reads or writes it.
        /// </summary>
        private readonly DisplayOptionsViewModel viewModel;
        /// <summary>
        /// Owned by the form and released in Dispose.
        /// </summary>
        private readonly Bitmap errorImage;

        /// <summary>
        /// Re-entrancy guard shared by the handlers: code that changes controls calls Suppress and
        /// Resume in try/finally, and handlers return early while IsSuppressed is set.
        /// </summary>
        private readonly Suppression suppressSelectionChange = new Suppression();

        /// <summary>
        /// Inclusive bounds checked by the version offset Validating handlers; text outside -99..99
        /// is rejected and reset to 0.
        /// </summary>
        private const int MaximumYearsOffset = 99;
        private const int MinimumYearsOffset = -99;

        /// <summary>
        /// Set only in okButton_Click, so it stays null when the dialog is cancelled or closed any
        /// other way.
        /// </summary>
        public ViewState ViewState { get; private set; }

        public DisplayOptionsForm(DisplayOptionsInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The guard stays on across InitializeComponent and the data source setup, so the
            // designer-wired handlers return early while the initial values flow into the
            // controls; finally turns it back off even if setup throws.
            try
            {
                suppressSelectionChange.Suppress();
                InitializeComponent();

                viewModel = new DisplayOptionsViewModel(info);
                InitializeControlsDataSources();

                this.errorImage = GetIconBitmap(SystemIcons.Error);
                this.errorIcon.Image = this.errorImage;
            }
            finally
            {
                suppressSelectionChange.Resume();
            }
        }

        /// <summary>
        /// Draws the icon scaled to the system small-icon size with bicubic interpolation, then
        /// returns a copy so the canvas can be disposed by the using block.
        /// </summary>
        private static Bitmap GetIconBitmap(Icon icon)
        {
            Size iconSize = SystemInformation.SmallIconSize;
            using (Bitmap canvas = new Bitmap(iconSize.Width, iconSize.Height))
            {
                using (Graphics graphics = Graphics.FromImage(canvas))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(icon.ToBitmap(), new Rectangle(Point.Empty, iconSize));

                    return new Bitmap(canvas);
                }
            }
        }

        /// <summary>
        /// Unhooks the BeforeSelect handlers attached in InitializeVersionsTab; removing a handler
        /// that was never attached (comparison disabled) has no effect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.errorImage != null)
                {
                    this.errorImage.Dispose();
                }

                version1Tree.TreeView.BeforeSelect -= Version1TreeViewOnBeforeSelect;
                version2Tree.TreeView.BeforeSelect -= Version2TreeViewOnBeforeSelect;

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Binds the time tab, then the versions tab, then the zero-suppression checkbox, whose
        /// visibility and checked state both come from the view model.
        /// </summary>
        private void InitializeControlsDataSources()
        {
            InitializeTimeTab();
            InitializeVersionsTab();

            this.suppressZerosCheckBox.DataBindings.Add("Visible", this.viewModel, "AllowZeroRowSuppression");
            this.suppressZerosCheckBox.DataBindings.Add("Checked", this.viewModel, "SuppressZeroRows");
        }

        /// <summary>
        /// The start period binding uses OnPropertyChanged so the model updates as soon as the
        /// selection changes; the other bindings here use the default update mode.
        /// </summary>
        private void InitializeTimeTab()
        {
            this.startPeriodDropDown.DataSource = this.viewModel.StartPeriods;
            this.startPeriodDropDown.DisplayMember = "DisplayName";
            this.startPeriodDropDown.DataBindings.Add(
                "SelectedItem",
                this.viewModel,
                "StartPeriod",
                false,
                DataSourceUpdateMode.OnPropertyChanged);

            this.endPeriodDropDown.DataSource = this.viewModel.EndPeriods;
            this.endPeriodDropDown.DisplayMember = "DisplayName";
            this.endPeriodDropDown.DataBindings.Add("SelectedItem", this.viewModel, "EndPeriod");

            this.startLeafDropDown.DataSource = this.viewModel.LeafPeriods;
            this.startLeafDropDown.DisplayMember = "Name";
            this.startLeafDropDown.DataBindings.Add("Visible", this.viewModel, "ShowStartLeaf");
            this.startLeafDropDown.DataBindings.Add("SelectedItem", this.viewModel, "SelectedStartLeaf");
            // Both offset unit labels show the same HighestStratumLabel text from the time helper.
            this.startLeafsLabel.DataBindings.Add("Text", this.viewModel.ClientTimeHelper, "HighestStratumLabel");

            this.endLeafDropDown.DataSource = this.viewModel.LeafPeriods;
            this.endLeafDropDown.DisplayMember = "Name";
            this.endLeafDropDown.DataBindings.Add("Visible", this.viewModel, "ShowEndLeaf");
            this.endLeafDropDown.DataBindings.Add("SelectedItem", this.viewModel, "SelectedEndLeaf");
            this.endLeafsLabel.DataBindings.Add("Text", this.viewModel.ClientTimeHelper, "HighestStratumLabel");

            this.startOffsetPanel.DataBindings.Add("Visible", this.viewModel, "ShowStartOffSet");
            this.startLeafsOffsetTextBox.DataBindings.Add("Text", this.viewModel, "StartOffset");

            this.endOffsetPanel.DataBindings.Add("Visible", this.viewModel, "ShowEndOffset");
            this.endLeafsOffsetTextBox.DataBindings.Add("Text", this.viewModel, "EndOffset");

            // Binding the grid's DataSource to Columns means each rebind raises
            // DataBindingComplete, which rebuilds the column headers.
            this.columnsGrid.DataBindings.Add("DataSource", this.viewModel, "Columns");
            this.columnsGrid.DataBindings.Add("Visible", this.viewModel, "ShowColumns");

            // OK is enabled only while the view model says the state is valid.
            this.okButton.DataBindings.Add("Enabled", this.viewModel, "IsStateValid");

            // errorPanel.Visible is bound to a string; Format turns it into a bool, so null or ""
            // hides the panel and any message shows it.
            var validationBinding = new Binding("Visible", this.viewModel, "ValidationText");
            validationBinding.Format +=
                (sender, args) => args.Value = !string.IsNullOrEmpty((string) args.Value);
            validationBinding.Parse +=
                (sender, args) => args.Value = !string.IsNullOrEmpty((string) args.Value);
            this.errorPanel.DataBindings.Add(validationBinding);

            this.errorLabel.DataBindings.Add("Text", this.viewModel, "ValidationText");
        }

        /// <summary>
        /// Labels are formatted with the stratum name, and the tab is enabled only when version
        /// comparison is allowed; otherwise the method returns before filling the trees or adding
        /// any version bindings.
        /// </summary>
        private void InitializeVersionsTab()
        {
            var strataName = this.viewModel.Stratum.Name;

            this.selectYearLabel.Text = string.Format(
                CultureInfo.CurrentCulture, Strings.ComparisonLabel, strataName);

            var years = string.Format(CultureInfo.CurrentCulture, Strings.YearsLabel, strataName);

            this.version1YearsLabel.Text = years;
            this.version2YearLabel.Text = years;

            this.versionsTabPage.DataBindings.Add(
                "Enabled", this.viewModel, "AllowVersionComparison");

            if (!this.viewModel.AllowVersionComparison)
            {
                return;
            }

            // The year list is filled from the time helper's root periods.
            this.yearComboBox.DataSource
                = this.viewModel.ClientTimeHelper.RootPeriods.ToList();
            this.yearComboBox.DisplayMember = "Name";

            // The trees are filled, and their initial selection made, before the SelectedNode
            // bindings are added, because those bindings' Format handlers read the current
            // selection.
            this.PopulateVersionTrees();

            this.version1Tree.TreeView.BeforeSelect += Version1TreeViewOnBeforeSelect;
            this.version2Tree.TreeView.BeforeSelect += Version2TreeViewOnBeforeSelect;

            this.yearComboBox.DataBindings.Add(
                "SelectedItem", this.viewModel, "ComparisonPeriod");

            // The version checkboxes and offset boxes bind straight to the comparison entries on
            // the view state, not to view model properties.
            this.version1CheckBox.DataBindings.Add(
                "Checked", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1,
                "Enabled");

            Binding offsetTextBoxBinding = new Binding("Text", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1,
                "Offset");

            this.version1TextBox.DataBindings.Add(offsetTextBoxBinding);

            var version1Binding = new Binding(
                "SelectedNode", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1, "Id", true,
                DataSourceUpdateMode.OnPropertyChanged);

            // Format ignores the bound Id and shows whatever node is selected; AddNodes has
            // already selected the node whose Id matches.
            version1Binding.Format +=
                (sender, args) => args.Value = this.version1Tree.SelectedNode;
            // Parse turns the chosen node back into its Version's Id; DBNull, or a node whose Tag
            // is not a Version, gives null.
            version1Binding.Parse +=
                (sender, args) => args.Value = args.Value != DBNull.Value
                                                ? (((TreeNode) args.Value).Tag as Version)?.Id
                                                : (string) null;

            this.version1Tree.DataBindings.Add(version1Binding);

            var version2Binding = new Binding(
                "SelectedNode", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2, "Id", true,
                DataSourceUpdateMode.OnPropertyChanged);

            version2Binding.Format +=
                (sender, args) => args.Value = this.version2Tree.SelectedNode;
            version2Binding.Parse += (sender, args) => args.Value =
                                                       args.Value != DBNull.Value
                                                           ? (((TreeNode) args.Value).Tag as Version)?.Id
                                                           : (string) null;

            this.version2Tree.DataBindings.Add(version2Binding);

            this.version2CheckBox.DataBindings.Add(
                "Checked", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2,
                "Enabled");

            Binding offset2TextBoxBinding
                = new Binding(
                    "Text", this.viewModel.ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2, "Offset");

            this.version2TextBox.DataBindings.Add(offset2TextBoxBinding);
        }

        /// <summary>
        /// Walks the view model's version hierarchy once, filling both trees side by side.
        /// </summary>
        private void PopulateVersionTrees()
        {
            AddNodes(this.version1Tree.TreeView.Nodes, this.version2Tree.TreeView.Nodes,
                     this.viewModel.VersionsTree);
        }

        /// <summary>
        /// Recursive depth-first copy: each version gets a node in each tree, keyed by its Id and
        /// tagged with the Version, then its child versions are added under those nodes. A node
        /// whose Id matches the stored comparison version Id becomes that tree's selection; if
        /// several match, the last one visited wins.
        /// </summary>
        private void AddNodes(
            TreeNodeCollection tree1Nodes, TreeNodeCollection tree2Nodes,
            IEnumerable<Version> versions)
        {
            foreach (Version version in versions)
            {
                // Identify nodes by the version id
                var node = tree1Nodes.Add(version.Id, version.Name);
                node.Tag = version;

                if (version.Id == this.viewModel.ViewState?.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1.Id)
                {
                    this.version1Tree.SelectedNode = node;
                }

                var node2 = tree2Nodes.Add(version.Id, version.Name);
                node2.Tag = version;

                if (version.Id == this.viewModel.ViewState?.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2.Id)
                {
                    this.version2Tree.SelectedNode = node2;
                }

                AddNodes(node.Nodes, node2.Nodes, version.Versions);
            }
        }

        /// <summary>
        /// Decides, before a node in the first tree is selected, whether the dropdown closes.
        /// </summary>
        private void Version1TreeViewOnBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            SetTreeCloseOnSelect(this.version1Tree, e.Node);
        }

        /// <summary>
        /// Same decision for the second tree.
        /// </summary>
        private void Version2TreeViewOnBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            SetTreeCloseOnSelect(this.version2Tree, e.Node);
        }

        /// <summary>
        /// The dropdown closes unless the node holds a Version of type WORKING_SANDBOX; a null node
        /// or a tag that is not a Version also closes it.
        /// </summary>
        private static void SetTreeCloseOnSelect(ComboTree tree, TreeNode selectedNode)
        {
            Version version = selectedNode?.Tag as Version;
            tree.CloseTreeOnSelect = version == null ||
                                     version.VersionType != VersionType.WORKING_SANDBOX;
        }

        /// <summary>
        /// Checks validity again before accepting, and sets ViewState before DialogResult so a
        /// caller that sees OK can read it.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!this.viewModel.IsStateValid)
            {
                return;
            }

            this.ViewState = this.viewModel.ViewState;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Ignores changes made under the guard, such as the per-cell writes in
        /// HeaderCell_CheckedChanged. Header row events (index -1) return inside the try, so Resume
        /// still runs; otherwise the row is repainted and the header checkboxes are re-synced and
        /// revalidated.
        /// </summary>
        private void columnsGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            try
            {
                suppressSelectionChange.Suppress();
                if (e.RowIndex < 0)
                {
                    return;
                }

                this.columnsGrid.InvalidateRow(e.RowIndex);
                RefreshHeaderCheckBoxes();
            }
            finally
            {
                suppressSelectionChange.Resume();
            }
        }

        /// <summary>
        /// A column counts as locked when its cell in row 0 is read-only, which DataBindingComplete
        /// sets for locked strata; each painted row gets flat checkboxes and the disabled tooltip
        /// in those columns.
        /// </summary>
        private void ColumnsGridRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            for (int columnIndex = 0; columnIndex < this.columnsGrid.ColumnCount; columnIndex++)
            {
                if (this.columnsGrid[columnIndex, 0].ReadOnly)
                {
                    var cell = this.columnsGrid[columnIndex, e.RowIndex];
                    if (cell is DataGridViewCheckBoxCell checkBoxCell)
                    {
                        checkBoxCell.FlatStyle = FlatStyle.Flat;
                    }

                    cell.ToolTipText = Strings.DisabledStratumMessage;
                }
            }
        }

        /// <summary>
        /// Text that is not an integer, including "", cancels validation so focus stays in the box;
        /// for example "3" sets StartOffset to 3. No range check is applied here.
        /// </summary>
        private void startLeafsOffsetTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!int.TryParse(this.startLeafsOffsetTextBox.Text, out var value))
            {
                e.Cancel = true;
                return;
            }

            this.viewModel.StartOffset = value;
        }

        private void endLeafsOffsetTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!int.TryParse(this.endLeafsOffsetTextBox.Text, out var value))
            {
                e.Cancel = true;
                return;
            }

            this.viewModel.EndOffset = value;
        }

        /// <summary>
        /// Writes the chosen leaf's Timeslot into the current start period's Value, and skips the
        /// write when it is unchanged.
        /// </summary>
        private void startLeafDropDown_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            var selectedPeriod = (Planning.Client.Period) this.startLeafDropDown.SelectedItem;
            if (this.viewModel.StartPeriod.Value == selectedPeriod.Timeslot)
            {
                return;
            }

            this.viewModel.StartPeriod.Value = selectedPeriod.Timeslot;
        }

        private void endLeafDropDown_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            var selectedPeriod = (Planning.Client.Period) this.endLeafDropDown.SelectedItem;
            if (this.viewModel.EndPeriod.Value == selectedPeriod.Timeslot)
            {
                return;
            }

            this.viewModel.EndPeriod.Value = selectedPeriod.Timeslot;
        }

        /// <summary>
        /// Only a change of period type is handled here. A leaf type takes its Value from the leaf
        /// currently selected in the start leaf list, and any other type starts at 0; the whole
        /// Period object is then assigned to the model.
        /// </summary>
        private void startPeriodDropDown_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            var newPeriod = (Period) this.startPeriodDropDown.SelectedItem;
            if (this.viewModel.StartPeriod.PeriodTypeName == newPeriod.PeriodTypeName)
            {
                return;
            }

            if (newPeriod.CalendarPeriodType == CalendarPeriodType.Leaf)
            {
                var selectedLeafPeriod = (Planning.Client.Period) this.startLeafDropDown.SelectedItem;
                newPeriod.Value = selectedLeafPeriod.Timeslot;
            }
            else
            {
                newPeriod.Value = 0;
            }

            this.viewModel.StartPeriod = newPeriod;
        }

        /// <summary>
        /// Mirrors the start handler, except that a leaf type starts at the time helper's last
        /// period rather than at the selected end leaf.
        /// </summary>
        private void endPeriodDropDown_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            var newPeriod = (Period) this.endPeriodDropDown.SelectedItem;
            if (this.viewModel.EndPeriod.PeriodTypeName == newPeriod.PeriodTypeName)
            {
                return;
            }

            if (newPeriod.CalendarPeriodType == CalendarPeriodType.Leaf)
            {
                newPeriod.Value = this.viewModel.ClientTimeHelper.LastPeriod.Timeslot;
            }
            else
            {
                newPeriod.Value = 0;
            }

            this.viewModel.EndPeriod = newPeriod;
        }

        /// <summary>
        /// Pushes the checkbox value to the model at once instead of waiting for the binding to
        /// update.
        /// </summary>
        private void suppressZerosCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            this.viewModel.SuppressZeroRows = this.suppressZerosCheckBox.Checked;
        }

        /// <summary>
        /// Commits a checkbox edit as soon as the cell turns dirty. The commit runs under the
        /// guard, so any CellValueChanged it raises returns early, and this handler repaints the
        /// row and validates the selections itself.
        /// </summary>
        private void columnsGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (suppressSelectionChange.IsSuppressed || !columnsGrid.IsCurrentCellDirty)
            {
                return;
            }

            try
            {
                suppressSelectionChange.Suppress();
                this.columnsGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                this.columnsGrid.InvalidateRow(this.columnsGrid.CurrentCell.RowIndex);

                this.viewModel.ValidateSelections();
            }
            finally
            {
                suppressSelectionChange.Resume();
            }
        }

        /// <summary>
        /// Offset and version controls for the first comparison are usable only while its checkbox
        /// is ticked.
        /// </summary>
        private void version1CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.version1Panel.Enabled = this.version1CheckBox.Checked;
        }

        /// <summary>
        /// Same rule for the second comparison.
        /// </summary>
        private void version2CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.version2Panel.Enabled = this.version2CheckBox.Checked;
        }

        /// <summary>
        /// Non-integer text or values outside ±99 cancel validation and reset the text to 0; for
        /// example "150" becomes "0" and focus stays, while "-99" is accepted and reaches the model
        /// through the binding.
        /// </summary>
        private void version1TextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!int.TryParse(this.version1TextBox.Text, out var value) ||
                value > MaximumYearsOffset || value < MinimumYearsOffset)
            {
                e.Cancel = true;
                this.version1TextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
            }
        }

        private void version2TextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!int.TryParse(this.version2TextBox.Text, out var value) ||
                value > MaximumYearsOffset || value < MinimumYearsOffset)
            {
                e.Cancel = true;
                this.version2TextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Column 0 shows the stratum name. Columns 1 to Count-2 map to Strata[i-1], and the last
        /// column is the "all" column, which has no stratum and is treated as Selectable. With 4
        /// columns, columns 1 and 2 map to Strata[0] and Strata[1], and column 3 is "all". Locked
        /// columns become read-only with a disabled header, and their foreground is set to the same
        /// grey as the background. Invisible strata are hidden, while "all" always stays visible.
        /// </summary>
        private void columnsGrid_DataBindingComplete(
            object sender, DataGridViewBindingCompleteEventArgs e)
        {
            columnsGrid.Columns[0].HeaderText = viewModel.Stratum.Name;

            for (int i = 1; i < columnsGrid.Columns.Count; i++)
            {
                DataGridViewColumn column = columnsGrid.Columns[i];
                Stratum stratum = (i == columnsGrid.Columns.Count - 1)
                                      ? null
                                      : viewModel.Strata[i - 1];

                var stratumState = stratum != null
                                       ? viewModel.GetStratumState(stratum)
                                       : StratumState.Selectable;

                bool columnLocked = stratumState == StratumState.Locked;

                column.HeaderCell = SetCheckBoxHeaderCell(i, columnLocked);

                column.HeaderText = stratum?.Name ?? Strings.DisplayOptionsAllColumnHeader;
                column.ReadOnly = columnLocked;

                column.Visible = stratum == null || stratumState != StratumState.Invisible;

                if (columnLocked)
                {
                    column.DefaultCellStyle.BackColor = SystemColors.ControlLight;
                    column.DefaultCellStyle.ForeColor = SystemColors.ControlLight;
                    column.DefaultCellStyle.SelectionBackColor = SystemColors.ControlLight;
                }
            }
        }

        /// <summary>
        /// The Tag stores the column index that HeaderCell_CheckedChanged reads back.
        /// HeaderSelectionStates is indexed by column minus one, and a locked column's box is
        /// unchecked regardless of the stored state.
        /// </summary>
        private DataGridViewCheckBoxHeaderCell SetCheckBoxHeaderCell(
            int columnIndex, bool columnLocked)
        {
            return GeneralUtility.SafeDisposableExecute<DataGridViewCheckBoxHeaderCell>(headerCell =>
            {
                headerCell.Tag = columnIndex;
                headerCell.CheckBoxAlignment = HorizontalAlignment.Center;
                headerCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                headerCell.IsCheckBoxChecked
                    = !columnLocked && this.viewModel.HeaderSelectionStates[columnIndex - 1];
                headerCell.CheckedChanged += HeaderCell_CheckedChanged;
                if (columnLocked)
                {
                    headerCell.Enabled = false;
                    headerCell.ToolTipText = Strings.DisabledStratumMessage;
                }
            });
        }

        /// <summary>
        /// Sets the cell in the toggled column of every row, records the new header state and
        /// re-syncs all headers. The guard keeps the per-cell CellValueChanged events from
        /// refreshing the headers mid-loop, and a disabled header returns inside the try, so Resume
        /// still runs.
        /// </summary>
        private void HeaderCell_CheckedChanged(
            object sender, CheckBoxCheckedChangedEventArgs e)
        {
            if (this.suppressSelectionChange.IsSuppressed)
            {
                return;
            }

            try
            {
                this.suppressSelectionChange.Suppress();

                // Clear the current cell to prevent a check error while we update.
                this.columnsGrid.CurrentCell = null;

                var checkBoxCell = sender as DataGridViewCheckBoxHeaderCell;
                var columnIndex = (int) checkBoxCell?.Tag;

                if (!checkBoxCell.Enabled)
                {
                    return;
                }

                foreach (DataGridViewRow row in this.columnsGrid.Rows)
                {
                    row.Cells[columnIndex].Value = e.Checked;
                }

                this.viewModel.HeaderSelectionStates[columnIndex - 1] = e.Checked;

                RefreshHeaderCheckBoxes();
            }
            finally
            {
                suppressSelectionChange.Resume();
            }
        }

        /// <summary>
        /// Copies HeaderSelectionStates to every checkbox header from column 1 on, skipping column
        /// 0 and any plain header, and invalidates each column so it repaints. It then revalidates,
        /// which is how cell and header changes reach ValidateSelections.
        /// </summary>
        private void RefreshHeaderCheckBoxes()
        {
            for (int i = 1; i < this.columnsGrid.Columns.Count; i++)
            {
                if (!(this.columnsGrid.Columns[i].HeaderCell is DataGridViewCheckBoxHeaderCell headerCell))
                {
                    continue;
                }

                headerCell.IsCheckBoxChecked = this.viewModel.HeaderSelectionStates[i - 1];
                this.columnsGrid.InvalidateColumn(i);
            }

            this.viewModel.ValidateSelections();
        }
    }
}
