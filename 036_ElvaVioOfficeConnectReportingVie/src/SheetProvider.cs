using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// A singleton of this type is used by reporting document actions and views to retrieve sheet based
    /// information associated with a given sheet identifier.
    /// </summary>
    /// <remarks>
    /// This is a stop gap solution to provide the reporting document actions with the required 
    /// sheet information to execute retrieval of data for the reports.  Since there is no host sheet provider
    /// implementation at the time of development, the only option was to register sheet data needed
    /// by the views and actions ahead of time when a report is inserted into the document at hand.
    /// </remarks>
    internal class SheetProvider : ISheetProvider
    {
        /// <summary>
        /// Holds at most one client per sheet id, and entries are only ever added, never removed.
        /// </summary>
        private readonly Dictionary<Guid, IDataStoreClient<Sheet>> xmlDataStoreClients = new Dictionary<Guid, IDataStoreClient<Sheet>>();

        /// <summary>
        /// Store a sheet xml data store client for a given sheet identifier.
        /// </summary>
        /// <param name="sheetId">The sheet identifier to associate the data store client with.</param>
        /// <param name="client">The data store client to associate.</param>
        /// <exception cref="ArgumentException" >
        /// Thrown if the <paramref name="sheetId"/> is the empty guid.
        /// </exception>
        /// <exception cref="ArgumentNullException" >
        /// Thrown if the <paramref name="client"/> is null.
        /// </exception>
        public void AddSheetXmlDataStoreClient(Guid sheetId, IDataStoreClient<Sheet> client)
        {
            // Dictionary.Add throws ArgumentException when the sheet id is already registered, so
            // a sheet can be registered only once.
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "sheetId");
            }
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            this.xmlDataStoreClients.Add(sheetId, client);
        }

        /// <inheritdoc />
        public Sheet GetSheet(Guid id)
        {
            // An empty id is an error here, while an unknown id simply returns null.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", "id");
            }

            if (this.xmlDataStoreClients.TryGetValue(id, out IDataStoreClient<Sheet> client))
            {
                // Sheet content is read from the client on every call and is never cached.
                return client.GetContent();
            }

            return null;
        }
    }
}
