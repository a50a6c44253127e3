using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A toggle button of a ribbon group.
    /// </summary>
    public class ToggleButton : PressableControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleButton"/> class.
        /// </summary>
        /// <param name="id">The id of the button.</param>
        /// <param name="label">The label of the button.</param>
        /// <param name="screenTip">The screen tip of the button.</param>
        /// <param name="superTip">The super tip of the button.</param>
        /// <param name="image">The image of the button.</param>
        /// <param name="size">The size of the button, "normal" or "large".</param>
        public ToggleButton(string id, string label, string screenTip, string superTip, Image image, string size)
            : base(id, label, screenTip, superTip)
        {
            this.Image = image;
            this.Size = size;
        }
    }
}
