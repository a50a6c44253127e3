/*
 * Classifies a connection by its data adapter id: id 3 gives Financials, and any other id, or no
 * id at all, gives Planning.
 */
using System;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    internal static class ConnectionInfoTypeHelper
    {
        internal static ConnectionType GetConnectionType(ConnectionInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            if (info.DataAdapterId.HasValue && info.DataAdapterId.Value == 3)
                return ConnectionType.Financials;
            return ConnectionType.Planning;
        }
    }
}
