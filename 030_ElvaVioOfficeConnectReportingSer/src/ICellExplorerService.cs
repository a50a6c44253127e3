using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Interface for the cell explorer service.
	/// </summary>
	public interface ICellExplorerService
	{
		/// <summary>
		/// Gets the cell explorer result.
		/// </summary>
		/// <returns>Cell explorer result.</returns>
		CellExplorerResult GetCellExplorerResult();

		/// <summary>
		/// Check whether the current selected cell can be explored.
		/// </summary>
		/// <returns> True/False </returns>
		bool CanExploreCell();
	}
}
