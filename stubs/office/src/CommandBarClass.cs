// Stand-in for a command bar of an Office host program (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the bar's
// controls in memory and searches them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CommandBar"/>.
    /// </summary>
    public class CommandBarClass : CommandBar
    {
        /// <summary>
        /// The controls on the bar.
        /// </summary>
        private readonly List<CommandBarControlClass> controls;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarClass"/> class.
        /// </summary>
        /// <param name="name">The name of the bar.</param>
        /// <param name="controls">The controls on the bar.</param>
        public CommandBarClass(string name, IEnumerable<CommandBarControlClass> controls)
        {
            this.Name = name;
            this.controls = controls.ToList();
        }

        /// <summary>
        /// Gets the name of the bar.
        /// </summary>
        public string Name { get; }

        /// <inheritdoc />
        public CommandBarControls Controls => new CommandBarControlsClass(this.controls);

        /// <inheritdoc />
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            // An omitted criterion matches every control. The bars hold no pop-up sub bars, so
            // Recursive changes nothing.
            bool visibleOnly = IsGiven(Visible) && Convert.ToBoolean(Visible, CultureInfo.InvariantCulture);
            return this.controls.FirstOrDefault(
                control => (!IsGiven(Type) || control.Type == Convert.ToInt32(Type, CultureInfo.InvariantCulture))
                           && (!IsGiven(Id) || control.Id == Convert.ToInt32(Id, CultureInfo.InvariantCulture))
                           && (!IsGiven(Tag) || string.Equals(control.Tag, Convert.ToString(Tag, CultureInfo.InvariantCulture), StringComparison.Ordinal))
                           && (!visibleOnly || control.Visible));
        }

        /// <summary>
        /// Determines whether an optional argument was given.
        /// </summary>
        private static bool IsGiven(object argument)
        {
            return argument != null && !(argument is Missing);
        }
    }
}
