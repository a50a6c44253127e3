/*
 * A WinForms user control that hosts a WPF TabbedPaneControl in an ElementHost. It binds that
 * control to a TabbedPaneViewModel built from the given document container identity. The
 * constructor must run InitializeComponent before it reads the host's child, and it throws if that
 * child is not a TabbedPaneControl. Later calls go to the view model: LoadControls passes on the
 * interaction manager, and the select methods switch to a named tab page.
 */
using System;
using System.Windows.Forms;

using Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes
{
	public class TabbedPaneHostControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Integration.ElementHost TabbedPaneControlHost;
		private TabbedPaneControl tabbedPaneControl1;

		/// <summary>
		/// Assigning a new value after construction does not change the hosted control's
		/// DataContext.
		/// </summary>
		public TabbedPaneViewModel TabbedPaneViewModel { get; set; }

		public TabbedPaneHostControl(DocumentContainerIdentity documentContainerIdentity)
		{
			if (documentContainerIdentity == null)
			{
				throw new ArgumentNullException(nameof(documentContainerIdentity));
			}
			this.InitializeComponent();

			// The pattern match checks the child's type and also yields the typed reference used
			// to set DataContext.
			if (this.TabbedPaneControlHost.Child is TabbedPaneControl myMetadataPaneElementHost)
			{
				this.TabbedPaneViewModel = new TabbedPaneViewModel(documentContainerIdentity);
				myMetadataPaneElementHost.DataContext = this.TabbedPaneViewModel;
			}
			else
			{
				throw new InvalidOperationException("The WPF Task Pane Control is not loaded in the Element Host.");
			}
		}

		public void LoadControls(WordControlsInteractionManager myApplicationControlsInterface)
		{
			if (myApplicationControlsInterface == null)
			{
				throw new ArgumentNullException(nameof(myApplicationControlsInterface));
			}
			this.TabbedPaneViewModel.LoadControls(myApplicationControlsInterface);
		}

		/// <summary>
		/// The Excel links tab is the page named CrossfireLinks.
		/// </summary>
		public void SelectExcelLinksTab()
		{
			this.TabbedPaneViewModel.SelectTabPage(TabPageNames.CrossfireLinks);
		}
		public void SelectFolioReviewTab()
		{
			this.TabbedPaneViewModel.SelectTabPage(TabPageNames.FolioReview);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.</summary>
		private void InitializeComponent()
		{
            this.TabbedPaneControlHost = new System.Windows.Forms.Integration.ElementHost();
            this.tabbedPaneControl1 = new Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls.TabbedPaneControl();
            this.SuspendLayout();
            // 
            // TabbedPaneControlHost
            // 
            this.TabbedPaneControlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabbedPaneControlHost.Location = new System.Drawing.Point(7, 0);
            this.TabbedPaneControlHost.Margin = new System.Windows.Forms.Padding(4);
            this.TabbedPaneControlHost.Name = "TabbedPaneControlHost";
            this.TabbedPaneControlHost.Size = new System.Drawing.Size(369, 374);
            this.TabbedPaneControlHost.TabIndex = 0;
            this.TabbedPaneControlHost.Text = "elementHost1";
            this.TabbedPaneControlHost.Child = this.tabbedPaneControl1;
            // 
            // TabbedPaneHostControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.Controls.Add(this.TabbedPaneControlHost);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TabbedPaneHostControl";
            this.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.Size = new System.Drawing.Size(383, 374);
            this.ResumeLayout(false);
        }
		#endregion
	}
}
