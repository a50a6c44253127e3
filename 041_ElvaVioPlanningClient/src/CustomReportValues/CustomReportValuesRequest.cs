using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// Asks the service for custom report values; the report is validated before sending.
/// </summary>
[XmlRoot("call")]
public sealed class CustomReportValuesRequest : XmlRequest<CustomReportValuesResponse>
{
    /// <summary>
    /// This request may hit the database many times and may therefore take a long time to complete.
    /// </summary>
    [XmlIgnore]
    public override bool IsPotentiallyLongRunning => true;

    /// <summary>
    /// The call name sent with the request envelope.
    /// </summary>
    protected override string InternalMethodName => "customReportValues";

    [XmlElement("request")]
    public RequestId RequestId { get; set; }

    [XmlElement("report")]
    public Report Report { get; set; }

    public CustomReportValuesRequest()
    {
        // Report always starts non-null so that Validate can call into it.
        this.Report = new Report();
    }

    /// <summary>
    /// Validates the data and throws an exception if it's invalid.
    /// </summary>
    public override void Validate()
    {
        // The base checks run first, then the report's own rules.
        base.Validate();
        this.Report.Validate();
    }
}
