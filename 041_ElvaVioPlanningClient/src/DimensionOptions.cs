using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents additional options for retrieving dimension metadata.
    /// </summary>
    public sealed class DimensionOptions : IXmlSerializable
    {
        #region Constants

        /// <summary>
        /// This name must match DimensionRequest.OptionsElementName, because the request writes the
        /// wrapper element and this class reads it.
        /// </summary>
        private const string DimensionOptionsElementName = "options";

        private const string DimensionIdAttributeName = "dimensionId";

        private const string IncludeFilterAttributeName = "includeFilter";

        private const string SheetIdAttributeName = "sheetId";

        private const string LinkedAttributeIdsAttributeName = "linkedAttributeIds";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionOptions"/> class.
        /// </summary>
        public DimensionOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionOptions"/> class.
        /// </summary>
        /// <param name="linkedAttributeIds">Linked attribute IDs.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="linkedAttributeIds"/> is null (Nothing in Visual Basic).
        /// </exception>
        public DimensionOptions(ICollection<int> linkedAttributeIds)
        {
            // The constant is passed as the parameter name, so the exception reports
            // "linkedAttributeIds", not the actual argument name.
            this.LinkedAttributeIds = linkedAttributeIds ?? throw new ArgumentNullException(DimensionOptions.LinkedAttributeIdsAttributeName);
        }

        #endregion // Constructors

        #region Attributes

        /// <summary>
        /// Gets or sets the target dimension ID.
        /// </summary>
        /// <value>
        /// The target dimension ID.
        /// </value>
        public int? DimensionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether dimension filter needs to be included.
        /// </summary>
        /// <value>
        /// <c>true</c> if include filter is provided for dimension; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating target sheet ID.
        /// </summary>
        /// <value>
        /// The target sheet ID.
        /// </value>
        public int? SheetId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating IDs of linked attributes.
        /// </summary>
        /// <value>
        /// Linked attributes.
        /// </value>
        public ICollection<int> LinkedAttributeIds { get; private set; }

        #endregion // Attributes

        #region IXmlSerializable Members

        /// <summary>
        /// Overrides the default XML schema definition by default.
        /// </summary>
        /// <returns>
        /// No schema is required for the <see cref="DimensionRequest" />.
        /// Returns <c>null</c> (Nothing in Visual Basic).
        /// </returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Converts from XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // ReadFrom consumes the whole element and leaves the reader after it, so
            // DimensionRequest's read loop can go on to the next sibling.
            var element = System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement;
            if (element == null)
            {
                // If the reader is not on an element, the reader may not have been advanced.
                return;
            }

            // AssertName checks that the element is "options".
            element.AssertName(DimensionOptions.DimensionOptionsElementName);

            this.DimensionId = element.GetNullableAttributeValue<int>(DimensionOptions.DimensionIdAttributeName);
            this.SheetId = element.GetNullableAttributeValue<int>(DimensionOptions.SheetIdAttributeName);
            this.IncludeFilter = element.GetAttributeValue(DimensionOptions.IncludeFilterAttributeName, false);

            // Without the attribute, LinkedAttributeIds keeps whatever value it had, which is null
            // after the parameterless constructor.
            var linkedAttributeIds = element.GetAttributeValue(DimensionOptions.LinkedAttributeIdsAttributeName, default(string))?.Split(',');
            if (linkedAttributeIds != null && linkedAttributeIds.Length == 1 && linkedAttributeIds[0].Length == 0)
            {
                // An empty attribute stands for an empty collection.
                this.LinkedAttributeIds = new System.Collections.ObjectModel.Collection<int>();
            }
            else if (!linkedAttributeIds.IsNullOrEmpty())
            {
                // The writer joins with ", ". For example, "1, 2" splits to "1" and " 2", and
                // int.Parse accepts the leading space. An empty item such as "1,,2" makes
                // int.Parse throw FormatException.
                this.LinkedAttributeIds = new System.Collections.ObjectModel.Collection<int>(Array.ConvertAll(linkedAttributeIds, int.Parse));
            }
        }

        /// <summary>
        /// Converts to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (this.DimensionId != null)
            {
                // XmlConvert gives culture-invariant digits, so the number reads back the same
                // under any locale.
                writer.WriteAttributeString(DimensionOptions.DimensionIdAttributeName, XmlConvert.ToString(this.DimensionId.Value));
            }

            if (this.SheetId != null)
            {
                writer.WriteAttributeString(DimensionOptions.SheetIdAttributeName, XmlConvert.ToString(this.SheetId.Value));
            }

            if (this.IncludeFilter)
            {
                // Written as "1", while the reader accepts any XML boolean form. When false, the
                // attribute is omitted.
                writer.WriteAttributeString(DimensionOptions.IncludeFilterAttributeName, "1");
            }

            // An empty collection still writes linkedAttributeIds="", and on read that becomes
            // an empty collection.
            if (this.LinkedAttributeIds != null)
            {
                var value = string.Join<int>(", ", this.LinkedAttributeIds);
                writer.WriteAttributeString(DimensionOptions.LinkedAttributeIdsAttributeName, value);
            }
        }

        #endregion //IXmlSerializable Members
    }
}
