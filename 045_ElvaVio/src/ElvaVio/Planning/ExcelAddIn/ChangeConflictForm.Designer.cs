namespace ElvaVio.Planning.ExcelAddIn
{
    partial class ChangeConflictForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeConflictForm));
            this.invalidChangeBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.conflictsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.conflictsDataGridView = new System.Windows.Forms.DataGridView();
            this.useServerValueCheckBoxColumn = new ElvaVio.OfficeConnect.Windows.Controls.DataGridViewCheckBoxHeaderColumn();
            this.changeTypeTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rowDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.invalidChangesPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.invalidChangeDataGridView = new System.Windows.Forms.DataGridView();
            this.invalidChangeTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.invalidDescriptionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.invalidRowValueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.invalidColumnValueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.okButton = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serverValueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.localValueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.changeConflictBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.invalidChangeBindingSource)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.conflictsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.conflictsDataGridView)).BeginInit();
            this.invalidChangesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.invalidChangeDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.changeConflictBindingSource)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.conflictsPanel);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.invalidChangesPanel);
            // 
            // conflictsPanel
            // 
            resources.ApplyResources(this.conflictsPanel, "conflictsPanel");
            this.conflictsPanel.Controls.Add(this.conflictsDataGridView, 0, 1);
            this.conflictsPanel.Controls.Add(this.label1, 0, 0);
            this.conflictsPanel.Name = "conflictsPanel";
            // 
            // conflictsDataGridView
            // 
            this.conflictsDataGridView.AllowUserToAddRows = false;
            this.conflictsDataGridView.AllowUserToDeleteRows = false;
            this.conflictsDataGridView.AllowUserToResizeRows = false;
            this.conflictsDataGridView.AutoGenerateColumns = false;
            this.conflictsDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.conflictsDataGridView.CausesValidation = false;
            this.conflictsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.conflictsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.useServerValueCheckBoxColumn,
            this.changeTypeTextBoxColumn,
            this.rowDataGridViewTextBoxColumn,
            this.columnDataGridViewTextBoxColumn,
            this.serverValueDataGridViewTextBoxColumn,
            this.localValueDataGridViewTextBoxColumn});
            this.conflictsDataGridView.DataSource = this.changeConflictBindingSource;
            resources.ApplyResources(this.conflictsDataGridView, "conflictsDataGridView");
            this.conflictsDataGridView.MultiSelect = false;
            this.conflictsDataGridView.Name = "conflictsDataGridView";
            this.conflictsDataGridView.RowHeadersVisible = false;
            this.conflictsDataGridView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.conflictsDataGridView_CellFormatting);
            this.conflictsDataGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.conflictsDataGridView_CellPainting);
            this.conflictsDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.conflictsDataGridView_CurrentCellDirtyStateChanged);
            // 
            // useServerValueCheckBoxColumn
            // 
            this.useServerValueCheckBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.useServerValueCheckBoxColumn.DataPropertyName = "UseServerValue";
            this.useServerValueCheckBoxColumn.DefaultHeaderCellType = typeof(ElvaVio.OfficeConnect.Windows.Controls.DataGridViewCheckBoxHeaderCell);
            this.useServerValueCheckBoxColumn.HeaderCheckBoxAlignment = System.Windows.Forms.HorizontalAlignment.Center;
            resources.ApplyResources(this.useServerValueCheckBoxColumn, "useServerValueCheckBoxColumn");
            this.useServerValueCheckBoxColumn.Name = "useServerValueCheckBoxColumn";
            this.useServerValueCheckBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // changeTypeTextBoxColumn
            // 
            this.changeTypeTextBoxColumn.DataPropertyName = "ChangeTypeText";
            resources.ApplyResources(this.changeTypeTextBoxColumn, "changeTypeTextBoxColumn");
            this.changeTypeTextBoxColumn.Name = "changeTypeTextBoxColumn";
            this.changeTypeTextBoxColumn.ReadOnly = true;
            this.changeTypeTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // rowDataGridViewTextBoxColumn
            // 
            this.rowDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.rowDataGridViewTextBoxColumn.DataPropertyName = "RowText";
            resources.ApplyResources(this.rowDataGridViewTextBoxColumn, "rowDataGridViewTextBoxColumn");
            this.rowDataGridViewTextBoxColumn.Name = "rowDataGridViewTextBoxColumn";
            this.rowDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // columnDataGridViewTextBoxColumn
            // 
            this.columnDataGridViewTextBoxColumn.DataPropertyName = "ColumnText";
            resources.ApplyResources(this.columnDataGridViewTextBoxColumn, "columnDataGridViewTextBoxColumn");
            this.columnDataGridViewTextBoxColumn.Name = "columnDataGridViewTextBoxColumn";
            this.columnDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // invalidChangesPanel
            // 
            resources.ApplyResources(this.invalidChangesPanel, "invalidChangesPanel");
            this.invalidChangesPanel.Controls.Add(this.label2, 0, 0);
            this.invalidChangesPanel.Controls.Add(this.invalidChangeDataGridView, 0, 1);
            this.invalidChangesPanel.Name = "invalidChangesPanel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // invalidChangeDataGridView
            // 
            this.invalidChangeDataGridView.AllowUserToAddRows = false;
            this.invalidChangeDataGridView.AllowUserToDeleteRows = false;
            this.invalidChangeDataGridView.AllowUserToResizeRows = false;
            this.invalidChangeDataGridView.AutoGenerateColumns = false;
            this.invalidChangeDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.invalidChangeDataGridView.CausesValidation = false;
            this.invalidChangeDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.invalidChangeDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.invalidChangeTypeDataGridViewTextBoxColumn,
            this.invalidDescriptionDataGridViewTextBoxColumn,
            this.invalidRowValueDataGridViewTextBoxColumn,
            this.invalidColumnValueDataGridViewTextBoxColumn});
            this.invalidChangeDataGridView.DataSource = this.invalidChangeBindingSource;
            resources.ApplyResources(this.invalidChangeDataGridView, "invalidChangeDataGridView");
            this.invalidChangeDataGridView.Name = "invalidChangeDataGridView";
            this.invalidChangeDataGridView.RowHeadersVisible = false;
            this.invalidChangeDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // invalidChangeTypeDataGridViewTextBoxColumn
            // 
            this.invalidChangeTypeDataGridViewTextBoxColumn.DataPropertyName = "ChangeTypeText";
            resources.ApplyResources(this.invalidChangeTypeDataGridViewTextBoxColumn, "invalidChangeTypeDataGridViewTextBoxColumn");
            this.invalidChangeTypeDataGridViewTextBoxColumn.Name = "invalidChangeTypeDataGridViewTextBoxColumn";
            this.invalidChangeTypeDataGridViewTextBoxColumn.ReadOnly = true;
            this.invalidChangeTypeDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // invalidDescriptionDataGridViewTextBoxColumn
            // 
            this.invalidDescriptionDataGridViewTextBoxColumn.DataPropertyName = "Description";
            resources.ApplyResources(this.invalidDescriptionDataGridViewTextBoxColumn, "invalidDescriptionDataGridViewTextBoxColumn");
            this.invalidDescriptionDataGridViewTextBoxColumn.Name = "invalidDescriptionDataGridViewTextBoxColumn";
            this.invalidDescriptionDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // invalidRowValueDataGridViewTextBoxColumn
            // 
            this.invalidRowValueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.invalidRowValueDataGridViewTextBoxColumn.DataPropertyName = "RowText";
            resources.ApplyResources(this.invalidRowValueDataGridViewTextBoxColumn, "invalidRowValueDataGridViewTextBoxColumn");
            this.invalidRowValueDataGridViewTextBoxColumn.Name = "invalidRowValueDataGridViewTextBoxColumn";
            this.invalidRowValueDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // invalidColumnValueDataGridViewTextBoxColumn
            // 
            this.invalidColumnValueDataGridViewTextBoxColumn.DataPropertyName = "ColumnText";
            resources.ApplyResources(this.invalidColumnValueDataGridViewTextBoxColumn, "invalidColumnValueDataGridViewTextBoxColumn");
            this.invalidColumnValueDataGridViewTextBoxColumn.Name = "invalidColumnValueDataGridViewTextBoxColumn";
            this.invalidColumnValueDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "ChangeTypeText";
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "Description";
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn3.DataPropertyName = "RowText";
            resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.DataPropertyName = "ColumnText";
            resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // serverValueDataGridViewTextBoxColumn
            // 
            this.serverValueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.serverValueDataGridViewTextBoxColumn.DataPropertyName = "CurrentValue";
            resources.ApplyResources(this.serverValueDataGridViewTextBoxColumn, "serverValueDataGridViewTextBoxColumn");
            this.serverValueDataGridViewTextBoxColumn.Name = "serverValueDataGridViewTextBoxColumn";
            this.serverValueDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // localValueDataGridViewTextBoxColumn
            // 
            this.localValueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.localValueDataGridViewTextBoxColumn.DataPropertyName = "NewValue";
            resources.ApplyResources(this.localValueDataGridViewTextBoxColumn, "localValueDataGridViewTextBoxColumn");
            this.localValueDataGridViewTextBoxColumn.Name = "localValueDataGridViewTextBoxColumn";
            this.localValueDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // changeConflictBindingSource
            // 
            this.changeConflictBindingSource.DataSource = typeof(ElvaVio.OfficeConnect.Planning.Sheets.MergeItem);
            // 
            // ChangeConflictForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeConflictForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.invalidChangeBindingSource)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.conflictsPanel.ResumeLayout(false);
            this.conflictsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.conflictsDataGridView)).EndInit();
            this.invalidChangesPanel.ResumeLayout(false);
            this.invalidChangesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.invalidChangeDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.changeConflictBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.BindingSource changeConflictBindingSource;
        private System.Windows.Forms.BindingSource invalidChangeBindingSource;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TableLayoutPanel invalidChangesPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridView invalidChangeDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn invalidChangeTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn invalidDescriptionDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn invalidRowValueDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn invalidColumnValueDataGridViewTextBoxColumn;
        private System.Windows.Forms.TableLayoutPanel conflictsPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private ElvaVio.OfficeConnect.Windows.Controls.DataGridViewCheckBoxHeaderColumn useServerValueCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn changeTypeTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rowDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn serverValueDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn localValueDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridView conflictsDataGridView;
    }
}
