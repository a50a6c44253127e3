using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A client to manage all modeless dialogs used by the Office Connect client.
    /// </summary>
    public class ModelessDialogsClient
    {
        /// <summary>
        /// A set, so registering the same client twice keeps one entry and closes it only once.
        /// </summary>
        private readonly HashSet<IModelessDialogClient> modelessDialogClients = new HashSet<IModelessDialogClient>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelessDialogsClient"/> class.
        /// </summary>
        /// <param name="dialogClients">A group of <see cref="IModelessDialogClient"/> clients used to manage an Office Connect launcher.</param>
        /// <exception cref="System.ArgumentException">dialogClients does not contain any objects.
        /// or
        /// dialogClient cannot be null.</exception>
        public ModelessDialogsClient(params IModelessDialogClient[] dialogClients)
        {
            // At least one client is required up front; an empty params array throws instead of
            // making an inert manager.
            Throw.IfNullOrEmpty(dialogClients, nameof(dialogClients));

            foreach (IModelessDialogClient client in dialogClients)
            {
                // Each item goes through RegisterClient, so a null inside the array throws as
                // well.
                RegisterClient(client);
            }
        }

        /// <summary>
        /// Registers the client.
        /// </summary>
        /// <param name="dialogClient">The dialog client.</param>
        /// <exception cref="System.ArgumentNullException">dialogClient</exception>
        public void RegisterClient(IModelessDialogClient dialogClient)
        {
            Throw.IfNull(dialogClient, nameof(dialogClient));
            modelessDialogClients.Add(dialogClient);
        }

        /// <summary>
        /// Unregisters the client.
        /// </summary>
        /// <param name="dialogClient">The dialog client.</param>
        /// <exception cref="System.ArgumentNullException">dialogClient</exception>
        public void UnregisterClient(IModelessDialogClient dialogClient)
        {
            Throw.IfNull(dialogClient, nameof(dialogClient));
            // Removing a client that was never registered does nothing.
            modelessDialogClients.Remove(dialogClient);
        }

        /// <summary>
        /// Closes all modeless dialogs specific to this workbook and removes any references to storage.
        /// </summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        /// <exception cref="System.ArgumentNullException">workbookIdentity.</exception>
        public void Close(Identity workbookIdentity)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));

            // A client must not register or unregister while this loop runs, or the HashSet
            // enumerator throws.
            foreach (IModelessDialogClient client in modelessDialogClients)
            {
                client.Close(workbookIdentity);
            }
        }

        /// <summary>
        /// Closes all modeless dialogs and removes any references to storage.
        /// </summary>
        public void CloseAll()
        {
            foreach (IModelessDialogClient client in modelessDialogClients)
            {
                client.CloseAll();
            }
        }

        /// <summary>
        /// Determines whether [any are visible] for a specific workbook.
        /// </summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        /// <returns>
        /// <c>true</c> if [any are visible]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">workbookIdentity.</exception>
        public bool AreAnyVisible(Identity workbookIdentity)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            // Any stops at the first visible dialog; with no clients it would return false.
            return modelessDialogClients.Any(c => c.IsVisible(workbookIdentity));
        }
    }
}
