namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Clients.Excel;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Content ID helper for sheet properties. For normal mode we retrieve the content id off the custom properties.
    /// </summary>
    public sealed class SheetPropertyContentIdHelper : ISheetContentIdHelper<Guid>
    {
        /// <summary>
        /// The worksheet properties client
        /// </summary>
        private readonly ICustomPropertiesClient worksheetPropertiesClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetPropertyContentIdHelper" /> class.
        /// </summary>
        /// <param name="worksheetPropertiesClient">The worksheet properties client.</param>
        public SheetPropertyContentIdHelper(ICustomPropertiesClient worksheetPropertiesClient)
        {
            this.worksheetPropertiesClient = Throw.IfNull(worksheetPropertiesClient, nameof(worksheetPropertiesClient));
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly => false;

        /// <summary>
        /// Gets the sheet content identifier asynchronously.
        /// </summary>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        public async Task<Guid> GetAsync()
        {
            // The sheet property key is shared with RemoveAsync and SetAsync, so all three must
            // use the same string.
            return await this.worksheetPropertiesClient.GetValueAsync<Guid>("AdaptiveCustomXmlPartId").ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the sheet content identifier asynchronously.
        /// </summary>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        public async Task RemoveAsync()
        {
            // The same property key as GetAsync and SetAsync must be removed, or a stale id would
            // still be read back.
            await this.worksheetPropertiesClient.RemovePropertyAsync("AdaptiveCustomXmlPartId").ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the sheet content identifier asynchronously.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// Task representing the asynchronous operation
        /// </returns>
        public async Task SetAsync(Guid id)
        {
            // The id is written under the same property key that GetAsync reads.
            await this.worksheetPropertiesClient.SetValueAsync("AdaptiveCustomXmlPartId", id).ConfigureAwait(false);
        }
    }
}
