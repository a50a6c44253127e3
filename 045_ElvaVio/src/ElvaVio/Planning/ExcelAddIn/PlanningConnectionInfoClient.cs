/*
 * Both factory overrides build PlanningConnectionInfo objects, passing the one static
 * ClientSettingsProvider that all instances share.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.Planning.Common;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class PlanningConnectionInfoClient : ConnectionInfoClient
    {
        /// <summary>
        /// Static, so it is created once and shared by every client instance and every connection
        /// it builds.
        /// </summary>
        private static readonly ISettingsProvider settingsProvider = new ClientSettingsProvider();

        public PlanningConnectionInfoClient(IConnectionsProvider connectionsProvider, ISharedSettingsClient sharedSettingsClient) :
            base(connectionsProvider, sharedSettingsClient)
        {
        }

        public override ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection)
        {
            return new PlanningConnectionInfo(connection, settingsProvider);
        }

        protected override ConnectionInfo CreateNewConnectionInternal()
        {
            return new PlanningConnectionInfo(settingsProvider);
        }
    }
}
