/*
 * Keeps one DialogsClient per document container identity. The first request for an identity
 * creates and stores a client, and later requests return that same instance, so each document's
 * dialog state stays separate. No code here removes entries.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;
using System;
using System.Collections.Generic;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Provides the dialogs client.
    /// </summary>
    internal sealed class DialogsClientProvider
    {
        private readonly Dictionary<DocumentContainerIdentity, DialogsClient> dialogsClients = new Dictionary<DocumentContainerIdentity, DialogsClient>();

        /// <summary>
        /// Gets the dialogs client.
        /// </summary>
        /// <param name="documentContainerIdentity">The document container identity.</param>
        /// <returns></returns>
        public DialogsClient GetDialogsClient(DocumentContainerIdentity documentContainerIdentity)
        {
            if (documentContainerIdentity == null)
            {
                throw new ArgumentNullException(nameof(documentContainerIdentity));
            }

            // Keys match by the identity type's Equals and GetHashCode, so two equal identity
            // objects share one client.
            if (!this.dialogsClients.TryGetValue(documentContainerIdentity, out DialogsClient dialogsClient))
            {
                dialogsClient = new DialogsClient();
                this.dialogsClients[documentContainerIdentity] = dialogsClient;
            }
            return dialogsClient;
        }
    }
}
