namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A line between the items of a menu or a context menu.
    /// </summary>
    public class MenuSeparator : GeneratedOfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuSeparator"/> class.
        /// </summary>
        /// <param name="id">The id of the separator.</param>
        public MenuSeparator(string id)
            : base(id, null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuSeparator"/> class.
        /// </summary>
        /// <param name="id">The id of the separator.</param>
        /// <param name="insertBeforeMso">The id of the built-in control before which the separator is placed.</param>
        public MenuSeparator(string id, string insertBeforeMso)
            : this(id)
        {
            this.InsertBeforeMso = insertBeforeMso;
        }

        /// <inheritdoc />
        protected override string ElementName => "menuSeparator";
    }
}
