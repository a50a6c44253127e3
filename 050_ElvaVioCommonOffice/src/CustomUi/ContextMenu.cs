namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A built-in context menu of Office (e.g. ContextMenuCell) to which the add-in adds controls.
    /// </summary>
    public class ContextMenu : GeneratedContainerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenu"/> class.
        /// </summary>
        /// <param name="idMso">The id of the built-in context menu.</param>
        public ContextMenu(string idMso)
            : base(idMso, null, null, null)
        {
        }

        /// <inheritdoc />
        protected override string ElementName => "contextMenu";

        /// <inheritdoc />
        protected override string IdAttributeName => "idMso";

        /// <inheritdoc />
        protected override bool ChildrenTakeSize => false;
    }
}
