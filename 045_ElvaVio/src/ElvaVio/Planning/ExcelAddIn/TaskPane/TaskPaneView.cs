/*
 * Hosts the WPF tree view in a Windows Forms control for a custom task pane, under a label that
 * shows the view model's truncation text only while the sheet is truncated. The label follows the
 * view model through its PropertyChanged event until disposal unhooks it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// The Windows Forms control a custom task pane shows: the WPF <see cref="APTreeView"/> filling
	/// the pane, under a line telling that the sheet was truncated.
	/// </summary>
	public class TaskPaneView : UserControl
	{
		private readonly TaskPaneViewModel viewModel;
		private readonly Label truncationLabel;
		private readonly ElementHost host;

		public TaskPaneView(TaskPaneViewModel viewModel)
		{
			this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

			APTreeView = new APTreeView();
			host = new ElementHost { Dock = DockStyle.Fill, Child = APTreeView };
			truncationLabel = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
			// The host is added before the label because Windows Forms docks the last-added
			// control first: the label takes its top strip, and the filled host takes the rest.
			Controls.Add(host);
			Controls.Add(truncationLabel);
			Dock = DockStyle.Fill;

			// Sets the label once from the current state, because the handler only reacts to later
			// changes.
			ShowTruncation();
			viewModel.PropertyChanged += ViewModelPropertyChanged;
		}

		public APTreeView APTreeView { get; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Without unhooking, the view model's event would keep this disposed view
				// reachable, and later changes would write to its disposed label.
				viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			base.Dispose(disposing);
		}

		private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only TruncationText is watched: SetTruncationInfo raises it together with
			// IsTruncated, so one refresh covers both.
			if (e.PropertyName == nameof(TaskPaneViewModel.TruncationText))
			{
				ShowTruncation();
			}
		}

		private void ShowTruncation()
		{
			truncationLabel.Text = viewModel.TruncationText;
			truncationLabel.Visible = viewModel.IsTruncated;
		}
	}
}
