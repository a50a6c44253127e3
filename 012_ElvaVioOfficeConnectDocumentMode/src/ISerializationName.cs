namespace ElvaVio.OfficeConnect.DocumentModel;

/// <summary>
/// Supplies the name an item is stored under when it is serialized.
/// </summary>
public interface ISerializationName
{
    /// <summary>
    /// Gets the serialization name for this item.
    /// </summary>
    string Name { get; }
}
