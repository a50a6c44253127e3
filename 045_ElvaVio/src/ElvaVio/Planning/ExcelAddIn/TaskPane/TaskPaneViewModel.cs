using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// State of a window's planning task pane around the tree: whether the pane should show, the
	/// version comparison the sheet uses and whether the sheet was truncated.
	/// </summary>
	public class TaskPaneViewModel : INotifyPropertyChanged
	{
		private bool isVisible = true;
		private VersionComparisonInfo versionComparisonInfo;
		private bool isTruncated;
		private int shownRowCount;
		private int totalRowCount;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// False once the user has hidden the pane; the add-in then does not show it again.
		/// </summary>
		public bool IsVisible
		{
			get => isVisible;
			set
			{
				if (isVisible != value)
				{
					isVisible = value;
					OnPropertyChanged();
				}
			}
		}

		public VersionComparisonInfo VersionComparisonInfo => versionComparisonInfo;

		public bool IsTruncated => isTruncated;

		/// <summary>
		/// The text telling that the sheet shows only part of its rows, or empty.
		/// </summary>
		public string TruncationText => isTruncated
			? string.Format(CultureInfo.CurrentCulture, Strings.TruncationMessage, shownRowCount, totalRowCount)
			: string.Empty;

		public void SetVersionComparisonInfo(VersionComparisonInfo info)
		{
			versionComparisonInfo = info;
			OnPropertyChanged(nameof(VersionComparisonInfo));
		}

		public void SetTruncationInfo(bool truncated, int shownRows, int totalRows)
		{
			isTruncated = truncated;
			shownRowCount = shownRows;
			totalRowCount = totalRows;
			OnPropertyChanged(nameof(IsTruncated));
			OnPropertyChanged(nameof(TruncationText));
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
