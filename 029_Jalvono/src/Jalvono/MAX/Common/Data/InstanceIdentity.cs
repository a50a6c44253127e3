using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Common.Configuration;

namespace Jalvono.MAX.Common.Data
{
  #region InstanceIdentity
  /// <summary>
  /// Identifies a specific data adapter and all necessary data adapter access information.
  /// </summary>
  public class InstanceIdentity : IXmlSerializable
  {
    /// <summary>
    /// Each instance creates its own provider, which is used to rebuild the Identity when reading
    /// XML.
    /// </summary>
    private readonly DataAdapterDefinitionProvider adapterDefinitionProvider =
      new DataAdapterDefinitionProvider(new CompositionDataAdapterLoader());

    private const string adapterIdAttributeName = "adapterId";

    #region Constructors and Destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="InstanceIdentity" /> class.
    /// </summary>
    /// <param name="identity">An <see cref="ElvaVio.Common.Identity" /> object that defines this instance.</param>
    /// <param name="adapterId">An id of a data adapter associated with the identity.</param>
    public InstanceIdentity(Identity identity, int adapterId)
    {
      Identity = identity;
      AdapterId = adapterId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InstanceIdentity" /> class.
    /// </summary>
    public InstanceIdentity()
    {
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets or sets a data adapter identity.
    /// </summary>
    public Identity Identity { get; set; }

    /// <summary>
    /// Gets a  data adapter id associated with this identity.
    /// </summary>
    public int AdapterId { get; private set; }
    #endregion

    #region IXmlSerializable Members
    /// <summary>This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute to the class.</summary>
    /// <returns>An XmlSchema that describes the XML representation of the object that is produced by the 
    /// <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)" /> method 
    /// and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)" /> method.</returns>
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException(nameof(reader));
      }

      // Reads the whole current element, attributes and children included, and moves the reader
      // past it.
      var xml = XNode.ReadFrom(reader) as XElement;

      if (xml == null)
      {
        throw new XmlFormatException("Expected element wasn't found.");
      }

      int adapterId;

      // If the adapterId attribute is missing or is not an integer, the configured data adapter id
      // is used.
      AdapterId = (int.TryParse(xml.Attribute(adapterIdAttributeName)?.Value, out adapterId))
        ? adapterId : ConfigurationInfo.Instance.DataAdapterId;

      // Only the first child element is used as the identity XML. With no child element, Identity
      // keeps its current value.
      XElement quatrixLite = xml.Elements().FirstOrDefault();

      if (quatrixLite != null)
      {
        Identity = adapterDefinitionProvider.CreateIdentity(AdapterId, quatrixLite);
      }
    }

    /// <summary>Converts an object into its XML representation.</summary>
    /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"></see> stream to which the object is serialized.</param>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException(nameof(writer));
      }

      // The adapter id is written as an attribute of the element the serializer has already
      // opened, before the child content, because attributes must come before child elements.
      writer.WriteAttributeString(adapterIdAttributeName, XmlConvert.ToString(AdapterId));

      // Identity must be set before writing.
      this.Identity.ToXml().WriteTo(writer);
    }
    #endregion
  }
  #endregion
}
