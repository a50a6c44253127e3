using System;
using System.Xml.Linq;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A control with a pressed state (a toggle button); Office reads the state through
    /// <see cref="IsPressed"/> and hands the new state to <see cref="OnAction"/>.
    /// </summary>
    public class PressableControl : GeneratedOfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PressableControl"/> class.
        /// </summary>
        /// <param name="id">The id of the control.</param>
        /// <param name="label">The label of the control.</param>
        /// <param name="screenTip">The screen tip of the control.</param>
        /// <param name="superTip">The super tip of the control.</param>
        public PressableControl(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <summary>
        /// Gets or sets the function that tells whether the control is pressed.
        /// </summary>
        public Func<bool> IsPressed { get; set; }

        /// <summary>
        /// Gets or sets the action run with the new pressed state when the control is clicked.
        /// </summary>
        public Action<bool> OnAction { get; set; }

        /// <inheritdoc />
        protected override string ElementName => "toggleButton";

        /// <inheritdoc />
        internal override XElement ToXml()
        {
            var element = base.ToXml();
            element.SetAttributeValue("onAction", nameof(CustomUiManager.OnPressedAction));
            element.SetAttributeValue("getPressed", nameof(CustomUiManager.GetPressed));
            return element;
        }
    }
}
