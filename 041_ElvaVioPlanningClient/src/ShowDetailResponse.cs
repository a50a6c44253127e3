using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The detail rows of a query, column by column: each axis lists its fields with their
    /// members, and each header maps a field to the member index of every row. They travel as a
    /// JSON object in the output element of the response.
    /// </summary>
    [XmlRoot("response")]
    public class ShowDetailResponse : XmlResponse, IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the JSON text of the output; null when the response has no output.
        /// </summary>
        [JsonIgnore]
        public string Output { get; set; }

        [JsonPropertyName("axes")]
        public ShowDetailAxes[] Axes { get; set; }

        /// <summary>
        /// Gets or sets the link the member ids are appended to in the hyperlinks.
        /// </summary>
        [JsonPropertyName("dataLinkFormat")]
        public string DataLinkFormat { get; set; }

        /// <summary>
        /// Gets or sets the id of the server's log of the query.
        /// </summary>
        [JsonPropertyName("logId")]
        public string LogId { get; set; }

        /// <summary>
        /// Gets the texts of the errors and messages the server returned, one a line.
        /// </summary>
        [JsonIgnore]
        public string Details => string.Join(
            Environment.NewLine,
            (this.Errors ?? Enumerable.Empty<Message>()).Concat(this.Messages ?? Enumerable.Empty<Message>())
                .Select(m => m.Text)
                .Where(t => !string.IsNullOrEmpty(t)));

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            this.ReadHeader(reader);
            if (reader.MoveToContent() != XmlNodeType.Element || !reader.LocalName.Equals(OutputElementName, StringComparison.Ordinal))
            {
                return;
            }

            this.Output = reader.ReadElementContentAsString();
            if (string.IsNullOrWhiteSpace(this.Output))
            {
                return;
            }

            using (JsonDocument output = JsonDocument.Parse(this.Output))
            {
                JsonElement root = output.RootElement;
                if (root.TryGetProperty("axes", out JsonElement axes))
                {
                    this.Axes = JsonSerializer.Deserialize<ShowDetailAxes[]>(axes.GetRawText(), JsonSerialization.CommonOptions);
                }

                if (root.TryGetProperty("dataLinkFormat", out JsonElement dataLinkFormat))
                {
                    this.DataLinkFormat = dataLinkFormat.GetString();
                }

                if (root.TryGetProperty("logId", out JsonElement logId))
                {
                    this.LogId = logId.ValueKind == JsonValueKind.String ? logId.GetString() : logId.GetRawText();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            this.WriteHeader(writer);
            if (this.Output != null)
            {
                writer.WriteStartElement(OutputElementName);
                writer.WriteCData(this.Output);
                writer.WriteEndElement();
            }
        }
    }
}
