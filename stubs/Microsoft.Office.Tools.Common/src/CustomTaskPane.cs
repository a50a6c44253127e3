// Stand-in for the CustomTaskPane of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Common). The runtime and its Office host cannot run here; this stand-in
// creates no UI: it keeps the pane's control, title and layout settings in memory, and raises
// VisibleChanged when its Visible setting changes.
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// A task pane that shows a user control beside (or over) a document window.
    /// </summary>
    public class CustomTaskPane : IDisposable
    {
        private bool visible;

        private MsoCTPDockPosition dockPosition;

        internal CustomTaskPane(UserControl control, string title, object window)
        {
            this.Control = control ?? throw new ArgumentNullException(nameof(control));
            this.Title = title;
            this.Window = window;
            this.dockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
        }

        /// <summary>
        /// Occurs when <see cref="Visible"/> changes.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Occurs when the pane is docked somewhere else.
        /// </summary>
        public event EventHandler DockPositionChanged;

        /// <summary>
        /// Gets the user control the pane shows.
        /// </summary>
        public UserControl Control { get; }

        /// <summary>
        /// Gets the title of the pane.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the document window the pane belongs to, or <c>null</c> for the active window.
        /// </summary>
        public object Window { get; }

        /// <summary>
        /// Gets or sets where the pane is docked.
        /// </summary>
        public MsoCTPDockPosition DockPosition
        {
            get => this.dockPosition;
            set
            {
                if (this.dockPosition != value)
                {
                    this.dockPosition = value;
                    this.DockPositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets how the user may change where the pane is docked.
        /// </summary>
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        /// <summary>
        /// Gets or sets the width of the pane, in points.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the pane, in points.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pane is shown.
        /// </summary>
        public bool Visible
        {
            get => this.visible;
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    

        /// <summary>
        /// Releases the pane and its control.
        /// </summary>
        public void Dispose()
        {
            this.Control.Dispose();
        }
    }
}
