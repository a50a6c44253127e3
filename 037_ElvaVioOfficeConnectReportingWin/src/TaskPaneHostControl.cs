/*
 * Hosts a WPF task pane inside a WinForms user control through an ElementHost and binds the
 * caller's view model to it. The constructor builds the host and its child first, then sets the
 * view model as the WPF control's DataContext, throwing if the host does not hold a
 * TaskPaneControl.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    using System;
    using System.Windows.Forms;

    using Forms = System.Windows.Forms;

    /// <summary>
    /// Represents a <see cref="UserControl"/> that hosts a WPF Task Pane Control.
    /// </summary>
    public class TaskPaneHostControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPaneHostControl"/> class.
        /// </summary>
        /// <param name="taskPaneViewModel">View model for taskpane</param>
        public TaskPaneHostControl(TaskPaneViewModel taskPaneViewModel)
        {
            if (taskPaneViewModel == null)
            {
                throw new ArgumentNullException("taskPaneViewModel");
            }

            // This must run before TaskPaneControlHost.Child is read, because the host and its
            // child are only created in InitializeComponent.
            this.InitializeComponent();
            var taskPaneControl = this.TaskPaneControlHost.Child as TaskPaneControl;

            if (taskPaneControl != null)
            {
                // Setting DataContext here lets the WPF bindings inside the pane resolve against
                // the given view model.
                taskPaneControl.DataContext = taskPaneViewModel;
            }
            else
            {
                throw new InvalidOperationException(
                    "The WPF Task Pane Control is not loaded in the Element Host.");
            }
        }

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release
        /// only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

            }
            base.Dispose(disposing);
        }

        #region WinForms generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(TaskPaneHostControl));
            this.TaskPaneControlHost = new System.Windows.Forms.Integration.ElementHost();
            this.taskPaneControl1 = new TaskPaneControl();
            this.SuspendLayout();
            // 
            // TaskPaneControlHost
            // 
            resources.ApplyResources(this.TaskPaneControlHost, "TaskPaneControlHost");
            this.TaskPaneControlHost.Name = "TaskPaneControlHost";
            // 
            // TaskPaneControlHost.Child
            // 
            this.TaskPaneControlHost.Child = this.taskPaneControl1;
            // 
            // TaskPaneControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TaskPaneControlHost);
            this.Name = "TaskPaneControl";
            this.ResumeLayout(false);

        }

        #endregion

#pragma warning disable 1591

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The ElementHost lets this WinForms control display a WPF element, and its Child is set
        /// to taskPaneControl1.
        /// </summary>
        private Forms.Integration.ElementHost TaskPaneControlHost;
        private TaskPaneControl taskPaneControl1;

#pragma warning restore 1591
    }
}
