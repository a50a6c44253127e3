using System;
using System.Xml;
using System.Xml.Linq;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A request element.
/// Specifies how to select which level and qualification of elements within a partition are included in the report.
/// </summary>
public class Element : RequestElement
{
    private const string RollupModeAttributeName = "rollup-mode";
    private const string ShowAccountSplitsAttributeName = "show-account-splits";

    /// <summary>
    /// The XML element name.
    /// </summary>
    public const string XmlElementName = "el";

    /// <summary>
    /// Gets the content key for this element.
    /// </summary>
    public override int ContentKey => GeneralUtility.CombineHashCodes(
        this.Id,
        this.RollupMode);

    /// <summary>
    /// Gets or sets the element id.
    /// </summary>
    public string Id { get; set; } = "-1";

    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    public RollupMode RollupMode { get; set; }

    /// <summary>
    /// Gets or sets whether or not to show splits on the account element.
    /// Note that an element cannot have splits and rollup mode.
    /// </summary>
    public YesNo ShowAccountSplits { get; set; }

    public Element(string id)
    {
        this.Id = id;
    }

    public Element()
    {
    }

    /// <summary>
    /// Validates the serialized data.
    /// </summary>
    public override void Validate()
    {
        // Splits are allowed only when no rollup mode is set.
        if (this.RollupMode != RollupMode.None &&
            this.ShowAccountSplits == YesNo.Yes)
        {
            throw new ValidationException("Account splits cannot have both splits and rollup mode.");
        }
    }

    /// <summary>
    /// XmlSerializer (or other object) reads from the object's xml serialization.
    /// </summary>
    /// <param name="reader">
    /// The reader object.
    /// </param>
    public override void ReadXml(System.Xml.XmlReader reader)
    {
        // Load the XML into an XElement.  This is a potentially slow operation, and could be optimized away in the future if performance demands.
        XElement element = XNode.ReadFrom(reader) as XElement;
        element.AssertName(XmlElementName);

        // Absent attributes read as their "not set" values, which WriteXml then leaves out again.
        this.Id = element.GetAttributeValue("id", "-1");
        this.RollupMode = EnumExtensions.FromStringValue(
            this.RollupMode, element.GetAttributeValue(RollupModeAttributeName, string.Empty));
        this.ShowAccountSplits = EnumExtensions.FromStringValue(
            this.ShowAccountSplits, element.GetAttributeValue(ShowAccountSplitsAttributeName, string.Empty));
    }

    /// <summary>
    /// XmlSerializer (or other object) writes to the object.
    /// </summary>
    /// <param name="writer">
    /// The writer object.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="writer"/> is null.
    /// </exception>
    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }

        // Null entries write nothing, so default values are left out of the XML.
        writer.Write(
                   (this.Id != "-1") ? new XAttribute("id", this.Id) : null,
         (this.RollupMode != RollupMode.None) ? new XAttribute(RollupModeAttributeName,
             EnumExtensions.ToStringValue(this.RollupMode)) : null,
(this.ShowAccountSplits != YesNo.None) ? new XAttribute(ShowAccountSplitsAttributeName,
    EnumExtensions.ToStringValue(this.ShowAccountSplits)) : null);
    }
}
