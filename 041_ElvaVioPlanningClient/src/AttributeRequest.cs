using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// XML is written and read by hand through IXmlSerializable, so the XmlElement-style attributes
    /// on the base members do not apply to this class.
    /// </summary>
    [XmlRoot("call")]
    public class AttributeRequest : XmlRequest<AttributeResponse>, IXmlSerializable, IFilterableRequest
    {
        internal const string ApiName = "exportAttributes";
        /// <summary>
        /// Gets the name of the attribute to include the attribute IDs
        /// </summary>
        /// <value>
        /// The name of the attribute.
        /// </value>
        private const string AttributeIdsAttributeName = "attributeIDs";

        /// <summary>
        /// Gets the filtered IDs
        /// </summary>
        /// <value>
        /// The filtered IDs
        /// </value>
        public IEnumerable<string> FilteredIds
        {
            get { return this.filterIds; }
        }

        /// <summary>
        /// Filter for getting attributes that are linked to no
        /// attribute groups.
        /// </summary>
        public bool Uncategorized { get; set; }

        /// <summary>
        /// Hidden setting for performance optimization for user update.
        /// Display name lookup not needed.
        /// </summary>
        public bool IsInternalCallForDisplayName { get; set; }

        /// <summary>
        /// A HashSet means a repeated ID is sent only once. Its enumeration order, which decides
        /// the order of the joined list, is not guaranteed.
        /// </summary>
        private readonly HashSet<string> filterIds = new HashSet<string>();

        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void ApplyFilter(string id)
        {
            // Nothing stops a null id from being added here. Null or empty entries are filtered
            // only when reading.
            this.filterIds.Add(id);
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="ids">The identifiers.</param>
        public void ApplyFilter(IEnumerable<string> ids)
        {
            // Throws if ids is null.
            this.filterIds.UnionWith(ids);
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Read the header.
            this.ReadHeader(reader);

            // Only a single leading "include" element is read. Any other element after the header
            // is left unconsumed.
            if (reader.MoveToContent() == XmlNodeType.Element &&
                reader.LocalName == "include")
            {
                string include = reader.GetAttribute(AttributeIdsAttributeName);
                if (!string.IsNullOrEmpty(include))
                {
                    // Example: "1,,2," gives the IDs "1" and "2". Items are not trimmed, so "1, 2"
                    // gives "1" and " 2".
                    foreach (var item in include.Split(','))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            this.filterIds.Add(item);
                        }
                    }
                }

                this.Uncategorized = reader.GetAttributeValue("uncategorized", false);
                this.IsInternalCallForDisplayName = reader.GetAttributeValue("isInternalCallForDisplayName", false);

                // This moves past the include start tag. It assumes the element is empty, as
                // WriteXml produces it.
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Write the header.
            this.WriteHeader(writer);

            // The include element is written only when at least one filter is set, so an
            // unfiltered request carries just the header.
            if ((this.filterIds.Count > 0) || this.Uncategorized || this.IsInternalCallForDisplayName)
            {
                // XElement skips null content, so each attribute appears only when its condition
                // holds. The flags are written only as "true".
                writer.Write(
                    new XElement("include",
                        (this.filterIds.Count > 0) ? new XAttribute(AttributeIdsAttributeName, string.Join(",", this.filterIds)) : null,
                        this.Uncategorized ? new XAttribute("uncategorized", XmlConvert.ToString(this.Uncategorized)) : null,
                        this.IsInternalCallForDisplayName ? new XAttribute("isInternalCallForDisplayName", XmlConvert.ToString(this.IsInternalCallForDisplayName)) : null
                    )
                );
            }
        }

        #endregion //IXmlSerializable Members
    }
}
