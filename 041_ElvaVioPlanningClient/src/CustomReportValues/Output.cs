using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// The generic output object.
/// Corresponds to the business-rules-object.xsd.  In fact, this object could,
/// at some point, be modified to use that schema if that should prove to be
/// neccessary.
/// </summary>
public sealed class Output
{
    /// <summary>
    /// Gets or sets the report object.
    /// </summary>
    [XmlElement("report")]
    public ResponseReport? Report { get; set; }
}
