using System;
using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A control of an Office custom UI (ribbon or context menu), found by its id when Office calls
    /// one of the <see cref="CustomUiManager"/> callbacks for it.
    /// </summary>
    public class OfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control, unique within the custom UI.</param>
        public OfficeControl(string id)
            : this(id, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control, unique within the custom UI.</param>
        /// <param name="label">The label of the control.</param>
        public OfficeControl(string id, string label)
            : this(id, label, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control, unique within the custom UI.</param>
        /// <param name="label">The label of the control.</param>
        /// <param name="screenTip">The screen tip of the control.</param>
        /// <param name="superTip">The super tip of the control.</param>
        protected OfficeControl(string id, string label, string screenTip, string superTip)
        {
            this.Id = id;
            this.Label = label;
            this.ScreenTip = screenTip;
            this.SuperTip = superTip;
        }

        /// <summary>
        /// Gets the id of the control.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets or sets the fixed label, used when <see cref="GetLabel"/> is not set.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the function that gives the label each time Office asks for it.
        /// </summary>
        public Func<string> GetLabel { get; set; }

        /// <summary>
        /// Gets or sets the fixed screen tip, used when <see cref="GetScreenTip"/> is not set.
        /// </summary>
        public string ScreenTip { get; set; }

        /// <summary>
        /// Gets or sets the function that gives the screen tip each time Office asks for it.
        /// </summary>
        public Func<string> GetScreenTip { get; set; }

        /// <summary>
        /// Gets or sets the super tip.
        /// </summary>
        public string SuperTip { get; set; }

        /// <summary>
        /// Gets or sets the add-in's own image of the control.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Gets or sets the name of the built-in Office image of the control.
        /// </summary>
        public string ImageMso { get; set; }

        /// <summary>
        /// Gets or sets the tag Office hands back with the control.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the function that tells whether the control is enabled; enabled when not set.
        /// </summary>
        public Func<bool> IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the function that tells whether the control is visible; visible when not set.
        /// </summary>
        public Func<bool> IsVisible { get; set; }
    }
}
