using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Label definition for report element (e.g. account, version).
    /// </summary>
    public class ReportElementLabelDefinition : LabelDefinition
    {
        /// <summary>
        /// Name of the XML element used to serialize instances of this class.
        /// </summary>
        public const string XmlElementName = "LabelDefinition";

        /// <summary>
        /// Attribute and element names form the persisted XML format; renaming them makes earlier
        /// saved definitions unreadable.
        /// </summary>
        private const string AdapterIdAttributeName = "adapterId";
        private const string IdAttributeName = "id";
        private const string TypeIdentityElementName = "typeId";

        /// <inheritdoc />
        public override LabelType LabelType
        {
            get { return LabelType.Element; }
        }

        /// <summary>
        /// Gets or sets identifier of the data adapter originating the element.
        /// </summary>
        public int AdapterId { get; set; }

        /// <summary>
        /// Gets or sets type of the element.
        /// </summary>
        public EntityIdentity ElementTypeId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementLabelDefinition"/> class.
        /// Required for deserializing instances using <see cref="IXmlSerializable"/>.
        /// </summary>
        public ReportElementLabelDefinition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementLabelDefinition"/> class.
        /// </summary>
        /// <param name="id">Identifier of the element.</param>
        /// <param name="adapterId">Unique identifier of the data adapter where the element originates.</param>
        /// <param name="elementTypeIdentity">Type of the element.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="elementTypeIdentity"/> is a <c>null</c> reference.
        /// </exception>
        public ReportElementLabelDefinition(int id, int adapterId, EntityIdentity elementTypeIdentity)
        {
            if (elementTypeIdentity == null)
            {
                throw new ArgumentNullException("elementTypeIdentity");
            }

            this.Id = id;
            this.AdapterId = adapterId;
            this.ElementTypeId = elementTypeIdentity;
        }

        #region IXmlSerializable implementation

        /// <inheritdoc />
        public override XmlSchema GetSchema()
        {
            return null;
        }

        /// <inheritdoc />
        public override void ReadXml(XmlReader reader)
        {
            GeneralUtility.CheckNotNull(reader, "reader");

            // ReadFrom consumes the whole element and moves the reader past it, which the XML
            // serialization contract expects from ReadXml.
            XElement element = XElement.ReadFrom(reader) as XElement;
            if (element == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            // The adapter id must be read first because it selects how the type identity below is
            // created.
            this.AdapterId = element.GetAttributeValue<int>(AdapterIdAttributeName);
            this.Id = element.GetAttributeValue<int>(IdAttributeName);

            XElement typeIdContainer = element.GetElement(TypeIdentityElementName);
            // An empty typeId container leaves ElementTypeId unchanged, matching WriteXml, which
            // writes no container when the type is null.
            XElement typeIdEntityNode = typeIdContainer.Elements().FirstOrDefault();
            if (typeIdEntityNode != null)
            {
                ElementTypeId = (EntityIdentity)DataAdapterDefinitionProvider.Instance
                    .CreateIdentity(this.AdapterId, typeIdEntityNode);
            }
        }

        /// <inheritdoc />
        public override void WriteXml(XmlWriter writer)
        {
            GeneralUtility.CheckNotNull(writer, "writer");

            // Invariant culture keeps the numbers readable no matter what culture the reading
            // machine uses.
            writer.WriteAttributeString(AdapterIdAttributeName, this.AdapterId.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(IdAttributeName, this.Id.ToString(CultureInfo.InvariantCulture));

            if (this.ElementTypeId != null)
            {
                writer.WriteStartElement(TypeIdentityElementName);
                this.ElementTypeId.ToXml().WriteTo(writer);
                writer.WriteEndElement();
            }
        }

        /// <inheritdoc />
        public override bool Equals(LabelDefinition other)
        {
            // Also covers a null argument: a null other has a null LabelType, which never equals
            // Element, so no exception is thrown.
            if (LabelType != other?.LabelType)
            {
                return false;
            }

            var that = other as ReportElementLabelDefinition;
            if (that == null)
            {
                return false;
            }

            // The type ids are compared with ==, so the result depends on how EntityIdentity
            // defines that operator.
            return this.AdapterId == that.AdapterId &&
                this.ElementTypeId == that.ElementTypeId &&
                this.Id == that.Id;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            // Hashes the same three fields that Equals compares, so equal definitions get equal
            // hash codes.
            return GeneralUtility.CombineHashCodes(new object[]
            {
                this.AdapterId,
                this.ElementTypeId,
                this.Id
            });
        }

        #endregion // IXmlSerializable implementation
    }
}
