using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExportPlanningSheets;

[XmlRoot("call")]
public class SheetRequest : XmlRequest<SheetResponse>
{
    protected override string InternalMethodName => "exportSheets";

    [XmlElement("global")]
    public object? Global { get; set; }

    /// <summary>
    /// <para><strong>Optional</strong> - defaults to the current level</para>
    /// <para>
    /// The level for which to get the sheet definition.
    /// If omitted, the current level will be used.
    /// </para>
    /// </summary>
    /// <value>
    /// A reference to the level to use for this request.
    /// </value>
    [XmlElement("level")]
    public ElementReference? Level { get; set; }

    /// <summary>
    /// <para><strong>Required</strong></para>
    /// <para>
    /// The version from which to get sheet definitions.
    /// </para>
    /// </summary>
    /// <value>
    /// A reference to the version to use for this request.
    /// </value>
    [XmlElement("version")]
    public ElementReference? Version { get; set; }

    private SheetRequest()
    {
    }

    /// <summary>
    /// Asks for sheet definitions of one version. A level id of zero or less leaves the level out,
    /// so the current level applies.
    /// </summary>
    public SheetRequest(SheetRequestType sheetRequestType, int versionId, int levelId)
    {
        if (levelId > 0)
        {
            this.Level = new ElementReference(levelId);
        }

        this.Version = new ElementReference(versionId);

        if (sheetRequestType == SheetRequestType.Assumptions)
        {
            // An empty object only makes the serializer emit the global element, which marks an
            // assumptions request.
            Global = new object();
        }
    }
}
