using System;
using System.Drawing;
using System.Windows.Input;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// The tree of values of one cube dimension, labelled with the dimension's name and shown with
	/// its icon; picking a value runs the command.
	/// </summary>
	public class CubeDimensionTreeViewModel : EmbeddedSearchTreeViewModel
	{
		/// <summary>
		/// The icon is copied, so the caller may dispose the bitmap it passes.
		/// </summary>
		public CubeDimensionTreeViewModel(CubeDimension dimension, Bitmap icon, ICommand selectCommand)
			: base(dimension?.Name, selectCommand)
		{
			Dimension = dimension ?? throw new ArgumentNullException(nameof(dimension));
			Icon = icon == null ? null : new Bitmap(icon);
		}

		public CubeDimension Dimension { get; }

		public Bitmap Icon { get; }

		public void ClearSelectedItem()
		{
			ClearAllSelections();
		}
	}
}
