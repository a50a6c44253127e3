using System;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

using Constants = ElvaVio.Planning.Client.Constants;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A coordinate element.
/// </summary>
public sealed class CoordinateElement : IXmlSerializable
{
    private const string RollupModeAttributeName = "rollup-mode";
    private const string SplitLabelAttributeName = "split-label";
    private const string ComplexTypeAttributeName = "complex-type";
    private const string AsOfAttributeName = "as-of";
    private const string StartAttributeName = "start";
    private const string EndAttributeName = "end";
    private const string StratumIdAttributeName = "stratum-id";
    /// <summary>
    /// A missing stratum-id is read as this default, and the default is never written, so the two
    /// round-trip to each other.
    /// </summary>
    private const string DefaultStratumId = "0";

    /// <summary>
    /// Gets or sets the rollup mode.
    /// </summary>
    public RollupMode RollupMode { get; set; }

    /// <summary>
    /// Gets or sets the split label..
    /// </summary>
    public string? SplitLabel { get; set; }

    /// <summary>
    /// Gets or sets the complex type.
    /// </summary>
    public ComplexType ComplexType { get; set; }

    /// <summary>
    /// Gets or sets the stratum id.
    /// </summary>
    public string StratumId { get; set; }

    /// <summary>
    /// By default, a complexType of "none" is missing the complexType attribute.
    /// This is for backward compatibility to the deprecated optional value in "version" partitions.
    /// </summary>
    public int ContentKey
    {
        // Two elements count as the same content when these keys match. With no complex type only
        // id and rollup mode count, so the time and stratum fields are ignored there.
        get
        {
            if (this.ComplexType == ComplexType.None)
            {
                return ElvaVio.Common.GeneralUtility.CombineHashCodes(
                    this.Id,
                    this.RollupMode);
            }
            return ElvaVio.Common.GeneralUtility.CombineHashCodes(
                this.Id,
                this.RollupMode,
                this.AsOf,
                this.ComplexType,
                this.StratumId,
                this.Start,
                this.End);
        }
    }

    /// <summary>
    /// Gets or sets the id of the element.
    /// </summary>
    public string Id { get; set; } = Constants.InvalidId;

    /// <summary>
    /// Gets or sets the as of time value.
    /// </summary>
    public string AsOf { get; set; } = Constants.InvalidId;

    /// <summary>
    /// Gets or sets the end time value.
    /// </summary>
    public string End { get; set; } = Constants.InvalidId;

    /// <summary>
    /// Gets or sets the start time value.
    /// </summary>
    public string Start { get; set; } = Constants.InvalidId;

    /// <summary>
    /// Initializes a new instance of the CoordinateElement class.
    /// </summary>
    public CoordinateElement()
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// Initializes a new instance of the CoordinateElement class.
    /// </summary>
    /// <param name="id">
    /// The id for the element.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="id"/> is null or empty.
    /// </exception>
    public CoordinateElement(string id)
    {
        Throw.IfNullOrEmpty(id, nameof(id));
        this.Id = id;
    }

    /// <summary>
    /// Part of the IXmlSerializable interface.  Returns null.
    /// </summary>
    /// <returns>
    /// null.
    /// </returns>
    public XmlSchema GetSchema()
    {
        return null!;
    }

    /// <summary>
    /// Part of the IXmlSerializable interface.
    /// </summary>
    /// <param name="reader">
    /// An xml reader object from which to read.
    /// </param>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Load the XML into an XElement.  This is a potentially slow operation, and could be optimized away in the future if performance demands.
        var element = XNode.ReadFrom(reader) as XElement;
        // Reading into an XElement consumes the whole el node, so the reader ends past it.
        element.AssertName("el");

        // Absent numeric-like attributes fall back to -1, matching the "not set" check in
        // WriteXml.
        this.Id = element.Attribute("id")?.Value ?? "-1";
        this.ComplexType = EnumExtensions.FromStringValue(this.ComplexType,
            element.Attribute(ComplexTypeAttributeName)?.Value ?? string.Empty);
        this.StratumId = element.Attribute(StratumIdAttributeName)?.Value ?? DefaultStratumId;
        this.AsOf = element.GetAttributeValue(AsOfAttributeName, "-1");
        this.Start = element.GetAttributeValue(StartAttributeName, "-1");
        this.End = element.GetAttributeValue(EndAttributeName, "-1");
        this.RollupMode = EnumExtensions.FromStringValue(this.RollupMode,
            element.Attribute(RollupModeAttributeName)?.Value ?? string.Empty);
        this.SplitLabel = element.Attribute(SplitLabelAttributeName)?.Value;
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

        // Null entries write nothing, so only set values become attributes. The default stratum
        // and an empty split label are left out, so they read back as the default and as null.
        writer.Write(
                     (this.Id != "-1") ? new XAttribute("id", this.Id) : null,
                   (this.AsOf != "-1") ? new XAttribute(AsOfAttributeName, this.AsOf) : null,
                 (this.ComplexType != ComplexType.None) ? new XAttribute(ComplexTypeAttributeName,
                     EnumExtensions.ToStringValue(this.ComplexType)) : null,
     (!String.IsNullOrEmpty(this.StratumId) && !this.StratumId.Equals(DefaultStratumId, StringComparison.Ordinal)) ? new XAttribute(StratumIdAttributeName, this.StratumId) : null,
               (this.End != "-1") ? new XAttribute(EndAttributeName, this.End) : null,
             (this.Start != "-1") ? new XAttribute(StartAttributeName, this.Start) : null,
(!String.IsNullOrEmpty(this.SplitLabel)) ? new XAttribute(SplitLabelAttributeName, this.SplitLabel) : null,
      (this.RollupMode != RollupMode.None) ? new XAttribute(RollupModeAttributeName,
          EnumExtensions.ToStringValue(this.RollupMode)) : null);
    }
}
