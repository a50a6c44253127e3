using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Asks for the detail rows behind a cell, or cancels such a query. The query (data source,
    /// fields and axes) travels as JSON in the requestJSON element of the call. Each query carries
    /// a cancel header whose value a cancel request repeats so that the server can find the query;
    /// the reply to a cancel is a JSON object whose success flag says whether the query was
    /// cancelled.
    /// </summary>
    [XmlRoot("call")]
    public class ShowDetailRequest : XmlRequest<ShowDetailResponse>, IXmlSerializable
    {
        /// <summary>
        /// The header that carries the id of the query.
        /// </summary>
        public const string CancelHeaderName = "X-Cancel-Id";

        internal const string ApiName = "showDetail";
        internal const string CancelApiName = "cancelShowDetail";
        private const string RequestJsonElementName = "requestJSON";

        private static readonly JsonSerializerOptions cancelOptions = new JsonSerializerOptions(JsonSerialization.CommonOptions)
        {
            Converters = { new ShowDetailCancelResponseConverter() }
        };

        /// <summary>
        /// Creates a query with a new cancel id.
        /// </summary>
        public ShowDetailRequest()
            : this(false, Guid.NewGuid().ToString())
        {
        }

        /// <summary>
        /// Creates a query, or, when <paramref name="isCancel"/> is true, the cancel of the query
        /// with the given cancel id.
        /// </summary>
        public ShowDetailRequest(bool isCancel, string cancelHeaderValue)
        {
            if (string.IsNullOrEmpty(cancelHeaderValue))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(cancelHeaderValue));
            }

            this.IsCancel = isCancel;
            this.CancelHeaderValue = cancelHeaderValue;
            this.ClientCustomHeaders.Add(CancelHeaderName, cancelHeaderValue);
        }

        protected override string InternalMethodName => this.IsCancel ? CancelApiName : ApiName;

        /// <summary>
        /// A detail query can read many rows.
        /// </summary>
        [XmlIgnore]
        public override bool IsPotentiallyLongRunning => !this.IsCancel;

        /// <summary>
        /// Gets whether this request cancels the query named by <see cref="CancelHeaderValue"/>.
        /// </summary>
        [XmlIgnore]
        public bool IsCancel { get; }

        /// <summary>
        /// Gets the id of the query, sent in the cancel header.
        /// </summary>
        [XmlIgnore]
        public string CancelHeaderValue { get; }

        [XmlIgnore]
        [JsonPropertyName("dataSource")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ShowDetailDataSource DataSource { get; set; }

        /// <summary>
        /// Gets the fields of the query: each name maps to the expression that computes it.
        /// </summary>
        [XmlIgnore]
        [JsonPropertyName("fields")]
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        [XmlIgnore]
        [JsonPropertyName("axes")]
        public Collection<ShowDetailRequestAxis> Axes { get; } = new Collection<ShowDetailRequestAxis>();

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            this.ReadHeader(reader);
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(RequestJsonElementName, StringComparison.Ordinal))
            {
                using (JsonDocument query = JsonDocument.Parse(reader.ReadElementContentAsString()))
                {
                    JsonElement root = query.RootElement;
                    if (root.TryGetProperty("dataSource", out JsonElement dataSource))
                    {
                        this.DataSource = JsonSerializer.Deserialize<ShowDetailDataSource>(dataSource.GetRawText(), JsonSerialization.CommonOptions);
                    }

                    if (root.TryGetProperty("fields", out JsonElement fields))
                    {
                        foreach (JsonProperty field in fields.EnumerateObject())
                        {
                            this.Fields[field.Name] = field.Value.GetString();
                        }
                    }

                    if (root.TryGetProperty("axes", out JsonElement axes))
                    {
                        foreach (JsonElement axis in axes.EnumerateArray())
                        {
                            this.Axes.Add(JsonSerializer.Deserialize<ShowDetailRequestAxis>(axis.GetRawText(), JsonSerialization.CommonOptions));
                        }
                    }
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

            // A cancel names its query by the cancel header alone.
            if (this.IsCancel)
            {
                return;
            }

            var query = new Dictionary<string, object>
            {
                { "dataSource", this.DataSource },
                { "fields", this.Fields },
                { "axes", this.Axes },
            };
            writer.WriteStartElement(RequestJsonElementName);
            writer.WriteCData(JsonSerializer.Serialize(query, JsonSerialization.CommonOptions));
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reply to a query is XML; the reply to a cancel is JSON.
        /// </summary>
        protected override Task<ShowDetailResponse> DeserializeResponseAsync(Stream stream, CancellationToken cancellationToken)
        {
            if (!this.IsCancel)
            {
                return base.DeserializeResponseAsync(stream, cancellationToken);
            }

            return JsonSerializer.DeserializeAsync<ShowDetailResponse>(stream, cancelOptions, cancellationToken).AsTask();
        }
    }
}
