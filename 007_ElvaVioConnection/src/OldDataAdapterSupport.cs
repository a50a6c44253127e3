namespace ElvaVio.Connection;

/// <summary>
/// Identifiers of the data adapters that older connections named by their "Type" property.
/// </summary>
public enum OldDataAdapterSupport
{
    Financials = 3
}
