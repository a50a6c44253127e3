/*
 * Loads each user setting from the application settings object into a dialog control. The
 * highlight colors go through a ColorSettingsViewModel, built from the fixed palette and shown in
 * a hosted WPF control. OK copies every control back to the settings object, has the color view
 * model write its settings, calls Save once and sets the dialog result to OK. Cancel carries
 * DialogResult.Cancel and writes nothing. The report groups box is hidden unless the product
 * features include report groups.
 */
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf.Controls;
using ElvaVio.Reporting.Common;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    /// <summary>
    /// The user settings dialog: the defaults for new reports (clearing data on save, rounding,
    /// zeros for cells without data), refresh options and the highlight colors. OK saves them.
    /// </summary>
    public class UserSettingsDialog : Form
    {
        /// <summary>
        /// This settings object is read once in the constructor, then written to and saved on OK.
        /// </summary>
        private readonly IApplicationSettings applicationSettingsClient;
        /// <summary>
        /// Built from the palette converted with ToColor. It holds the color choices until OK calls
        /// SetSettings.
        /// </summary>
        private readonly ColorSettingsViewModel colorSettingsViewModel;

        /// <summary>
        /// The palette offered for the highlight colors, in the order it is shown.
        /// </summary>
        private static readonly ExcelColor[] AvailableColors =
        {
            ExcelColor.LightYellow,
            ExcelColor.DarkYellow,
            ExcelColor.Gray25,
            ExcelColor.Gray50,
            ExcelColor.BrightGreen,
            ExcelColor.DarkGreen,
            ExcelColor.Teal,
            ExcelColor.White,
            ExcelColor.Turquoise,
            ExcelColor.DarkBlue,
            ExcelColor.LightBlue,
            ExcelColor.Black,
            ExcelColor.Pink,
            ExcelColor.Violet,
            ExcelColor.DarkRed,
            ExcelColor.Red,
            ExcelColor.NoFill
        };

        /// <summary>
        /// Both radio buttons sit in one panel, so checking one clears the other. OK reads only the
        /// "always" button.
        /// </summary>
        private RadioButton alwaysClearDataRadioButton;
        private RadioButton neverClearDataRadioButton;
        private ComboBox roundingComboBox;
        private CheckBox showZeroCheckBox;
        private CheckBox updateReportGroupsCheckBox;
        private CheckBox refreshOnExpandCheckBox;
        private CheckBox updateExpandedElementsCheckBox;
        private ElementHost colorSettingsHost;
        private Button okButton;
        private Button cancelButton;

        public UserSettingsDialog(IApplicationSettings applicationSettingsClient, ISharedSettingsClient sharedSettingsClient, ProductFeatures supportedFeatures, bool isSetValuesSupported, bool isLoggedIn)
        {
            this.applicationSettingsClient = applicationSettingsClient ?? throw new ArgumentNullException(nameof(applicationSettingsClient));
            this.colorSettingsViewModel = new ColorSettingsViewModel(AvailableColors.Select(c => c.ToColor()), applicationSettingsClient, isSetValuesSupported);

            // This must run before the assignments below, because it creates the controls they
            // use.
            this.InitializeComponent();

            this.alwaysClearDataRadioButton.Checked = applicationSettingsClient.ClearDataOnSave;
            this.neverClearDataRadioButton.Checked = !applicationSettingsClient.ClearDataOnSave;
            // DisplayMember and ValueMember are set before the DataSource, so the list shows each
            // entry's Value and SelectedValue works with its Key. SelectedValue can only be
            // applied after the DataSource is bound.
            this.roundingComboBox.DisplayMember = "Value";
            this.roundingComboBox.ValueMember = "Key";
            this.roundingComboBox.DataSource = RoundingHelper.GetRoundingListForOptions().ToList();
            this.roundingComboBox.SelectedValue = applicationSettingsClient.Rounding;
            this.showZeroCheckBox.Checked = applicationSettingsClient.DisplayZeroForNoDataDefault;
            this.updateReportGroupsCheckBox.Checked = applicationSettingsClient.UpdateReportGroupsOnRefresh;
            // A hidden box keeps its loaded value, and OK writes that value back, so the stored
            // setting stays unchanged.
            this.updateReportGroupsCheckBox.Visible = supportedFeatures.HasFlag(ProductFeatures.ReportGroups);
            this.refreshOnExpandCheckBox.Checked = applicationSettingsClient.RefreshOnExpand;
            this.updateExpandedElementsCheckBox.Checked = applicationSettingsClient.UpdateExpandedElementsOnRefresh;
            this.colorSettingsHost.Child = new ColorSettingsControl { DataContext = this.colorSettingsViewModel };
            // Only OK has a handler. Cancel closes through its DialogResult without touching the
            // settings.
            this.okButton.Click += this.OkButton_Click;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.applicationSettingsClient.ClearDataOnSave = this.alwaysClearDataRadioButton.Checked;
            // If nothing is selected, or the selected value is not a Rounding, the stored rounding
            // is left as it was.
            if (this.roundingComboBox.SelectedValue is Rounding rounding)
            {
                this.applicationSettingsClient.Rounding = rounding;
            }

            this.applicationSettingsClient.DisplayZeroForNoDataDefault = this.showZeroCheckBox.Checked;
            this.applicationSettingsClient.UpdateReportGroupsOnRefresh = this.updateReportGroupsCheckBox.Checked;
            this.applicationSettingsClient.RefreshOnExpand = this.refreshOnExpandCheckBox.Checked;
            this.applicationSettingsClient.UpdateExpandedElementsOnRefresh = this.updateExpandedElementsCheckBox.Checked;
            // The color view model writes its settings before Save, so the single Save call also
            // persists the colors.
            this.colorSettingsViewModel.SetSettings();
            this.applicationSettingsClient.Save();

            // Setting DialogResult on a modal form closes it.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Top-down panels with bold labels act as group headings. Enter maps to OK and Escape maps
        /// to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.alwaysClearDataRadioButton = new RadioButton { Text = Strings.AlwaysClearDataLabel, AutoSize = true };
            this.neverClearDataRadioButton = new RadioButton { Text = Strings.NeverClearDataLabel, AutoSize = true };
            this.roundingComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            this.showZeroCheckBox = new CheckBox { Text = Strings.ShowZeroInCellsWithNoDataLabel, AutoSize = true };
            this.updateReportGroupsCheckBox = new CheckBox { Text = Strings.UpdateReportGroupsOnRefreshLabel, AutoSize = true };
            this.refreshOnExpandCheckBox = new CheckBox { Text = Strings.RefreshExpandCollapse, AutoSize = true };
            this.updateExpandedElementsCheckBox = new CheckBox { Text = Strings.UpdateExpandedElementsOnRefresh, AutoSize = true };
            this.colorSettingsHost = new ElementHost { Width = 300, Height = 260 };
            this.okButton = new Button { Text = Strings.OKButtonText };
            this.cancelButton = new Button { Text = Strings.CancelButtonText, DialogResult = DialogResult.Cancel };

            var clearDataPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            clearDataPanel.Controls.Add(this.alwaysClearDataRadioButton);
            clearDataPanel.Controls.Add(this.neverClearDataRadioButton);

            var content = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            content.Controls.Add(new Label { Text = Strings.ClearDataSettingGroupLineText, AutoSize = true, Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold) });
            content.Controls.Add(clearDataPanel);
            content.Controls.Add(new Label { Text = Strings.AmountDisplayGroupLineText, AutoSize = true, Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold) });
            content.Controls.Add(new Label { Text = Strings.RoundToLabel, AutoSize = true });
            content.Controls.Add(this.roundingComboBox);
            content.Controls.Add(this.showZeroCheckBox);
            content.Controls.Add(new Label { Text = Strings.RefreshGroupLineText, AutoSize = true, Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold) });
            content.Controls.Add(this.updateReportGroupsCheckBox);
            content.Controls.Add(this.refreshOnExpandCheckBox);
            content.Controls.Add(this.updateExpandedElementsCheckBox);
            content.Controls.Add(new Label { Text = Strings.LinkedCellsColorSettingLabel, AutoSize = true, Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold) });
            content.Controls.Add(this.colorSettingsHost);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(this.cancelButton);
            buttons.Controls.Add(this.okButton);

            this.Controls.Add(content);
            this.Controls.Add(buttons);

            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 560);
            this.Padding = new Padding(8);
            this.Text = Strings.UserSettingsWindowTitle;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
        }
    }
}
