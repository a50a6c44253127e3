// Stand-in for a command bar control of an Office host program (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the control's
// state in memory.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CommandBarControl"/>.
    /// </summary>
    public class CommandBarControlClass : CommandBarControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarControlClass"/> class, visible and
        /// enabled.
        /// </summary>
        /// <param name="type">The control type (1 is a button).</param>
        /// <param name="id">The built-in id of the control.</param>
        public CommandBarControlClass(int type, int id)
        {
            this.Type = type;
            this.Id = id;
            this.Visible = true;
            this.Enabled = true;
        }

        /// <summary>
        /// Gets the control type.
        /// </summary>
        public int Type { get; }

        /// <summary>
        /// Gets the built-in id of the control.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets or sets the tag of the control.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible.
        /// </summary>
        public bool Visible { get; set; }

        /// <inheritdoc />
        public bool Enabled { get; set; }
    }
}
