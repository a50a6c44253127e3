// Stand-in for the CustomTaskPaneCollection of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Common). The runtime and its Office host cannot run here; this stand-in
// creates no UI: Add keeps the control in a new in-memory pane, Remove forgets the pane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The task panes of an add-in.
    /// </summary>
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        /// <summary>
        /// Gets the number of panes.
        /// </summary>
        public int Count => this.panes.Count;

        /// <summary>
        /// Adds a pane for the active window.
        /// </summary>
        /// <param name="control">The user control the pane shows.</param>
        /// <param name="title">The title of the pane.</param>
        /// <returns>The new pane, hidden.</returns>
        public CustomTaskPane Add(UserControl control, string title)
        {
            return this.Add(control, title, null);
        }

        /// <summary>
        /// Adds a pane for a document window.
        /// </summary>
        /// <param name="control">The user control the pane shows.</param>
        /// <param name="title">The title of the pane.</param>
        /// <param name="window">The document window of the pane.</param>
        /// <returns>The new pane, hidden.</returns>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            this.panes.Add(pane);
            return pane;
        }

        /// <summary>
        /// Removes a pane and disposes its control.
        /// </summary>
        /// <param name="customTaskPane">The pane.</param>
        /// <returns><c>true</c> when the pane was in the collection.</returns>
        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null || !this.panes.Remove(customTaskPane))
            {
                return false;
            }

            customTaskPane.Visible = false;
            customTaskPane.Control.Dispose();
            return true;
        }

        /// <inheritdoc />
        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            return this.panes.ToList().GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
