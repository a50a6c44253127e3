namespace ElvaVio.Connection;

/// <summary>
/// Identifiers of the data adapters that a connection can name in its DataAdapterId property.
/// </summary>
public enum DataAdapterSupport
{
    OpenReports = 2
}
