namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public enum ChangeLoginSettingsRequest
{
    /// <summary>
    /// Zero is the enum default, so a LoginResult built from anything other than a request reports
    /// None.
    /// </summary>
    None = 0,
    /// <summary>
    /// A login provider change is reported through LoginResult.NewLoginProvider instead.
    /// </summary>
    ChangeConnection,
    /// <summary>
    /// The user asked to modify the connection definition.
    /// </summary>
    Modify
}
