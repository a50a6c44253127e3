/*
 * Paints its own text at the left, centred vertically, then an etched line at half height from
 * just after the text to the right edge. Resizing repaints the whole control, and a text change
 * invalidates it, so the line always follows the current text width.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A caption followed by an etched horizontal line, separating groups of controls on a form.
    /// </summary>
    public class GroupLine : Control
    {
        public GroupLine()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            this.TabStop = false;
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var textWidth = 0;
            if (!string.IsNullOrEmpty(this.Text))
            {
                var textSize = TextRenderer.MeasureText(e.Graphics, this.Text, this.Font);
                // A disabled control draws its caption in the system grey text colour.
                TextRenderer.DrawText(e.Graphics, this.Text, this.Font, new Point(0, (this.Height - textSize.Height) / 2), this.Enabled ? this.ForeColor : SystemColors.GrayText);
                // Two extra pixels leave a small gap between the caption and the line.
                textWidth = textSize.Width + 2;
            }

            var y = this.Height / 2;
            // When the caption is as wide as the control or wider, no line is drawn.
            if (this.Width > textWidth)
            {
                ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(textWidth, y, this.Width - textWidth, 2), Border3DStyle.Etched, Border3DSide.Top);
            }
        }
    }
}
