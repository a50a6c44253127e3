/*
 * Carries a level filter through XmlSerializer as three attributes of a "level" element: the
 * numeric id and two flags. Reading takes in the whole element through LINQ to XML. Writing emits
 * only the attributes, so the caller writes the element's start and end.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// A level a sheet request is filtered to: the level alone, its rollup, or with its
    /// descendants. Written as the attributes of a "level" element.
    /// </summary>
    public class LevelFilter : IXmlSerializable
    {
        private const string RootElementName = "level";
        private const string IdAttributeName = "id";
        private const string IsRollupAttributeName = "isRollup";
        private const string IncludeDescendantsAttributeName = "includeDescendants";

        public LevelFilter()
        {
        }

        public LevelFilter(int id)
        {
            this.Id = id;
        }

        public LevelFilter(int id, bool isRollup, bool includeDescendants)
            : this(id)
        {
            this.IsRollup = isRollup;
            this.IncludeDescendants = includeDescendants;
        }

        /// <summary>
        /// The id can be set only by a constructor or by ReadXml.
        /// </summary>
        public int Id { get; private set; }

        public bool IsRollup { get; set; }

        public bool IncludeDescendants { get; set; }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Nothing is read when, after whitespace and comments are skipped, the reader isn't on
            // an element, for example at the end of input.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // XNode.ReadFrom consumes the whole element and leaves the reader past it, so a caller
            // must not call Read again to skip it.
            XElement element = XNode.ReadFrom(reader) as XElement;
            element.AssertName(RootElementName);
            this.Id = element.GetAttributeValue<int>(IdAttributeName);
            // Missing flags default to false. For example, <level id="5"/> reads as level 5 alone,
            // not rolled up and without descendants.
            this.IsRollup = element.GetAttributeValue<bool>(IsRollupAttributeName, false);
            this.IncludeDescendants = element.GetAttributeValue<bool>(IncludeDescendantsAttributeName, false);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // All three attributes are always written, false flags included. XmlConvert gives
            // lower-case "true"/"false" and culture-neutral digits, which ReadXml reads back.
            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
            writer.WriteAttributeString(IsRollupAttributeName, XmlConvert.ToString(this.IsRollup));
            writer.WriteAttributeString(IncludeDescendantsAttributeName, XmlConvert.ToString(this.IncludeDescendants));
        }
    }
}
