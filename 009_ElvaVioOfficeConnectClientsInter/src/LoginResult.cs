using System;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

/// <summary>
/// Each constructor sets exactly one member, so a result carries a credential, a new login
/// provider, a new connection or a settings request, never two. Members a constructor does not set
/// stay null, and SettingsChangeRequest stays None. Only the provider and connection constructors
/// reject null. Check HasConnectionChanged and HasLoginProviderChanged before reading Credential,
/// because a result built for a change has no credential.
/// </summary>
public class LoginResult
{
    /// <summary>    
    /// Set when the user wants to change either their connection or login providers.
    /// </summary>
    public ChangeLoginSettingsRequest SettingsChangeRequest { get; }

    /// <summary>
    /// Set when the client is successfully provided credentials by IAM.
    /// </summary>
    public ICredential Credential { get; }

    /// <summary>
    /// Set when the client requested that the connection be changed,
    /// and the connection has been changed.
    /// Will be null when the login provider has not changed
    /// or if the connection has not changed.
    /// </summary>
    public ConnectionInfo NewConnection { get; }

    /// <summary>
    /// Set when the client requested that the login provider be changed,
    /// and the login provider has been changed.
    /// Will be null when the connection has not changed
    /// or if the login provider has not changed.
    /// </summary>
    public LoginProvider NewLoginProvider { get; }

    /// <summary>
    /// True when the connection has changed. This means that
    /// the client will need to be reconstructed with the new connection.
    /// </summary>
    public bool HasConnectionChanged => NewConnection != null;

    /// <summary>
    /// True when the login provider has changed. This means that
    /// the client will need to be reconstructed with the new login provider.
    /// </summary>
    public bool HasLoginProviderChanged =>
        Credential == null && NewLoginProvider != null;

    #region "Constructors"
    /// <summary>
    /// Call this constructor when IAM credentials retrieval succeeded.
    /// </summary>
    public LoginResult(ICredential credential) =>
        Credential = credential;

    /// <summary>
    /// Call this constructor when the login provider was changed.
    /// </summary>
    public LoginResult(LoginProvider newLoginProvider) =>
        NewLoginProvider = newLoginProvider ?? throw new ArgumentNullException(nameof(newLoginProvider));

    /// <summary>
    /// Call this constructor if either the connection
    /// or login provider should be changed.
    /// </summary>
    public LoginResult(ChangeLoginSettingsRequest changeLoginSettingsRequest) => SettingsChangeRequest = changeLoginSettingsRequest;

    /// <summary>
    /// Call this constructor when the connection was changed.
    /// </summary>
    public LoginResult(ConnectionInfo connection) =>
        NewConnection = connection ?? throw new ArgumentNullException(nameof(connection));
    #endregion
}
