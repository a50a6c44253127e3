using ElvaVio.Common;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.DocumentModel;

/// <summary>
/// A document definition must support XML serialization and deep cloning.
/// </summary>
public interface IDocumentDefinition : IXmlSerializable, IDeepCloneable<IDocumentDefinition>
{
    /// <summary>
    /// The xml element name to use when serializing this document definition.
    /// </summary>
    string ElementName { get; }

    /// <summary>
    /// The version of this format.
    /// </summary>
    int Version { get; }

    /// <summary>
    /// Lets the definition keep its own state in step when sheets join or leave the document.
    /// </summary>
    void OnSheetAdded(Sheet sheet);

    void OnSheetRemoved(Sheet sheet);
}
