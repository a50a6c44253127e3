using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

using Constants = ElvaVio.Planning.Client.Constants;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A coordinate value.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay,nq}")]
public sealed class Coordinate : IXmlSerializable
{
    /// <summary>
    /// IXmlSerializable gives full control here: the wrapping coord element belongs to the caller,
    /// and this class reads and writes only its attributes and children.
    /// </summary>
    private const string EntityIdAttributeName = "entity-id";
    private const string RollupAttributeName = "rollup";

    /// <summary>
    /// Gets a value indicating whether this coordinate contains custom
    /// entities.
    /// </summary>
    public bool HasCustomEntity => this.EntityId != Constants.InvalidId;

    /// <summary>
    /// Gets or sets the entity ID.
    /// </summary>
    public string EntityId { get; set; } = Constants.InvalidId;

    /// <summary>
    /// Gets or sets a value indicating whether to entity is a rollup.
    /// </summary>
    public YesNo Rollup { get; set; }

    /// <summary>
    /// Gets or sets the element type.
    /// </summary>
    public ElementType ElementType { get; set; }

    /// <summary>
    /// Gets the collection of elements in the coordinate.
    /// </summary>
    public Collection<CoordinateElement> CoordinateElements { get; } = new Collection<CoordinateElement>();

    /// <summary>
    /// Part of the IXmlSerializable interface.  Returns null.
    /// </summary>
    /// <returns>
    /// null.
    /// </returns>
    public XmlSchema GetSchema()
    {
        // No schema is supplied; the serializer does not need one here.
        return null!;
    }

    /// <summary>
    /// Part of the IXmlSerializable interface.
    /// </summary>
    /// <param name="reader">
    /// An xml reader object from which to read.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="reader"/> is null.
    /// </exception>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }

        // Read the <coord> element's attributes.
        this.EntityId = reader.GetAttribute(EntityIdAttributeName) ?? "-1";
        // The type attribute is passed as read and may be null when absent.
        this.ElementType = EnumExtensions.FromStringValue(
            this.ElementType, reader.GetAttribute("type"));
        this.Rollup = reader.GetAttributeValue<YesNo>(RollupAttributeName, YesNo.None); // Technically, this attribute is required.  That is too restrictive of a schema that APIs have used.

        // A self-closing coord has no children; the final Read below then moves past it.
        if (!reader.IsEmptyElement) // Coordinates are not required.
        {
            reader.ReadStartElement(); // The current node is coord

            // Only el children are read; CoordinateElement.ReadXml consumes each one and leaves
            // the reader on the next node.
            while ((reader.MoveToContent() == System.Xml.XmlNodeType.Element) && (reader.LocalName == "el"))
            {
                var el = new CoordinateElement();
                el.ReadXml(reader);
                this.CoordinateElements.Add(el);
            }
        }

        // Read to the next element.
        reader.Read();
    }

    /// <summary>
    /// Part of the IXmlSerializable interface.
    /// </summary>
    /// <param name="writer">
    /// An xml writer object to which to write.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="writer"/> is null.
    /// </exception>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }

        // Write the attributes
        if (this.EntityId != "-1")
        {
            // The -1 value means "not set", so the attribute is left out and reads back as -1.
            writer.WriteAttributeString(EntityIdAttributeName, this.EntityId);
        }
        if (this.Rollup != YesNo.None)
        {
            writer.WriteAttributeString(RollupAttributeName,
                EnumExtensions.ToStringValue(this.Rollup));
        }
        // The type attribute is always written, even at its default.
        writer.WriteAttributeString("type",
            EnumExtensions.ToStringValue(this.ElementType));

        foreach (var el in this.CoordinateElements)
        {
            // The el wrapper is written here because CoordinateElement.WriteXml writes only
            // attributes.
            writer.WriteStartElement("el");
            el.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    private string DebuggerDisplay =>
        "ElementType: " + this.ElementType.ToString() +
        ", EntityId: " + EntityId.ToString();
}
