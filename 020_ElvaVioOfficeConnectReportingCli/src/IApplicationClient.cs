using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    ///     Provides access to data/functions/properties related to the current application instance as a whole.
    /// </summary>
    public interface IApplicationClient<out TRibbonClient, out TContainerClient> where TRibbonClient : IRibbonClient
                                                                                 where TContainerClient : IDocumentContainerClient
    {
        /// <summary>
        ///     Ribbon client for operating on the ribbon of this <see cref="IApplicationClient{TRibbonClient,TContainerClient}"/>.
        /// </summary>
        TRibbonClient RibbonClient { get; }
        /// <summary>
        ///     <see cref="DateTimeFormatInfo"/> for current application, in specific application instance locale.
        /// </summary>
        DateTimeFormatInfo DateTimeFormatInfo { get; }

        /// <summary>
        /// Returns a client for each container that is currently open.
        /// </summary>
        IEnumerable<TContainerClient> GetAllOpenContainerClients();
        /// <summary>
        /// Each overload looks up one container client, by document id, full name or identity.
        /// </summary>
        TContainerClient GetContainerClient(Guid documentId);
        TContainerClient GetContainerClient(string fullName);
        TContainerClient GetContainerClient(Identity containerIdentity);
        /// <summary>
        /// Runs the action while the application is shown as busy.
        /// </summary>
        void ExecuteAsBusy(Action action);
    }
}
