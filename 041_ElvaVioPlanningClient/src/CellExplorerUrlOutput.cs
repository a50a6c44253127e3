/*
 * Holds the url element carried in a cell explorer url response.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class CellExplorerUrlOutput
    {
        [XmlElement("url")]
        public string Url { get; set; }
    }
}
