using ElvaVio.Common;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.DocumentModel;

/// <summary>
/// A sheet definition must support XML serialization and deep cloning.
/// </summary>
public interface ISheetDefinition : IXmlSerializable, IDeepCloneable<ISheetDefinition>
{
    /// <summary>
    /// The element name to use when serializing this sheet definition.
    /// </summary>
    string ElementName { get; }
}
