/*
 * Contract for managing connection definitions: create new ones, list, update, remove and pick the
 * current one, plus a GetConnection overload taking an ensureLatest flag, alongside the
 * asynchronous lookup inherited from IGetConnectionInfoClient.
 */
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IConnectionInfoClient : IGetConnectionInfoClient
{
    ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection);

    ConnectionInfo CreateNewConnection();

    ConnectionInfo GetConnection();

    ConnectionInfo GetConnection(bool ensureLatest);

    ConnectionInfoCollection GetConnections();

    void RemoveConnection(ConnectionInfo connection);

    void SetCurrentConnection(ConnectionInfo connection);

    void SetCurrentConnection(ConnectionInfo connection, bool save);

    void UpdateConnection(ConnectionInfo connection);
}
