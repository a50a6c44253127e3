namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Content ID helper for read-only sheets. This provides the saved content id for sheets from the open book.
    /// </summary>
    public class ReadOnlySheetContentIdHelper : ISheetContentIdHelper<Guid>
    {
        /// <summary>
        /// The sheet identifier
        /// </summary>
        private readonly Guid sheetId;

        /// <summary>
        /// The custom content storage
        /// </summary>
        private readonly ICustomContentStorage<Guid> customContentStorage;

        /// <summary>
        /// The sheet content identifier
        /// </summary>
        private Guid? sheetContentId = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlySheetContentIdHelper" /> class.
        /// </summary>
        /// <param name="sheetId">The sheet identifier.</param>
        /// <param name="customContentStorage">The custom content storage.</param>
        public ReadOnlySheetContentIdHelper(Guid sheetId, ICustomContentStorage<Guid> customContentStorage)
        {
            // An empty sheet id is rejected, since it would build a lookup that cannot match a
            // specific sheet.
            this.sheetId = Throw.IfEmpty(sheetId, nameof(sheetId));
            this.customContentStorage = Throw.IfNull(customContentStorage, nameof(customContentStorage));
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly => true;

        /// <summary>
        /// Gets the sheet content identifier asynchronous.
        /// </summary>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        public async Task<Guid> GetAsync()
        {
            // The lookup runs once per instance. A miss is cached as Guid.Empty, so later calls
            // return Empty without querying storage again.
            if (!this.sheetContentId.HasValue)
            {
                // The XPath selects the stored part whose id attribute equals the sheet id's short
                // string form.
                string xPath = $"/AdaptiveCompressedXml[@id='{this.sheetId.ToStringShort()}']";
                var result = await this.customContentStorage.FindAsync(xPath).ConfigureAwait(false);
                this.sheetContentId = result?.Key ?? Guid.Empty;
            }

            return this.sheetContentId.Value;
        }

        /// <summary>
        /// Removes the sheet content identifier asynchronously.
        /// </summary>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        /// <exception cref="NotSupportedException">Can't remove read-only sheet content Id.</exception>
        public Task RemoveAsync()
        {
            // This helper is read-only, as IsReadOnly reports. Callers should check that flag
            // before removing.
            throw new NotSupportedException("Can't remove read-only sheet content Id.");
        }

        /// <summary>
        /// Sets the sheet content identifier asynchronously.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        /// <exception cref="NotSupportedException">Can't set read-only sheet content Id.</exception>
        public Task SetAsync(Guid id)
        {
            // Setting is rejected for the same reason. Callers should check IsReadOnly before
            // calling.
            throw new NotSupportedException("Can't set read-only sheet content Id.");
        }
    }
}
