using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// The Custom Report Values response.
/// </summary>
[XmlRoot("response")]
public sealed class CustomReportValuesResponse : XmlResponse
{
    /// <summary>
    /// Gets or sets the output.
    /// </summary>
    [XmlElement("output")]
    public Output? Output { get; set; }

    /// <summary>
    /// Initializes a new instance of the CustomReportValuesResponse class.
    /// Private constructor used by the deserializer.
    /// </summary>
    private CustomReportValuesResponse()
    { }

    /// <summary>
    /// Builds a response with only the success flag set; Output stays null.
    /// </summary>
    public CustomReportValuesResponse(bool success) : base(success)
    { }
}
