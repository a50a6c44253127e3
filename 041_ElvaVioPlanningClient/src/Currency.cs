/*
 * Maps a currency to XML attributes. Code is reused as both Name and UniqueName, and neither of
 * those is written, since they have no setter.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class Currency : IEntity
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("code")]
        public string Code { get; set; }

        public string UniqueName => Code;

        public string Name => Code;

        [XmlAttribute("precision")]
        public int Precision { get; set; }

        [XmlAttribute("isReportingCurrency")]
        public YesNo IsReportingCurrency { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }
    }
}
