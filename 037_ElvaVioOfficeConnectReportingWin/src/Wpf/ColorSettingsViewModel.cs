/*
 * Builds, from one palette of colors, a list of selectable color items and a current selection for
 * each of five saved color settings, and writes the chosen colors back through the settings
 * client. The constructor reads each saved setting, matches it against the palette through
 * GetIems, and keeps both the list and the matched item. The two cell fill settings are numbers
 * cast to ExcelColor and back. The three set-values settings are used as Color directly and are
 * loaded only when set-values support is on. Property setters raise PropertyChanged for a bound
 * view, and nothing is saved until SetSettings is called.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class ColorSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read once in the constructor to find the starting selections, and written to only by
        /// SetSettings.
        /// </summary>
        private readonly IApplicationSettings applicationSettingsClient;

        /// <summary>
        /// Null when the saved color matched no palette entry, or, for the three set-values fields,
        /// when set-values support is off.
        /// </summary>
        private ColorPickerItem elementCellColor;
        private ColorPickerItem labelCellColor;
        private ColorPickerItem setValuesEditableCellColor;
        private ColorPickerItem setValuesPendingColor;
        private ColorPickerItem setValuesErrorColor;

        public event PropertyChangedEventHandler PropertyChanged;
        public ColorPickerItem ElementCellColor
        {
            get => elementCellColor;
            set
            {
                elementCellColor = value;
                OnPropertyChanged();
            }
        }

        public ColorPickerItem LabelCellColor
        {
            get => labelCellColor;
            set
            {
                labelCellColor = value;
                OnPropertyChanged();
            }
        }
        
        public ColorPickerItem SetValuesEditableCellColor
        {
            get => setValuesEditableCellColor;
            set
            {
                setValuesEditableCellColor = value;
                OnPropertyChanged();
            }
        }
        
        public ColorPickerItem SetValuesPendingColor
        {
            get => setValuesPendingColor;
            set
            {
                setValuesPendingColor = value;
                OnPropertyChanged();
            }
        }
        
        public ColorPickerItem SetValuesErrorColor
        {
            get => setValuesErrorColor;
            set
            {
                setValuesErrorColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three set-values collections stay null unless SetValuesSupported is true, so a view
        /// must not bind to them otherwise.
        /// </summary>
        public Collection<ColorPickerItem> ElementCellColors{ get; }
        public Collection<ColorPickerItem> LabelCellColorColors{ get; }
        public Collection<ColorPickerItem> SetValuesEditableCellColors{ get; }
        public Collection<ColorPickerItem> SetValuesPendingColors{ get; }
        public Collection<ColorPickerItem> SetValuesErrorColors{ get; }
        public bool SetValuesSupported { get; }

        public ColorSettingsViewModel(IEnumerable<Color> colors, IApplicationSettings applicationSettingsClient, bool isSetValuesSupported)
        {
            Throw.IfNullOrEmpty(colors, nameof(colors));
            this.applicationSettingsClient = Throw.IfNull(applicationSettingsClient, nameof(applicationSettingsClient));
            
            // The saved fill number is turned into a Color so it can be compared with palette
            // entries. Passing setValueToExcelColor gives each item its ExcelColor as Value, which
            // SetSettings casts back to int.
            var (elementCellColors, elementCellColor) = GetIems(colors, ((ExcelColor)applicationSettingsClient.ElementCellsFillColor).ToColor(), setValueToExcelColor: true);
            ElementCellColors = elementCellColors;
            this.elementCellColor = elementCellColor;
            
            (var labelCellColorColors, var labelCellColor) = GetIems(colors, ((ExcelColor)applicationSettingsClient.LabelCellsFillColor).ToColor(), setValueToExcelColor: true);
            LabelCellColorColors = labelCellColorColors;
            this.labelCellColor = labelCellColor;

            SetValuesSupported = isSetValuesSupported;
            // When false, the set-values lists and selections are left null, and SetSettings skips
            // those settings too.
            if (SetValuesSupported)
            {
                (var editableCellsColors, var editableCellsColor) = GetIems(colors, applicationSettingsClient.EditableCellsFillColor);
                SetValuesEditableCellColors = editableCellsColors;
                setValuesEditableCellColor = editableCellsColor;
                
                (var setValuesPendingColors, var setValuesPendingColor) = GetIems(colors, applicationSettingsClient.PendingChangesFontColor);
                SetValuesPendingColors = setValuesPendingColors;
                this.setValuesPendingColor = setValuesPendingColor;
                
                (var setValuesErrorColors, var setValuesErrorColor) = GetIems(colors, applicationSettingsClient.ErrorChangesFontColor);
                SetValuesErrorColors = setValuesErrorColors;
                this.setValuesErrorColor = setValuesErrorColor;
            }
        }

        /// <summary>
        /// Copies the current selections into the settings client. Nothing is written before this
        /// is called.
        /// </summary>
        public void SetSettings()
        {
            // A selection is null when the saved color matched no palette entry and nothing was
            // picked since; the saved color is then kept. Value is set only on items built with
            // setValueToExcelColor: true, which the int cast depends on.
            applicationSettingsClient.ElementCellsFillColor = (int)(ElementCellColor?.Value ?? applicationSettingsClient.ElementCellsFillColor);
            applicationSettingsClient.LabelCellsFillColor = (int)(LabelCellColor?.Value ?? applicationSettingsClient.LabelCellsFillColor);
            if (SetValuesSupported)
            {
                applicationSettingsClient.EditableCellsFillColor = setValuesEditableCellColor?.Color ?? applicationSettingsClient.EditableCellsFillColor;
                applicationSettingsClient.PendingChangesFontColor = SetValuesPendingColor?.Color ?? applicationSettingsClient.PendingChangesFontColor;
                applicationSettingsClient.ErrorChangesFontColor = SetValuesErrorColor?.Color ?? applicationSettingsClient.ErrorChangesFontColor;
            }
        }

        /// <summary>
        /// Walks the palette in order and makes one item per color, labelled by its ExcelColor
        /// string. Matching uses System.Drawing.Color equality, which also compares name and
        /// known-color state, so a named color and an ARGB-built color with the same channels do
        /// not match. With palette [Red, Blue, Red] and Red saved, items 0 and 2 are both flagged
        /// Selected, but item 2 is returned as the selection.
        /// </summary>
        private static (Collection<ColorPickerItem> Items, ColorPickerItem SelectedItem) GetIems(IEnumerable<Color> availableColors, Color selectedColor, bool setValueToExcelColor = false)
        {
            var colorItems = new Collection<ColorPickerItem>();
            // Stays null when no palette entry equals the saved color. The null-forgiving operator
            // only silences the nullable warning.
            ColorPickerItem selectedItem = null!;
            foreach (var color in availableColors)
            {
                var excelColor = color.ToExcelColor();
                object? value = null;
                if (setValueToExcelColor)
                {
                    value = excelColor;
                }
                
                var item = new ColorPickerItem(excelColor.ToStringValue(), color, value);
                if (color == selectedColor)
                {
                    item.Selected = true;
                    selectedItem = item;
                }
                
                colorItems.Add(item);
            }

            return (colorItems, selectedItem);
        }
        
        /// <summary>
        /// CallerMemberName supplies the calling property's name. An empty name is ignored, so no
        /// event is raised without a property to name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
