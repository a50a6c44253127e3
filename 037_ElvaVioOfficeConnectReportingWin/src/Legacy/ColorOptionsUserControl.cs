/*
 * Lets the user pick the fill colors used for element cells and label cells, using two WPF color
 * pickers hosted inside this Windows Forms control. The constructor needs the settings source, and
 * OnLoad then fills both pickers from the same fixed color list and preselects each stored color.
 * The two Selected properties return the picker's choice, or the stored setting when the picker
 * has nothing selected.
 */
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    public class ColorOptionsUserControl : UserControl
    {
        private readonly IApplicationSettings applicationSettingsClient;

        private Label elementsLabel;
        private Label labelsLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Integration.ElementHost elementsColorHost;
        private System.Windows.Forms.Integration.ElementHost labelsColorHost;
        private Container components = null;

        private ColorPicker elementsColorPicker;
        private ColorPicker labelsColorPicker;
        private OfficeConnect.Windows.Controls.GroupLine highlightColorSettingsGroupLine;

        /// <summary>
        /// When the elements picker has no selected item, this falls back to the stored element
        /// fill color cast to ExcelColor, so callers always get a value.
        /// </summary>
        public ExcelColor SelectedElementsColor
        {
            get { return (ExcelColor?)this.elementsColorPicker.SelectedItem?.Value ?? (ExcelColor)applicationSettingsClient.ElementCellsFillColor; }
        }

        public ExcelColor SelectedLabelsColor
        {
            get { return (ExcelColor?)this.labelsColorPicker.SelectedItem?.Value ?? (ExcelColor)applicationSettingsClient.LabelCellsFillColor; }
        }

        /// <summary>
        /// This array sets which colors both pickers offer and in what order. Each picker gets its
        /// own item objects built from it, so the pickers never share items.
        /// </summary>
        private readonly ExcelColor[] availableColors =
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

        public ColorOptionsUserControl(IApplicationSettings applicationSettingsClient)
        {
            // A null settings source is rejected here, because OnLoad and both Selected properties
            // read from it.
            this.applicationSettingsClient = applicationSettingsClient ?? throw new ArgumentNullException(nameof(applicationSettingsClient));

            InitializeComponent();
        }

        /// <summary>
        /// Filling the pickers happens on load rather than in the constructor, after
        /// InitializeComponent has created them. Each picker gets a separate collection from its
        /// own call.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Initializes the ColorPickers
            var (items, selectedItem) = this.GetColorPickerItems((ExcelColor)this.applicationSettingsClient.ElementCellsFillColor);

            this.elementsColorPicker.Items = items;
            this.elementsColorPicker.SelectedItem = selectedItem;

            (items, selectedItem) = this.GetColorPickerItems((ExcelColor)this.applicationSettingsClient.LabelCellsFillColor);

            this.labelsColorPicker.Items = items;
            this.labelsColorPicker.SelectedItem = selectedItem;
        }

        /// <summary>
        /// Builds one item per color in availableColors and marks the item equal to selectedColor.
        /// If the stored color is, say, Red, the Red item becomes SelectedItem. If the stored color
        /// is not in the list, SelectedItem stays null.
        /// </summary>
        private (ICollection<ColorPickerItem> Items, ColorPickerItem SelectedItem) GetColorPickerItems(ExcelColor selectedColor)
        {
            var items = new Collection<ColorPickerItem>();
            ColorPickerItem selectedItem = null;

            foreach (var color in availableColors)
            {
                var item = new ColorPickerItem(color.ToStringValue(), color.ToColor(), color);
                if (color == selectedColor)
                {
                    item.Selected = true;
                    selectedItem = item;
                }

                items.Add(item);
            }

            return (items, selectedItem);
        }

        /// <summary>
        /// Only the designer container is disposed here, and only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorOptionsUserControl));
            this.labelsLabel = new System.Windows.Forms.Label();
            this.elementsLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.highlightColorSettingsGroupLine = new ElvaVio.OfficeConnect.Windows.Controls.GroupLine();
            this.elementsColorHost = new System.Windows.Forms.Integration.ElementHost();
            this.elementsColorPicker = new ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker();
            this.labelsColorHost = new System.Windows.Forms.Integration.ElementHost();
            this.labelsColorPicker = new ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelsLabel
            // 
            resources.ApplyResources(this.labelsLabel, "labelsLabel");
            this.labelsLabel.Name = "labelsLabel";
            // 
            // elementsLabel
            // 
            resources.ApplyResources(this.elementsLabel, "elementsLabel");
            this.elementsLabel.Name = "elementsLabel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.highlightColorSettingsGroupLine, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.elementsLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelsLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.elementsColorHost, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelsColorHost, 0, 4);
            this.tableLayoutPanel1.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // highlightColorSettingsGroupLine
            // 
            resources.ApplyResources(this.highlightColorSettingsGroupLine, "highlightColorSettingsGroupLine");
            this.highlightColorSettingsGroupLine.Name = "highlightColorSettingsGroupLine";
            // 
            // elementsColorHost
            // 
            resources.ApplyResources(this.elementsColorHost, "elementsColorHost");
            this.elementsColorHost.Name = "elementsColorHost";
            this.elementsColorHost.Child = this.elementsColorPicker;
            // 
            // labelsColorHost
            // 
            resources.ApplyResources(this.labelsColorHost, "labelsColorHost");
            this.labelsColorHost.Name = "labelsColorHost";
            this.labelsColorHost.Child = this.labelsColorPicker;
            // 
            // ColorOptionsUserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ColorOptionsUserControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
