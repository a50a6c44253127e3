// Stand-in for the control collection of an Office command bar (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class reads the bar's
// in-memory controls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CommandBarControls"/>.
    /// </summary>
    public class CommandBarControlsClass : CommandBarControls
    {
        private readonly List<CommandBarControlClass> controls;

        internal CommandBarControlsClass(List<CommandBarControlClass> controls)
        {
            this.controls = controls;
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.controls.ToArray().GetEnumerator();
        }
    }
}
