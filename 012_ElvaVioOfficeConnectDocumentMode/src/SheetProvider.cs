using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Helper class to provide access to <see cref="Sheet"/> object instances.
    /// </summary>
    public class SheetProvider : ISheetProvider
    {
        private readonly Dictionary<Guid, IDataStoreClient<Sheet>> xmlDataStoreClients = new Dictionary<Guid, IDataStoreClient<Sheet>>();

        /// <summary>
        /// Adds a <see cref="IDataStoreClient{T}"/> instance that is responsible for the XML sheet data source.
        /// </summary>
        public void AddSheetXmlDataStoreClient(Guid sheetId, IDataStoreClient<Sheet> client)
        {
            // An empty Guid is rejected so it can never be used as a key.
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(sheetId));
            }

            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // Registering a second client for the same sheet id throws.
            this.xmlDataStoreClients.Add(sheetId, client);
        }

        /// <summary>
        /// Gets the sheet object by guid.
        /// </summary>
        /// <param name="id">Sheet guid.</param>
        /// <returns>Sheet object.</returns>
        public async Task<Sheet> GetSheetAsync(Guid id)
        {
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(id));
            }

            if (this.xmlDataStoreClients.TryGetValue(id, out var dataOperations))
            {
                return await dataOperations.GetContentAsync().ConfigureAwait(false);
            }
            // A sheet with no registered client yields null instead of throwing.
            return null;
        }
    }
}
