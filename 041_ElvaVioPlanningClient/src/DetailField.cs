using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Detail field that belongs to the report's detail field container
    /// </summary>
    /// <remarks>
    /// This class is needed for the reason that we need to de-serialize the transport model with unified logic.
    /// This class should not be used except in transport model.
    /// </remarks>
    public class DetailField : IXmlSerializable
    {
        #region XML transport constant

        // these constants need to set to be identical with corresponding API response.
        private const string NameAttribute = "name";
        /// <summary>
        /// The id is carried in the "wid" attribute, not "id", so renaming this constant breaks
        /// parsing of existing replies.
        /// </summary>
        private const string IdAttribute = "wid";
        private const string UseDisplayNameAttribute = "useDisplayName";
        private const string EnableHyperlinkAttribute = "enableHyperlink";
        private const string SortDirectionAttribute = "sortDirection";

        #endregion

        /// <summary>
        /// Gets or sets the logic name of the field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the autoname of the field.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use display name or not in the report.
        /// </summary>
        public bool? UseDisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable hyperlink or not in the report.
        /// </summary>
        public bool? EnableHyperlink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating a sort direction (ascending, descending or natural) in the report.
        /// </summary>
        public string SortDirection { get; set; }

        #region IXmlSerializable

        /// <summary>
        /// XML schema. Left unimplemented.
        /// </summary>
        /// <returns><c>null</c> as there is no XML Schema.</returns>
        public  XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// De-serialize the <paramref name="reader"/> content into an instance of this class.
        /// </summary>
        /// <param name="reader">The XML reader data.</param>
        /// <exception cref="ArgumentNullException"><paramref name="reader">reader</paramref> is <c>null</c>.</exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            // ReadFrom consumes the whole element, which moves the reader past it as
            // IXmlSerializable requires. If the reader is not on an element, the cast yields null
            // and the next line throws.
            var element = XNode.ReadFrom(reader) as XElement;
            Name = element.GetAttributeValue(NameAttribute);
            Id = element.GetAttributeValue(IdAttribute);
            // A missing attribute gives null, not false. Null keeps "not specified" apart from an
            // explicit false, and WriteXml then leaves the attribute out.
            UseDisplayName = element.GetNullableAttributeValue<bool>(UseDisplayNameAttribute);
            EnableHyperlink = element.GetNullableAttributeValue<bool>(EnableHyperlinkAttribute);
            SortDirection = element.GetAttributeValue(SortDirectionAttribute);
        }

        /// <summary>
        /// Serialize the instance of this class object into the specified XML <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The XML writer object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer">writer</paramref> is <c>null</c>.</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Null entries are skipped by the writer, so the optional attributes are written only
            // when set. Name and Id are always written, and a null value for them throws in the
            // XAttribute constructor.
            writer.Write(
                new XAttribute(NameAttribute, Name),
                new XAttribute(IdAttribute, Id),
                UseDisplayName != null ? new XAttribute(UseDisplayNameAttribute, UseDisplayName) : null,
                EnableHyperlink != null ? new XAttribute(EnableHyperlinkAttribute, EnableHyperlink) : null,
                string.IsNullOrWhiteSpace(SortDirection) ? null : new XAttribute(SortDirectionAttribute, SortDirection));
        }

        #endregion
    }
}
