using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.IO;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Provides access to a online storage where to store data as xml from an Excel worksheet.
    /// </summary>
    /// <typeparam name="TKey">Key used to uniquely identify the online storage.</typeparam>
    /// <typeparam name="TValue">Type of the data to store on the content.</typeparam>
    public abstract class WorksheetXmlDataStoreClient<TKey, TValue>
        where TValue : class, IXmlSerializable, new()
    {
        #region Constructor

        /// <summary>
        /// Creates and instance of the WorksheetXmlDataStoreClient class.
        /// </summary>
        /// <param name="sheetId">Unique identifier for a worksheet.</param>
        /// <param name="customContentStorage">Instance used to access the custom xml parts storage on the online data store.</param>
        /// <param name="sheetContentIdHelper">Type used to access the identifier used on the online storage to store a worksheet.</param>
        /// <param name="contentWriter">Instance used to write the content of TValue.</param>
        protected WorksheetXmlDataStoreClient(
            Guid sheetId, ICustomContentStorage<TKey> customContentStorage, ISheetContentIdHelper<TKey> sheetContentIdHelper, IContentWriter<TValue> contentWriter)
        {
            // An empty Guid is rejected because the sheet id goes into every compressed container
            // written by this client.
            this.sheetId = Throw.IfEmpty(sheetId, nameof(sheetId));
            CustomContentStorage = Throw.IfNull(customContentStorage, nameof(customContentStorage));
            SheetContentId = Throw.IfNull(sheetContentIdHelper, nameof(sheetContentIdHelper));

            // The content writer is not checked for null here; it is only passed on to the
            // containers built in GetCompressedXmlContainer.
            this.contentWriter = contentWriter;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets an object with access to the current online storage.
        /// </summary>
        protected ICustomContentStorage<TKey> CustomContentStorage { get; }

        /// <summary>
        /// Gets a type to read and write identifier used to access the online storage.
        /// </summary>
        protected ISheetContentIdHelper<TKey> SheetContentId { get; }

        #endregion Properties

        #region IDataStoreClient<TValue> Members

        /// <summary>
        /// Gets an instance of <typeparamref name="TValue"/> from the online storage, if the instance exists.
        /// </summary>
        /// <returns>A <typeparamref name="TValue"/> instance.</returns>
        public virtual async Task<TValue> GetContentAsync()
        {
            var customXmlPartId = await SheetContentId.GetAsync().ConfigureAwait(false);
            Logger.WriteVerbose("Getting content for worksheet custom xml part id " + customXmlPartId);

            // Worksheet content is stored wrapped in a CompressedXmlContainer, so it is read back
            // through that type rather than as a bare TValue.
            var content = await CustomContentStorage.GetContentAsync(customXmlPartId).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(content))
            {
                using (var reader = new StringReader(content))
                {
                    var container = Xml.DeserializeData<CompressedXmlContainer<TValue>>(reader);

                    // A container that fails to deserialize falls through to the null result, the
                    // same as a missing or empty part.
                    if (container != null)
                    {
                        Logger.WriteVerbose("Found content for worksheet custom xml part id " + customXmlPartId);
                        return container.Content;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the instance of <typeparamref name="TValue"/> from the online datastore.
        /// </summary>
        public virtual async Task RemoveContentAsync()
        {
            // The id is read before the delete because it is needed to find the part being
            // removed.
            var customXmlPartId = await SheetContentId.GetAsync().ConfigureAwait(false);

            // check if the delete was successful
            if (
                await
                    CustomContentStorage.DeleteAsync(customXmlPartId).ConfigureAwait(false) && !SheetContentId.IsReadOnly
                )
            {
                // The sheet id property is cleared only after a successful delete and only when
                // the id helper is writable; a read-only helper keeps its id.
                await SheetContentId.RemoveAsync().ConfigureAwait(false);
                Logger.WriteVerbose("Custom xml part id removed from sheet properties. Part id " + customXmlPartId);
            }
        }

        /// <summary>
        /// Gets an instance of <typeparamref name="TValue"/> from the online storage, if the instance exists.
        /// </summary>
        /// <returns>A <typeparamref name="TValue"/> instance.</returns>
        public TValue GetContent()
        {
            return GetContentAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Removes the instance of <typeparamref name="TValue"/> from the online datastore.
        /// </summary>
        public void RemoveContent()
        {
            RemoveContentAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Stores specified instance of <typeparamref name="TValue"/> into a online datastore.
        /// </summary>
        /// <param name="content">The instance to store.</param>
        public void StoreContent(TValue content)
        {
            StoreContentAsync(content).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Stores specified instance of <typeparamref name="TValue"/> into a online datastore.
        /// </summary>
        /// <param name="content">The instance to store.</param>
        public abstract Task StoreContentAsync(TValue content);

        #endregion IDataStoreClient<TValue> Members

        /// <summary>
        /// Gets a xml serializable instance used to convert the content into a xml string.
        /// </summary>
        /// <param name="content">An instance of TValue.</param>
        /// <returns>An instance of a xml serializable container for TValue.</returns>
        protected CompressedXmlContainer<TValue> GetCompressedXmlContainer(TValue content)
        {
            // Each container carries the short form of this sheet's id along with the content and
            // the writer that serializes it.
            return new CompressedXmlContainer<TValue>(sheetId.ToStringShort(), content, contentWriter);
        }

        #region Fields

        private readonly Guid sheetId;
        private readonly IContentWriter<TValue> contentWriter;

        #endregion Fields
    }
}
