using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Request for fetching dimensions metadata.
    /// </summary>
    [XmlRoot("call")]
    public class DimensionRequest : XmlRequest<DimensionResponse>, IXmlSerializable, IFilterableRequest
    {
        #region Constants

        /// <summary>
        /// Must match the literal "dimensionIDs" that ReadXml uses.
        /// </summary>
        private const string DimensionIdsAttributeName = "dimensionIDs";

        private const string OptionsElementName = "options";

        private const string VersionIdAttributeName = "versionID";

        private const string IncludeAttributesAttributeName = "attributes";

        #endregion

        /// <summary>
        /// Like AttributeRequest, this class serializes itself by hand. The filter members mirror
        /// that class.
        /// </summary>
        internal const string ApiName = "exportDimensions";
        #region Filterable Request

        /// <summary>
        /// Get the filtered Ids.
        /// </summary>
        public IEnumerable<string> FilteredIds
        {
            get { return filterIds; }
        }

        /// <summary>
        /// Filter for getting dimensions that are linked to no
        /// attribute groups.
        /// </summary>
        public bool Uncategorized { get; set; }

        /// <summary>
        /// Hidden setting for performance optimization for user update.
        /// Display name lookup not needed.
        /// </summary>
        public bool IsInternalCallForDisplayName { get; set; }

        /// <summary>
        /// A set, so repeated IDs are sent only once. The order of the joined list is not
        /// guaranteed.
        /// </summary>
        private readonly HashSet<string> filterIds = new HashSet<string>();

        public void ApplyFilter(string id)
        {
            this.filterIds.Add(id);
        }

        public void ApplyFilter(IEnumerable<string> ids)
        {
            this.filterIds.UnionWith(ids);
        }

        #endregion //Filterable Request

        #region Attributes

        /// <summary>
        /// Gets or sets a value indicating whether attributes should be included.
        /// </summary>
        /// <value>
        /// <c>true</c> if attributes should be included; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeAttributes { get; set; } = true;

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        /// <value>
        /// The version id.
        /// </value>
        public string VersionId { get; set; } = "-1";

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>
        /// The options.
        /// </value>
        public DimensionOptions Options { get; set; }

        #endregion //Attributes

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionRequest"/> class.
        /// </summary>
        public DimensionRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionRequest"/> class.
        /// </summary>
        /// <param name="options">Options.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="options"/> is null (Nothing in Visual Basic).
        /// </exception>
        public DimensionRequest(DimensionOptions options)
        {
            // Only this constructor rejects null. The Options setter accepts null, which means no
            // options element is written.
            this.Options = options ?? throw new ArgumentNullException(OptionsElementName);
        }

        #endregion // Constructors

        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }

        #region IXmlSerializable Members

        ///<summary>
        /// Overrides the default XML schema definition by default.
        /// </summary>
        /// <returns>
        /// No schema is required for the <see cref="DimensionRequest"/>.
        /// Returns <c>null</c> (Nothing in Visual Basic).
        /// </returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Converts from xml.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Read the header.
            this.ReadHeader(reader);

            // The loop ends at the first non-element node, such as the call end tag, so elements
            // can come in any order.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "include":
                        // Include is written with versionID only when it differs from "-1", so "-1"
                        // stands for an absent attribute on read.
                        this.VersionId = reader.GetAttribute(VersionIdAttributeName) ?? "-1";
                        this.IncludeAttributes = reader.GetAttributeValue(IncludeAttributesAttributeName, true);
                        this.Uncategorized = reader.GetAttributeValue("uncategorized", false);
                        this.IsInternalCallForDisplayName = reader.GetAttributeValue("isInternalCallForDisplayName", false);

                        string include = reader.GetAttribute("dimensionIDs");
                        if (!string.IsNullOrEmpty(include))
                        {
                            foreach (var item in include.Split(','))
                            {
								if (!string.IsNullOrEmpty(item))
								{
									filterIds.Add(item);
								}
                            }
                        }

                        // This steps past the start tag, assuming an empty include element as
                        // written by WriteXml.
                        reader.Read();
                        break;

                    // DimensionOptions.ReadXml consumes the whole element, so no extra Read is
                    // needed here.
                    case OptionsElementName:
                        this.Options = new DimensionOptions();
                        this.Options.ReadXml(reader);
                        break;

                    default:
                        // Unknown elements are skipped whole, which keeps the loop moving forward.
                        reader.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Converts to XML.
        /// </summary>
        /// <param name="writer">Writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Write the header.
            this.WriteHeader(writer);

            // Include is emitted only when a value differs from its default: attributes false, any
            // filter, a real version, or either flag.
            if (!this.IncludeAttributes || (this.filterIds.Count > 0) || this.VersionId != "-1" || this.Uncategorized || this.IsInternalCallForDisplayName)
            {
                writer.Write(
                    new System.Xml.Linq.XElement(
                        "include",
                        (!this.IncludeAttributes) ? new System.Xml.Linq.XAttribute(DimensionRequest.IncludeAttributesAttributeName, XmlConvert.ToString(this.IncludeAttributes)) : null,
                        (filterIds.Count > 0) ? new XAttribute(DimensionIdsAttributeName, string.Join(",", filterIds)) : null,
                        (this.VersionId != "-1") ? new XAttribute(VersionIdAttributeName, this.VersionId) : null,
                        this.Uncategorized ? new XAttribute("uncategorized", XmlConvert.ToString(this.Uncategorized)) : null,
                        this.IsInternalCallForDisplayName ? new XAttribute("isInternalCallForDisplayName", XmlConvert.ToString(this.IsInternalCallForDisplayName)) : null
                    )
                );
            }

            // The wrapper element is written here because DimensionOptions.WriteXml writes
            // attributes only.
            if (this.Options != null)
            {
                writer.WriteStartElement(DimensionRequest.OptionsElementName);
                this.Options.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion //IXmlSerializable Members
    }
}
