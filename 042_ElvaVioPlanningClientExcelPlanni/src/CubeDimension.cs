namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents a cube dimension.
    /// </summary>
    public sealed class CubeDimension : IXmlSerializable
    {
        /// <summary>
        /// CubeDimensions writes each dimension as an element with this same name, and ReadXml
        /// checks for it.
        /// </summary>
        private const string RootElementName = "cube-dim";

        private const string IdAttributeName = "id";
        private const string NameAttributeName = "name";
        private const string CodeAttributeName = "code";
        private const string EditableAttributeName = "editable";
        private const string SelectedValueIdAttribute = "sel-dv-id";
        private const string IsAttributeAttributeName = "isAttribute";
        private const string TipAttributeName = "tip";
        private const string CubeDimensionValuesCollectionName = "cube-vals";
        private const string CubeDimensionValueElementName = "v";
        private const string TagTypeAttributeName = "atbType";
        private const string ParentIdAttributeName = "parentId";

        /// <summary>
        /// Gets the cube dimension identifier. 
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the type of the account dimenion.
        /// </summary>
        public int TagType { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is editable.
        /// </summary>
        public bool IsEditable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is attribute.
        /// </summary>
        public bool IsAttribute { get; private set; }

        /// <summary>
        /// Gets the tip.
        /// </summary>
        public string Tip { get; private set; }

        /// <summary>
        /// Gets the cube dimension values.
        /// </summary>
        public Collection<CubeDimensionValue> CubeDimensionValues { get; } = new Collection<CubeDimensionValue>();

        /// <summary>
        /// Gets or sets the selected value identifier.
        /// </summary>
        /// <value>The selected value identifier.</value>
        public string SelectedValueId { get; private set; }

        /// <summary>
        /// Gets or sets the identifier of the parent of the current dimension value.
        /// Value of 0 indicates there is no parent.
        /// </summary>
        public int ParentId { get; private set; }

        /// <summary>
        /// Left empty so that FromXElement can fill every property from XML.
        /// </summary>
        internal CubeDimension()
        {
        }

        /// <summary>
        /// Constructs the CubeDimension.
        /// </summary>
        /// <param name="id">The cube dimension identifier.</param>
        /// <param name="selectedValueId">The selected value identifier.</param>
        public CubeDimension(int id, string selectedValueId)
        {
            Id = id;
            SelectedValueId = selectedValueId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimension" /> class.
        /// </summary>
        /// <param name="id">The cube dimension identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="code">The code.</param>
        /// <param name="tip">The tip.</param>
        public CubeDimension(int id, string name, string code, string tip)
        {
            // Name, code and tip are all required. The exception's parameter name comes from the
            // matching XML attribute constant, which is spelled the same as the parameter.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", NameAttributeName);
            }

            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException("Value can't be null or empty.", CodeAttributeName);
            }

            if (string.IsNullOrEmpty(tip))
            {
                throw new ArgumentException("Value can't be null or empty.", TipAttributeName);
            }

            Id = id;
            Name = name;
            Code = code;
            Tip = tip;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimension" /> class.
        /// </summary>
        /// <param name="id">The cube dimension identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="code">The code.</param>
        /// <param name="tip">The tip.</param>
        /// <param name="isEditable">if set to <c>true</c> [is editable].</param>
        public CubeDimension(int id, string name, string code, string tip, bool isEditable) : this(id, name, code, tip)
        {
            IsEditable = isEditable;
        }

        /// <summary>
        /// Gets the dimension type.
        /// </summary>
        public CubeDimensionType CubeDimensionType => (CubeDimensionType)Id;

        /// <summary>
        /// Gets the type of the account dimenion on client side.
        /// </summary>
        public CubeDimensionAttributeType AttributeType => (CubeDimensionAttributeType)TagType;

        #region IXmlSerializable implementation

        /// <summary>
        /// This method is reserved and should not be used.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Initializes new instance of the <see cref="CubeDimension"/> from the specified <see cref="XElement"/>.
        /// </summary>
        public static CubeDimension FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var cubeDimension = new CubeDimension();
            InitializeFromXElement(cubeDimension, element);
            return cubeDimension;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var element = XNode.ReadFrom(reader) as XElement;
            XmlExtensions.AssertName(element, RootElementName);
            InitializeFromXElement(this, element);
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Optional attributes are written only when they differ from what
            // InitializeFromXElement assumes for a missing one: editable defaults to true,
            // isAttribute to false, parentId to 0 and the strings to null. A round trip therefore
            // keeps these values while the XML stays short.
            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(Id));

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WriteAttributeString(NameAttributeName, Name);
            }

            if (!string.IsNullOrEmpty(Code))
            {
                writer.WriteAttributeString(CodeAttributeName, Code);
            }

            // "false" is written only for a non-editable dimension, because a missing attribute
            // reads back as editable.
            if (!IsEditable)
            {
                writer.WriteAttributeString(EditableAttributeName, "false");
            }

            if (IsAttribute)
            {
                writer.WriteAttributeString(IsAttributeAttributeName, "true");
            }

            if (!string.IsNullOrEmpty(SelectedValueId))
            {
                writer.WriteAttributeString(SelectedValueIdAttribute, SelectedValueId);
            }

            if (ParentId != 0)
            {
                writer.WriteAttributeString(ParentIdAttributeName, XmlConvert.ToString(ParentId));
            }

            if (!string.IsNullOrEmpty(Tip))
            {
                writer.WriteAttributeString(TipAttributeName, Tip);
            }

            // Values are nested in a single cube-vals element, each as a v element. The wrapper is
            // omitted when there are no values.
            if (CubeDimensionValues.Any())
            {
                writer.WriteStartElement(CubeDimensionValuesCollectionName);
                foreach (var item in CubeDimensionValues)
                {
                    writer.WriteStartElement(CubeDimensionValueElementName);
                    item.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
        #endregion // IXmlSerializable implementation

        #region Private Methods

        /// <summary>
        /// Initializes the specified cube dimension from <see cref="XElement"/>.
        /// </summary>
        private static void InitializeFromXElement(CubeDimension dimensionValue, XElement element)
        {
            dimensionValue.Id = element.GetAttributeValue<int>(IdAttributeName);
            dimensionValue.Name = element.Attribute(NameAttributeName)?.Value;
            dimensionValue.Tip = element.Attribute(TipAttributeName)?.Value;
            dimensionValue.Code = element.Attribute(CodeAttributeName)?.Value;
            dimensionValue.IsEditable = element.GetAttributeValue(EditableAttributeName, true);
            dimensionValue.IsAttribute = element.GetAttributeValue(IsAttributeAttributeName, false);
            dimensionValue.TagType = element.GetAttributeValue(TagTypeAttributeName, 0);
            dimensionValue.SelectedValueId = element.Attribute(SelectedValueIdAttribute)?.Value;
            // Values are appended to the existing collection, which is never cleared here. Reading
            // into an instance that already holds values keeps the old ones as well.
            dimensionValue.ParentId = element.GetAttributeValue(ParentIdAttributeName, 0);
            var valuesElement = element.Element(CubeDimensionValuesCollectionName);
            if (valuesElement != null)
            {
                // Each v element is parsed by CubeDimensionValue.FromXElement, which also reads
                // its nested values.
                foreach (var c in valuesElement.Elements(CubeDimensionValueElementName).Select(CubeDimensionValue.FromXElement))
                {
                    dimensionValue.CubeDimensionValues.Add(c);
                }
            }
        }

        public override int GetHashCode()
        {
            // Only Id, TagType and Code feed the hash.
            return GeneralUtility.CombineHashCodes(Id, TagType, Code);
        }

        public override bool Equals(object obj)
        {
            var other = obj as CubeDimension;
            // Name is compared exactly, while Code, Tip and SelectedValueId treat null and empty
            // as equal. ParentId and the values are not compared.
            return other != null
                   && Id == other.Id
                   && TagType == other.TagType
                   && string.Equals(Name, other.Name, StringComparison.Ordinal)
                   && (string.IsNullOrEmpty(Code) && string.IsNullOrEmpty(other.Code) || string.Equals(Code, other.Code, StringComparison.Ordinal))
                   && IsEditable == other.IsEditable
                   && IsAttribute == other.IsAttribute
                   && (string.IsNullOrEmpty(Tip) && string.IsNullOrEmpty(other.Tip) || string.Equals(Tip, other.Tip, StringComparison.Ordinal))
                   && (string.IsNullOrEmpty(SelectedValueId) && string.IsNullOrEmpty(other.SelectedValueId) || string.Equals(SelectedValueId, other.SelectedValueId, StringComparison.Ordinal));
        }
        #endregion // Private Methods
    }
}
