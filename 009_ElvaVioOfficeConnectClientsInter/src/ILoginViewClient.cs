/*
 * Contract for login interaction that returns a LoginResult, with one overload for web providers
 * and one for user providers, plus a ManageConnections call that returns a ConnectionInfo.
 */
using System.Collections.Generic;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ILoginViewClient
{
    LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection);

    LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange);

    ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient);
}
