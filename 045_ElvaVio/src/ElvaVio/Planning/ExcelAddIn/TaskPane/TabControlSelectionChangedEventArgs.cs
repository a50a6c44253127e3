using System;
using System.Windows.Controls;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Carries the tab that was selected before and the tab that is selected now; either may be
	/// null.
	/// </summary>
	public class TabControlSelectionChangedEventArgs : EventArgs
	{
		public TabControlSelectionChangedEventArgs(TabItem previousTabItem, TabItem selectedTabItem)
		{
			PreviousTabItem = previousTabItem;
			SelectedTabItem = selectedTabItem;
		}

		public TabItem PreviousTabItem { get; }

		public TabItem SelectedTabItem { get; }
	}
}
