namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A check box of a ribbon group.
    /// </summary>
    public class CheckBox : PressableControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        /// <param name="id">The id of the check box.</param>
        /// <param name="label">The label of the check box.</param>
        /// <param name="screenTip">The screen tip of the check box.</param>
        /// <param name="superTip">The super tip of the check box.</param>
        public CheckBox(string id, string label, string screenTip, string superTip)
            : base(id, label, screenTip, superTip)
        {
        }

        /// <inheritdoc />
        protected override string ElementName => "checkBox";
    }
}
