using System;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Matches the tree item of the cube dimension value with the id.
	/// </summary>
	internal class SearchDimensionIdCommand : ISearchCommand
	{
		private readonly string dimensionValueId;

		public SearchDimensionIdCommand(string dimensionValueId)
		{
			this.dimensionValueId = dimensionValueId;
		}

		public bool Match(TreeItem item) => item?.Value is CubeDimensionValue value && string.Equals(value.Id, dimensionValueId, StringComparison.Ordinal);
	}
}
