using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Client that shows the details of a cell that the data adapter explored.
    /// </summary>
    public interface ICellExplorerClient
    {
        /// <summary>
        /// Shows the details of a cell.
        /// </summary>
        /// <param name="result">The result of exploring the cell.</param>
        void ShowCellExplorer(CellExplorerResult result);
    }
}
