namespace ElvaVio.Planning.ExcelAddIn
{
    partial class DisplayOptionsForm
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayOptionsForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupLine2 = new ElvaVio.OfficeConnect.Windows.Controls.GroupLine();
            this.columnsGrid = new System.Windows.Forms.DataGridView();
            this.errorPanel = new System.Windows.Forms.Panel();
            this.errorLabel = new System.Windows.Forms.Label();
            this.errorIcon = new System.Windows.Forms.PictureBox();
            this.groupLine1 = new ElvaVio.OfficeConnect.Windows.Controls.GroupLine();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.endOffsetPanel = new System.Windows.Forms.TableLayoutPanel();
            this.endLeafsLabel = new System.Windows.Forms.Label();
            this.endOffsetLabel = new System.Windows.Forms.Label();
            this.endLeafsOffsetTextBox = new System.Windows.Forms.TextBox();
            this.endLeafDropDown = new System.Windows.Forms.ComboBox();
            this.endPeriodDropDown = new System.Windows.Forms.ComboBox();
            this.startLabel = new System.Windows.Forms.Label();
            this.endLabel = new System.Windows.Forms.Label();
            this.startPeriodDropDown = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.startOffsetPanel = new System.Windows.Forms.TableLayoutPanel();
            this.startLeafsLabel = new System.Windows.Forms.Label();
            this.startOffsetLabel = new System.Windows.Forms.Label();
            this.startLeafsOffsetTextBox = new System.Windows.Forms.TextBox();
            this.startLeafDropDown = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.suppressZerosCheckBox = new System.Windows.Forms.CheckBox();
            this.viewStateBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.viewStateBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.showLeafsDataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.showQuartersDataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.showYearDataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.yearDataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.isRelativeYearDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.showAllDataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.timeTabPage = new System.Windows.Forms.TabPage();
            this.versionsTabPage = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.selectYearLabel = new System.Windows.Forms.Label();
            this.yearComboBox = new System.Windows.Forms.ComboBox();
            this.version1GroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.version1Panel = new System.Windows.Forms.TableLayoutPanel();
            this.version1OffsetLabel = new System.Windows.Forms.Label();
            this.version1Tree = new ElvaVio.OfficeConnect.Windows.ComboTree();
            this.label2 = new System.Windows.Forms.Label();
            this.version1TextBox = new System.Windows.Forms.TextBox();
            this.version1YearsLabel = new System.Windows.Forms.Label();
            this.version1CheckBox = new System.Windows.Forms.CheckBox();
            this.version2GroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
            this.version2Panel = new System.Windows.Forms.TableLayoutPanel();
            this.version2OffsetLabel = new System.Windows.Forms.Label();
            this.version2Tree = new ElvaVio.OfficeConnect.Windows.ComboTree();
            this.version2Label = new System.Windows.Forms.Label();
            this.version2TextBox = new System.Windows.Forms.TextBox();
            this.version2YearLabel = new System.Windows.Forms.Label();
            this.version2CheckBox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).BeginInit();
            this.errorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorIcon)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.endOffsetPanel.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.startOffsetPanel.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewStateBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewStateBindingSource1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.timeTabPage.SuspendLayout();
            this.versionsTabPage.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.version1GroupBox.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.version1Panel.SuspendLayout();
            this.version2GroupBox.SuspendLayout();
            this.tableLayoutPanel10.SuspendLayout();
            this.version2Panel.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Controls.Add(this.groupLine2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.columnsGrid, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.errorPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupLine1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 2);
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // groupLine2
            // 
            resources.ApplyResources(this.groupLine2, "groupLine2");
            this.groupLine2.Name = "groupLine2";
            // 
            // columnsGrid
            // 
            this.columnsGrid.AllowUserToAddRows = false;
            this.columnsGrid.AllowUserToDeleteRows = false;
            this.columnsGrid.AllowUserToResizeColumns = false;
            this.columnsGrid.AllowUserToResizeRows = false;
            this.columnsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.columnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.columnsGrid, "columnsGrid");
            this.columnsGrid.Name = "columnsGrid";
            this.columnsGrid.RowHeadersVisible = false;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.columnsGrid.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.columnsGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.columnsGrid_CellValueChanged);
            this.columnsGrid.CurrentCellDirtyStateChanged += new System.EventHandler(this.columnsGrid_CurrentCellDirtyStateChanged);
            this.columnsGrid.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.columnsGrid_DataBindingComplete);
            this.columnsGrid.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.ColumnsGridRowPostPaint);
            // 
            // errorPanel
            // 
            resources.ApplyResources(this.errorPanel, "errorPanel");
            this.errorPanel.Controls.Add(this.errorLabel);
            this.errorPanel.Controls.Add(this.errorIcon);
            this.errorPanel.Name = "errorPanel";
            // 
            // errorLabel
            // 
            resources.ApplyResources(this.errorLabel, "errorLabel");
            this.errorLabel.Name = "errorLabel";
            // 
            // errorIcon
            // 
            resources.ApplyResources(this.errorIcon, "errorIcon");
            this.errorIcon.Name = "errorIcon";
            this.errorIcon.TabStop = false;
            // 
            // groupLine1
            // 
            resources.ApplyResources(this.groupLine1, "groupLine1");
            this.groupLine1.Name = "groupLine1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.endPeriodDropDown, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.startLabel, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.endLabel, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.startPeriodDropDown, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.endOffsetPanel, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.endLeafDropDown, 0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // endOffsetPanel
            // 
            resources.ApplyResources(this.endOffsetPanel, "endOffsetPanel");
            this.endOffsetPanel.Controls.Add(this.endLeafsLabel, 2, 0);
            this.endOffsetPanel.Controls.Add(this.endOffsetLabel, 0, 0);
            this.endOffsetPanel.Controls.Add(this.endLeafsOffsetTextBox, 1, 0);
            this.endOffsetPanel.Name = "endOffsetPanel";
            // 
            // endLeafsLabel
            // 
            resources.ApplyResources(this.endLeafsLabel, "endLeafsLabel");
            this.endLeafsLabel.Name = "endLeafsLabel";
            // 
            // endOffsetLabel
            // 
            resources.ApplyResources(this.endOffsetLabel, "endOffsetLabel");
            this.endOffsetLabel.Name = "endOffsetLabel";
            // 
            // endLeafsOffsetTextBox
            // 
            resources.ApplyResources(this.endLeafsOffsetTextBox, "endLeafsOffsetTextBox");
            this.endLeafsOffsetTextBox.Name = "endLeafsOffsetTextBox";
            this.endLeafsOffsetTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.endLeafsOffsetTextBox_Validating);
            // 
            // endLeafDropDown
            // 
            resources.ApplyResources(this.endLeafDropDown, "endLeafDropDown");
            this.endLeafDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.endLeafDropDown.FormattingEnabled = true;
            this.endLeafDropDown.Name = "endLeafDropDown";
            this.endLeafDropDown.SelectionChangeCommitted += new System.EventHandler(this.endLeafDropDown_SelectionChangeCommitted);
            // 
            // endPeriodDropDown
            // 
            resources.ApplyResources(this.endPeriodDropDown, "endPeriodDropDown");
            this.endPeriodDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.endPeriodDropDown.FormattingEnabled = true;
            this.endPeriodDropDown.Name = "endPeriodDropDown";
            this.endPeriodDropDown.SelectionChangeCommitted += new System.EventHandler(this.endPeriodDropDown_SelectionChangeCommitted);
            // 
            // startLabel
            // 
            resources.ApplyResources(this.startLabel, "startLabel");
            this.startLabel.Name = "startLabel";
            // 
            // endLabel
            // 
            resources.ApplyResources(this.endLabel, "endLabel");
            this.endLabel.Name = "endLabel";
            // 
            // startPeriodDropDown
            // 
            resources.ApplyResources(this.startPeriodDropDown, "startPeriodDropDown");
            this.startPeriodDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startPeriodDropDown.FormattingEnabled = true;
            this.startPeriodDropDown.Name = "startPeriodDropDown";
            this.startPeriodDropDown.SelectionChangeCommitted += new System.EventHandler(this.startPeriodDropDown_SelectionChangeCommitted);
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.startOffsetPanel, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.startLeafDropDown, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // startOffsetPanel
            // 
            resources.ApplyResources(this.startOffsetPanel, "startOffsetPanel");
            this.startOffsetPanel.Controls.Add(this.startLeafsLabel, 2, 0);
            this.startOffsetPanel.Controls.Add(this.startOffsetLabel, 0, 0);
            this.startOffsetPanel.Controls.Add(this.startLeafsOffsetTextBox, 1, 0);
            this.startOffsetPanel.Name = "startOffsetPanel";
            // 
            // startLeafsLabel
            // 
            resources.ApplyResources(this.startLeafsLabel, "startLeafsLabel");
            this.startLeafsLabel.Name = "startLeafsLabel";
            // 
            // startOffsetLabel
            // 
            resources.ApplyResources(this.startOffsetLabel, "startOffsetLabel");
            this.startOffsetLabel.Name = "startOffsetLabel";
            // 
            // startLeafsOffsetTextBox
            // 
            resources.ApplyResources(this.startLeafsOffsetTextBox, "startLeafsOffsetTextBox");
            this.startLeafsOffsetTextBox.Name = "startLeafsOffsetTextBox";
            this.startLeafsOffsetTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.startLeafsOffsetTextBox_Validating);
            // 
            // startLeafDropDown
            // 
            resources.ApplyResources(this.startLeafDropDown, "startLeafDropDown");
            this.startLeafDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startLeafDropDown.FormattingEnabled = true;
            this.startLeafDropDown.Name = "startLeafDropDown";
            this.startLeafDropDown.SelectionChangeCommitted += new System.EventHandler(this.startLeafDropDown_SelectionChangeCommitted);
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.cancelButton, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.okButton, 0, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // suppressZerosCheckBox
            // 
            resources.ApplyResources(this.suppressZerosCheckBox, "suppressZerosCheckBox");
            this.suppressZerosCheckBox.Name = "suppressZerosCheckBox";
            this.suppressZerosCheckBox.UseVisualStyleBackColor = true;
            this.suppressZerosCheckBox.CheckedChanged += new System.EventHandler(this.suppressZerosCheckBox_CheckedChanged);
            // 
            // viewStateBindingSource
            // 
            this.viewStateBindingSource.DataSource = typeof(ElvaVio.Planning.Client.ExcelPlanning.ViewState);
            // 
            // showLeafsDataGridViewCheckBoxColumn1
            // 
            this.showLeafsDataGridViewCheckBoxColumn1.DataPropertyName = "showLeafs";
            resources.ApplyResources(this.showLeafsDataGridViewCheckBoxColumn1, "showLeafsDataGridViewCheckBoxColumn1");
            this.showLeafsDataGridViewCheckBoxColumn1.Name = "showLeafsDataGridViewCheckBoxColumn1";
            // 
            // showQuartersDataGridViewCheckBoxColumn1
            // 
            this.showQuartersDataGridViewCheckBoxColumn1.DataPropertyName = "ShowQuarters";
            resources.ApplyResources(this.showQuartersDataGridViewCheckBoxColumn1, "showQuartersDataGridViewCheckBoxColumn1");
            this.showQuartersDataGridViewCheckBoxColumn1.Name = "showQuartersDataGridViewCheckBoxColumn1";
            // 
            // showYearDataGridViewCheckBoxColumn1
            // 
            this.showYearDataGridViewCheckBoxColumn1.DataPropertyName = "ShowYear";
            resources.ApplyResources(this.showYearDataGridViewCheckBoxColumn1, "showYearDataGridViewCheckBoxColumn1");
            this.showYearDataGridViewCheckBoxColumn1.Name = "showYearDataGridViewCheckBoxColumn1";
            // 
            // yearDataGridViewTextBoxColumn1
            // 
            this.yearDataGridViewTextBoxColumn1.DataPropertyName = "RootTime";
            resources.ApplyResources(this.yearDataGridViewTextBoxColumn1, "yearDataGridViewTextBoxColumn1");
            this.yearDataGridViewTextBoxColumn1.Name = "yearDataGridViewTextBoxColumn1";
            // 
            // isRelativeYearDataGridViewCheckBoxColumn
            // 
            this.isRelativeYearDataGridViewCheckBoxColumn.DataPropertyName = "IsRelativeYear";
            resources.ApplyResources(this.isRelativeYearDataGridViewCheckBoxColumn, "isRelativeYearDataGridViewCheckBoxColumn");
            this.isRelativeYearDataGridViewCheckBoxColumn.Name = "isRelativeYearDataGridViewCheckBoxColumn";
            // 
            // showAllDataGridViewCheckBoxColumn1
            // 
            this.showAllDataGridViewCheckBoxColumn1.DataPropertyName = "ShowAll";
            resources.ApplyResources(this.showAllDataGridViewCheckBoxColumn1, "showAllDataGridViewCheckBoxColumn1");
            this.showAllDataGridViewCheckBoxColumn1.Name = "showAllDataGridViewCheckBoxColumn1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.timeTabPage);
            this.tabControl1.Controls.Add(this.versionsTabPage);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // timeTabPage
            // 
            this.timeTabPage.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.timeTabPage, "timeTabPage");
            this.timeTabPage.Name = "timeTabPage";
            this.timeTabPage.UseVisualStyleBackColor = true;
            // 
            // versionsTabPage
            // 
            this.versionsTabPage.Controls.Add(this.tableLayoutPanel7);
            resources.ApplyResources(this.versionsTabPage, "versionsTabPage");
            this.versionsTabPage.Name = "versionsTabPage";
            this.versionsTabPage.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.Controls.Add(this.selectYearLabel, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.yearComboBox, 0, 1);
            this.tableLayoutPanel7.Controls.Add(this.version1GroupBox, 0, 2);
            this.tableLayoutPanel7.Controls.Add(this.version2GroupBox, 1, 2);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // selectYearLabel
            // 
            resources.ApplyResources(this.selectYearLabel, "selectYearLabel");
            this.tableLayoutPanel7.SetColumnSpan(this.selectYearLabel, 2);
            this.selectYearLabel.Name = "selectYearLabel";
            // 
            // yearComboBox
            // 
            this.yearComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.yearComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.yearComboBox, "yearComboBox");
            this.yearComboBox.Name = "yearComboBox";
            // 
            // version1GroupBox
            // 
            resources.ApplyResources(this.version1GroupBox, "version1GroupBox");
            this.version1GroupBox.Controls.Add(this.tableLayoutPanel8);
            this.version1GroupBox.Name = "version1GroupBox";
            this.version1GroupBox.TabStop = false;
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.version1Panel, 0, 1);
            this.tableLayoutPanel8.Controls.Add(this.version1CheckBox, 0, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // version1Panel
            // 
            resources.ApplyResources(this.version1Panel, "version1Panel");
            this.version1Panel.Controls.Add(this.version1OffsetLabel, 0, 2);
            this.version1Panel.Controls.Add(this.version1Tree, 0, 1);
            this.version1Panel.Controls.Add(this.label2, 0, 0);
            this.version1Panel.Controls.Add(this.version1TextBox, 1, 2);
            this.version1Panel.Controls.Add(this.version1YearsLabel, 2, 2);
            this.version1Panel.Name = "version1Panel";
            // 
            // version1OffsetLabel
            // 
            resources.ApplyResources(this.version1OffsetLabel, "version1OffsetLabel");
            this.version1OffsetLabel.Name = "version1OffsetLabel";
            // 
            // version1Tree
            // 
            this.version1Tree.CloseTreeOnSelect = true;
            this.version1Panel.SetColumnSpan(this.version1Tree, 3);
            resources.ApplyResources(this.version1Tree, "version1Tree");
            this.version1Tree.FormattingEnabled = true;
            this.version1Tree.Name = "version1Tree";
            this.version1Tree.SelectedNode = null;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.version1Panel.SetColumnSpan(this.label2, 3);
            this.label2.Name = "label2";
            // 
            // version1TextBox
            // 
            resources.ApplyResources(this.version1TextBox, "version1TextBox");
            this.version1TextBox.Name = "version1TextBox";
            this.version1TextBox.Validating += new System.ComponentModel.CancelEventHandler(this.version1TextBox_Validating);
            // 
            // version1YearsLabel
            // 
            resources.ApplyResources(this.version1YearsLabel, "version1YearsLabel");
            this.version1YearsLabel.Name = "version1YearsLabel";
            // 
            // version1CheckBox
            // 
            resources.ApplyResources(this.version1CheckBox, "version1CheckBox");
            this.version1CheckBox.Name = "version1CheckBox";
            this.version1CheckBox.UseVisualStyleBackColor = true;
            this.version1CheckBox.CheckedChanged += new System.EventHandler(this.version1CheckBox_CheckedChanged);
            // 
            // version2GroupBox
            // 
            resources.ApplyResources(this.version2GroupBox, "version2GroupBox");
            this.version2GroupBox.Controls.Add(this.tableLayoutPanel10);
            this.version2GroupBox.Name = "version2GroupBox";
            this.version2GroupBox.TabStop = false;
            // 
            // tableLayoutPanel10
            // 
            resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
            this.tableLayoutPanel10.Controls.Add(this.version2Panel, 0, 1);
            this.tableLayoutPanel10.Controls.Add(this.version2CheckBox, 0, 0);
            this.tableLayoutPanel10.Name = "tableLayoutPanel10";
            // 
            // version2Panel
            // 
            resources.ApplyResources(this.version2Panel, "version2Panel");
            this.version2Panel.Controls.Add(this.version2OffsetLabel, 0, 2);
            this.version2Panel.Controls.Add(this.version2Tree, 0, 1);
            this.version2Panel.Controls.Add(this.version2Label, 0, 0);
            this.version2Panel.Controls.Add(this.version2TextBox, 1, 2);
            this.version2Panel.Controls.Add(this.version2YearLabel, 2, 2);
            this.version2Panel.Name = "version2Panel";
            // 
            // version2OffsetLabel
            // 
            resources.ApplyResources(this.version2OffsetLabel, "version2OffsetLabel");
            this.version2OffsetLabel.Name = "version2OffsetLabel";
            // 
            // version2Tree
            // 
            this.version2Tree.CloseTreeOnSelect = true;
            this.version2Panel.SetColumnSpan(this.version2Tree, 3);
            resources.ApplyResources(this.version2Tree, "version2Tree");
            this.version2Tree.FormattingEnabled = true;
            this.version2Tree.Name = "version2Tree";
            this.version2Tree.SelectedNode = null;
            // 
            // version2Label
            // 
            resources.ApplyResources(this.version2Label, "version2Label");
            this.version2Panel.SetColumnSpan(this.version2Label, 3);
            this.version2Label.Name = "version2Label";
            // 
            // version2TextBox
            // 
            resources.ApplyResources(this.version2TextBox, "version2TextBox");
            this.version2TextBox.Name = "version2TextBox";
            this.version2TextBox.Validating += new System.ComponentModel.CancelEventHandler(this.version2TextBox_Validating);
            // 
            // version2YearLabel
            // 
            resources.ApplyResources(this.version2YearLabel, "version2YearLabel");
            this.version2YearLabel.Name = "version2YearLabel";
            // 
            // version2CheckBox
            // 
            resources.ApplyResources(this.version2CheckBox, "version2CheckBox");
            this.version2CheckBox.Name = "version2CheckBox";
            this.version2CheckBox.UseVisualStyleBackColor = true;
            this.version2CheckBox.CheckedChanged += new System.EventHandler(this.version2CheckBox_CheckedChanged);
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.tabControl1, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.tableLayoutPanel5, 0, 2);
            this.tableLayoutPanel6.Controls.Add(this.suppressZerosCheckBox, 0, 1);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // DisplayOptionsForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel6);
            this.MinimizeBox = false;
            this.Name = "DisplayOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).EndInit();
            this.errorPanel.ResumeLayout(false);
            this.errorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorIcon)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.endOffsetPanel.ResumeLayout(false);
            this.endOffsetPanel.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.startOffsetPanel.ResumeLayout(false);
            this.startOffsetPanel.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.viewStateBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewStateBindingSource1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.timeTabPage.ResumeLayout(false);
            this.versionsTabPage.ResumeLayout(false);
            this.versionsTabPage.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.version1GroupBox.ResumeLayout(false);
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.version1Panel.ResumeLayout(false);
            this.version1Panel.PerformLayout();
            this.version2GroupBox.ResumeLayout(false);
            this.tableLayoutPanel10.ResumeLayout(false);
            this.tableLayoutPanel10.PerformLayout();
            this.version2Panel.ResumeLayout(false);
            this.version2Panel.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.ComboBox endPeriodDropDown;
        private System.Windows.Forms.Label startLabel;
        private System.Windows.Forms.Label endLabel;
        private System.Windows.Forms.ComboBox startPeriodDropDown;
        private System.Windows.Forms.BindingSource viewStateBindingSource;
        private System.Windows.Forms.BindingSource viewStateBindingSource1;
        private System.Windows.Forms.Panel errorPanel;
        private System.Windows.Forms.PictureBox errorIcon;
        private System.Windows.Forms.Label errorLabel;
        private System.Windows.Forms.DataGridView columnsGrid;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.DataGridViewCheckBoxColumn showLeafsDataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn showQuartersDataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn showYearDataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn yearDataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn isRelativeYearDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn showAllDataGridViewCheckBoxColumn1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.ComboBox endLeafDropDown;
        private System.Windows.Forms.Label startLeafsLabel;
        private System.Windows.Forms.Label endLeafsLabel;
        private System.Windows.Forms.TextBox startLeafsOffsetTextBox;
        private System.Windows.Forms.Label startOffsetLabel;
        private System.Windows.Forms.TextBox endLeafsOffsetTextBox;
        private System.Windows.Forms.Label endOffsetLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.ComboBox startLeafDropDown;
        private System.Windows.Forms.TableLayoutPanel endOffsetPanel;
        private System.Windows.Forms.TableLayoutPanel startOffsetPanel;
        private ElvaVio.OfficeConnect.Windows.Controls.GroupLine groupLine2;
        private ElvaVio.OfficeConnect.Windows.Controls.GroupLine groupLine1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.CheckBox suppressZerosCheckBox;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage timeTabPage;
        private System.Windows.Forms.TabPage versionsTabPage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.Label selectYearLabel;
        private System.Windows.Forms.GroupBox version2GroupBox;
        private System.Windows.Forms.CheckBox version2CheckBox;
        private System.Windows.Forms.GroupBox version1GroupBox;
        private System.Windows.Forms.TableLayoutPanel version2Panel;
        private System.Windows.Forms.Label version2OffsetLabel;
        private ElvaVio.OfficeConnect.Windows.ComboTree version2Tree;
        private System.Windows.Forms.Label version2Label;
        private System.Windows.Forms.TextBox version2TextBox;
        private System.Windows.Forms.Label version2YearLabel;
        private System.Windows.Forms.ComboBox yearComboBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.TableLayoutPanel version1Panel;
        private System.Windows.Forms.Label version1OffsetLabel;
        private ElvaVio.OfficeConnect.Windows.ComboTree version1Tree;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox version1TextBox;
        private System.Windows.Forms.Label version1YearsLabel;
        private System.Windows.Forms.CheckBox version1CheckBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
    }
}
