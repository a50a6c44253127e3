/*
 * Draws a check box in a column header in place of the header text and toggles it when a click
 * lands inside the box. Paint and OnMouseClick both take the box position from GetCheckBoxBounds,
 * so a click is tested against the same rectangle that is drawn. The checked state is kept in a
 * private field. The IsCheckBoxChecked setter also asks the owning grid to repaint the cell, and
 * Clone carries over the added settings.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    /// <summary>
    /// Column header cell with a check box. Clicking the box toggles it and raises
    /// <see cref="CheckedChanged"/>; a disabled cell draws the box greyed and ignores clicks.
    /// </summary>
    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Gap in pixels between the box and the cell edge, used only for left and right alignment;
        /// centring ignores it.
        /// </summary>
        private const int Padding = 4;
        private bool isCheckBoxChecked;

        public event EventHandler<CheckBoxCheckedChangedEventArgs> CheckedChanged;

        public HorizontalAlignment CheckBoxAlignment { get; set; } = HorizontalAlignment.Center;

        public bool Enabled { get; set; } = true;

        public bool IsCheckBoxChecked
        {
            get => this.isCheckBoxChecked;
            set
            {
                this.isCheckBoxChecked = value;
                // A cell not yet in a grid just stores the value, and it is drawn on the next
                // paint.
                this.DataGridView?.InvalidateCell(this);
            }
        }

        public override object Clone()
        {
            // The cast relies on the base clone being of this cell's own type; the three settings
            // below are then copied explicitly.
            var clone = (DataGridViewCheckBoxHeaderCell)base.Clone();
            clone.CheckBoxAlignment = this.CheckBoxAlignment;
            clone.Enabled = this.Enabled;
            clone.isCheckBoxChecked = this.isCheckBoxChecked;
            return clone;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The header text is not drawn; the check box takes its place.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, null, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            // Both flags pick the state, for example disabled and checked gives CheckedDisabled.
            var state = this.Enabled
                ? (this.isCheckBoxChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal)
                : (this.isCheckBoxChecked ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled);
            CheckBoxRenderer.DrawCheckBox(graphics, this.GetCheckBoxBounds(graphics, cellBounds).Location, state);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (!this.Enabled || this.DataGridView == null)
            {
                return;
            }

            // Row index -1 addresses the header row, and false asks for the full cell rectangle
            // rather than only its visible part.
            var cellBounds = this.DataGridView.GetCellDisplayRectangle(e.ColumnIndex, -1, false);
            Rectangle checkBoxBounds;
            // A graphics object is needed because the glyph size depends on the current visual
            // style; it is disposed right after measuring.
            using (var graphics = this.DataGridView.CreateGraphics())
            {
                checkBoxBounds = this.GetCheckBoxBounds(graphics, cellBounds);
            }

            // The event location is relative to the cell.
            if (checkBoxBounds.Contains(cellBounds.X + e.X, cellBounds.Y + e.Y))
            {
                // Going through the property repaints the cell, and handlers then receive the new
                // state.
                this.IsCheckBoxChecked = !this.isCheckBoxChecked;
                this.CheckedChanged?.Invoke(this, new CheckBoxCheckedChangedEventArgs(this.isCheckBoxChecked));
            }
        }

        private Rectangle GetCheckBoxBounds(Graphics graphics, Rectangle cellBounds)
        {
            var size = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            int x;
            switch (this.CheckBoxAlignment)
            {
                case HorizontalAlignment.Left:
                    x = cellBounds.X + Padding;
                    break;
                case HorizontalAlignment.Right:
                    x = cellBounds.Right - size.Width - Padding;
                    break;
                default:
                    // Centred example: a 100-pixel-wide cell and a 13-pixel glyph give x = X + 87
                    // / 2 = X + 43 under integer division.
                    x = cellBounds.X + ((cellBounds.Width - size.Width) / 2);
                    break;
            }

            // The box is always centred vertically, the same way, whatever the horizontal
            // alignment.
            var y = cellBounds.Y + ((cellBounds.Height - size.Height) / 2);
            return new Rectangle(new Point(x, y), size);
        }
    }
}
