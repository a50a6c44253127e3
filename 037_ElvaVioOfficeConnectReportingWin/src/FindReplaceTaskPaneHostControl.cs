namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    using System;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;

    /// <summary>
    /// Represents a <see cref="UserControl"/> that hosts the WPF find and replace control in the
    /// find and replace task pane.
    /// </summary>
    public class FindReplaceTaskPaneHostControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FindReplaceTaskPaneHostControl"/> class.
        /// </summary>
        /// <param name="viewModel">View model of the find and replace control.</param>
        public FindReplaceTaskPaneHostControl(FindReplaceViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var findReplaceControl = new FindReplaceControl();
            findReplaceControl.Initialize(viewModel);

            // The element host is the first control, where the task pane looks for the find and
            // replace control to focus.
            this.FindReplaceControlHost = new ElementHost
            {
                Name = "FindReplaceControlHost",
                Dock = DockStyle.Fill,
                Child = findReplaceControl
            };

            this.Controls.Add(this.FindReplaceControlHost);
        }

        private ElementHost FindReplaceControlHost { get; }
    }
}
