using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Reads and writes an identity to a container address or container
    /// </summary>
    public interface ISheetContentIdHelper<TKey>
    {
        /// <summary>
        /// True for mapped sheets that should be accessed as read-only
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Gets the page identifier from the current worksheet or a hidden sheet.
        /// </summary>
        /// <returns>Page identifier or null.</returns>
        Task<TKey> GetAsync();

        /// <summary>
        /// Sets the page identifier. For mapped pages this writes to a Content ID.
        /// </summary>
        /// <param name="id">Page identifier.</param>
        Task SetAsync(TKey id);

        /// <summary>
        /// Removes the page identifier from the current worksheet or a hidden sheet.
        /// </summary>
        Task RemoveAsync();
    }

}
