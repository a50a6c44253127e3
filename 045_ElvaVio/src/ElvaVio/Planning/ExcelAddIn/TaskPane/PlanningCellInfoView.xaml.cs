using System.Windows.Controls;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Shows the version, level, account, currency and formula of the selected planning cell; it
	/// binds to the task pane's <see cref="APTreeViewModel"/>, inherited as DataContext.
	/// </summary>
	public partial class PlanningCellInfoView : UserControl
	{
		public PlanningCellInfoView()
		{
			InitializeComponent();
		}
	}
}
