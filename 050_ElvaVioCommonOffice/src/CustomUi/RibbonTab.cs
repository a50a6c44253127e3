namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A tab of the ribbon, holding groups.
    /// </summary>
    public class RibbonTab : GeneratedContainerControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonTab"/> class.
        /// </summary>
        /// <param name="id">The id of the tab.</param>
        /// <param name="label">The label of the tab.</param>
        /// <param name="keyTip">The key tip of the tab.</param>
        /// <param name="insertBeforeMso">The id of the built-in tab before which the tab is placed.</param>
        public RibbonTab(string id, string label, string keyTip, string insertBeforeMso)
            : base(id, label, null, null)
        {
            this.KeyTip = keyTip;
            this.InsertBeforeMso = insertBeforeMso;
        }

        /// <inheritdoc />
        protected override string ElementName => "tab";
    }
}
