namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A split button: a button and, beside it, a menu.
    /// </summary>
    public class SplitButton : GeneratedContainerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SplitButton"/> class.
        /// </summary>
        /// <param name="id">The id of the split button.</param>
        /// <param name="size">The size of the split button, "normal" or "large".</param>
        public SplitButton(string id, string size)
            : base(id, null, null, null)
        {
            this.Size = size;
        }

        /// <inheritdoc />
        protected override string ElementName => "splitButton";

        /// <inheritdoc />
        protected override bool ChildrenTakeSize => false;
    }
}
