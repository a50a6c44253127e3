namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// The lookup table of a dimension column: each entry maps a key to the id of the dimension
    /// value it selects. Read from and written as the content of a "lookup-table" element.
    /// </summary>
    public class LookupTable
    {
        private const string IdAttributeName = "id";
        private const string NameAttributeName = "name";
        private const string EntryElementName = "entry";
        private const string KeyAttributeName = "key";
        private const string ValueIdAttributeName = "valueId";

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Gets the entries, key to dimension value id, in the order read.
        /// </summary>
        public Collection<System.Collections.Generic.KeyValuePair<string, int>> Entries { get; } = new Collection<System.Collections.Generic.KeyValuePair<string, int>>();

        public static LookupTable FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var lookupTable = new LookupTable
            {
                Id = element.GetAttributeValue(IdAttributeName, null),
                Name = element.GetAttributeValue(NameAttributeName, null),
            };

            foreach (XElement entry in element.Elements(EntryElementName))
            {
                lookupTable.Entries.Add(new System.Collections.Generic.KeyValuePair<string, int>(
                    entry.GetAttributeValue(KeyAttributeName, string.Empty),
                    entry.GetAttributeValue<int>(ValueIdAttributeName, 0)));
            }

            return lookupTable;
        }

        /// <summary>
        /// Writes the attributes and entries; the caller writes the lookup-table element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (!string.IsNullOrEmpty(this.Id))
            {
                writer.WriteAttributeString(IdAttributeName, this.Id);
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteAttributeString(NameAttributeName, this.Name);
            }

            foreach (var entry in this.Entries)
            {
                writer.WriteStartElement(EntryElementName);
                writer.WriteAttributeString(KeyAttributeName, entry.Key);
                writer.WriteAttributeString(ValueIdAttributeName, XmlConvert.ToString(entry.Value));
                writer.WriteEndElement();
            }
        }
    }
}
