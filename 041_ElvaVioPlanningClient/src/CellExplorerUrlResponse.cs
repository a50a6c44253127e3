/*
 * Reads a "response" root whose "output" element holds the cell explorer url.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("response")]
    public class CellExplorerUrlResponse : XmlResponse
    {
        [XmlElement("output")]
        public CellExplorerUrlOutput Output { get; set; }
    }
}
