/*
 * Holds one row-suppression entry as text: a single row number like "5", or a range like "7:3".
 * Validate parses Value into one CellAddress per row, all in column 0, plus a normalised
 * description, or marks the row invalid with a resource message. A row can be seeded from a cell
 * selection, which becomes the row span of its bounding box and is then validated. Setting Value
 * alone does not validate, so Validate must run before SelectedCells, IsValid or ValueDescription
 * reflect a new Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using ElvaVio.Common.Spreadsheet;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels {
    public class LabelSuppressionRow : INotifyPropertyChanged {
        private const char RangeDivider = ':';

        private string value;
        private string valueDescription;

        public bool IsValid { get; private set; } = true;

        public IEnumerable<CellAddress> SelectedCells {
            get { return this.selectedCells; }
        }

        public string Value {
            get { return value; }
            set {
                // A null current value always counts as a change, so assigning null to null still
                // raises PropertyChanged.
                if (this.value == null || !this.value.Equals(value, StringComparison.Ordinal)) {
                    this.value = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ValueDescription {
            get { return this.valueDescription; }
            private set {
                if (this.valueDescription == null || !this.valueDescription.Equals(value, StringComparison.Ordinal)) {
                    this.valueDescription = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LabelSuppressionRow() { }

        public LabelSuppressionRow(IEnumerable<CellAddress> selectedCells) {
            if (selectedCells == null) {
                throw new ArgumentNullException(nameof(selectedCells));
            }
            this.SetSelectedCells(selectedCells);
        }

        internal void SetSelectedCells(IEnumerable<CellAddress> selectedCells) {
            if (selectedCells == null) {
                throw new ArgumentNullException(nameof(selectedCells));
            }
            // Value is set from a row-number label, and Validate then re-parses it and rebuilds the
            // cells and the description.
            this.Value = GetSelectionLabel(selectedCells);
            this.Validate();
        }

        public void Validate() {
            // Cells and validity are reset first so results never carry over from the previous
            // text.
            this.selectedCells.Clear();
            this.IsValid = true;
            if (this.value == null) {
                this.ValueDescription = null;
                return;
            }
            var splitValue = this.value.Split(RangeDivider);
            int index;
            // "5" yields one cell at row 5 with description "5". "7:3" yields rows 3 to 7 and
            // description "3:7". Text like "3:" or "a" fails parsing and is invalid.
            if ((splitValue.Length == 1) && Int32.TryParse(splitValue[0], out index)) {
                this.selectedCells.Add(new CellAddress(index, 0));
                this.ValueDescription = index.ToString(CultureInfo.CurrentCulture);
            }
            else {
                int index1, index2;
                if ((splitValue.Length == 2) && Int32.TryParse(splitValue[0], out index1) && Int32.TryParse(splitValue[1], out index2)) {
                    var start = Math.Min(index1, index2);
                    var end = Math.Max(index1, index2);
                    for (var ii = start; ii <= end; ii++) {
                        this.selectedCells.Add(new CellAddress(ii, 0));
                    }
                    this.ValueDescription = start.ToString(CultureInfo.CurrentCulture)
                        + RangeDivider + end.ToString(CultureInfo.CurrentCulture);
                }
                else {
                    this.IsValid = false;
                }
            }
            // An invalid row keeps its Value but shows the resource message as its description,
            // and has no cells.
            if (!this.IsValid) {
                this.ValueDescription = OfficeConnect.Reporting.ViewModels.Properties.Resources.InvalidLabelSuppressionReference;
            }
        }

        /// <summary>
        /// Computes the bounding box of the cells, but only its rows reach the label. With no
        /// cells, the result is "2147483647:-2147483648".
        /// </summary>
        private static string GetSelectionLabel(IEnumerable<CellAddress> cells) {
            var minRow = Int32.MaxValue;
            var minColumn = Int32.MaxValue;
            var maxRow = Int32.MinValue;
            var maxColumn = Int32.MinValue;

            foreach (var cell in cells) {
                if (minRow > cell.Row) { minRow = cell.Row; }
                if (minColumn > cell.Column) { minColumn = cell.Column; }
                if (maxRow < cell.Row) { maxRow = cell.Row; }
                if (maxColumn < cell.Column) { maxColumn = cell.Column; }
            }
            var topLeft = new CellAddress(minRow, minColumn);
            var bottomRight = new CellAddress(maxRow, maxColumn);
            // A box of one row gets a single row number and no divider.
            if (topLeft.Row == bottomRight.Row) {
                return topLeft.Row.ToString(CultureInfo.CurrentCulture);
            }
            return topLeft.Row.ToString(CultureInfo.CurrentCulture) + RangeDivider + bottomRight.Row.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Column letters followed by the row number; the row is omitted when it is zero or
        /// negative.
        /// </summary>
        private static string GetExcelCellName(CellAddress cellAddress) {
            return SpreadsheetUtility.GetColumnName(cellAddress.Column) + (cellAddress.Row > 0 ? cellAddress.Row.ToString(CultureInfo.CurrentCulture) : string.Empty);
        }

        private void OnPropertyChanged([CallerMemberName]string propertyName = null) {
            // Notifications with an empty or null name are dropped.
            if (String.IsNullOrEmpty(propertyName)) {
                return;
            }
            var handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A single list reused by every Validate call. SelectedCells exposes this same instance.
        /// </summary>
        private readonly List<CellAddress> selectedCells = new List<CellAddress>();
    }
}
