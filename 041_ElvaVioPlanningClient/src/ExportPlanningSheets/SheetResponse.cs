/*
 * Response root for the sheet export call; its output element is deserialized into a SheetOutput.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExportPlanningSheets;

[XmlRoot("response")]
public class SheetResponse : MetadataResponse
{
    [XmlElement("output")]
    public SheetOutput? Output { get; set; }
}
