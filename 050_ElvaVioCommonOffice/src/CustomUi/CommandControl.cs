namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// A built-in Office command whose enabled state the add-in decides.
    /// </summary>
    public class CommandControl : GeneratedOfficeControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandControl"/> class.
        /// </summary>
        /// <param name="idMso">The id of the built-in command.</param>
        public CommandControl(string idMso)
            : base(idMso, null, null, null)
        {
        }

        /// <inheritdoc />
        protected override string ElementName => "command";

        /// <inheritdoc />
        protected override string IdAttributeName => "idMso";
    }
}
