namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// View column.
    /// </summary>
    [XmlRoot("C")]
    public class ViewColumn : IXmlSerializable
    {
        /// <summary>
        /// Name of the root element.
        /// </summary>
        private const string RootElementName = "C";

        /// <summary>
        /// Name of the name attribute.
        /// </summary>
        private const string NameAttributeName = "Name";

        /// <summary>
        /// Name of the width attribute.
        /// </summary>
        private const string WidthAttributeName = "Width";

        /// <summary>
        /// Name of the editable attribute.
        /// </summary>
        private const string CanEditAttributeName = "CanEdit";

        /// <summary>
        /// Name of the type attribute.
        /// </summary>
        private const string TypeAttributeName = "Type";

        /// <summary>
        /// Bool column type.
        /// </summary>
        private const string BooleanColumnType = "Bool";

        /// <summary>
        /// Name of the visible attribute.
        /// </summary>
        private const string VisibleAttributeName = "Visible";

        /// <summary>
        /// Name of the isContra attribute.
        /// </summary>
        private const string ContraAttributeName = "isContraColumn";

        /// <summary>
        /// Gets the column name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public int? Width { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this column can be edited.
        /// </summary>
        public bool CanEdit { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this column is for shadow version.
        /// </summary>
        public bool IsShadowVersion { get; private set; }

        /// <summary>
        /// Gets the shadow version order.
        /// </summary>
        public int ShadowVersionOrder { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this column is for boolean variable.
        /// </summary>
        public bool IsBoolean { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a contra column.
        /// </summary>
        public bool IsContra { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a visible column.
        /// </summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Sets the IsContra value.
        /// This is required to handle cases where 
        /// we need to set this value when column name is not contra, 
        /// for instance formula column.
        /// </summary>
        /// <param name="isContra">True if this is a contra column. False otherwise.</param>
        public void SetIsContra(bool isContra)
        {
            this.IsContra = isContra;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColumn"/> class from the xml element.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// The <see cref="ViewColumn"/>.
        /// </returns>
        public static ViewColumn FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var viewColumn = new ViewColumn();

            InitializeFromXElement(viewColumn, element);

            return viewColumn;
        }

        /// <summary>
        /// This method always returns null.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the column view columns xml.
        /// </summary>
        /// <param name="reader">
        /// The xml reader.
        /// </param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var viewColumnElement = XNode.ReadFrom(reader) as XElement;
            // ReadFrom returns null when the reader is not on an element, and AssertName receives
            // that null.
            viewColumnElement.AssertName(RootElementName);

            InitializeFromXElement(this, viewColumnElement);
        }

        /// <summary>
        /// Writes the column view columns xml.
        /// </summary>
        /// <param name="writer">
        /// The xml writer.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Only name, width, edit flag and type are written; Visible and isContraColumn are
            // read but never written, so a copy through this writer returns them to their
            // defaults.
            writer.WriteAttributeString(NameAttributeName, this.Name);
            
            if (this.Width.HasValue)
            {
                writer.WriteAttributeString(WidthAttributeName, XmlConvert.ToString(this.Width.Value));
            }
            
            // CanEdit is written as 1 or 0; XmlConvert.ToBoolean on reading accepts both that and
            // true or false.
            writer.WriteAttributeString(CanEditAttributeName, XmlConvert.ToString(Convert.ToInt32(this.CanEdit)));

            // A non-boolean column writes no Type attribute, and reading treats a missing
            // attribute as false.
            if (this.IsBoolean)
            {
                writer.WriteAttributeString(TypeAttributeName, BooleanColumnType);
            }
        }

        /// <summary>
        /// Initializes a ViewColumn object from an XML element.
        /// </summary>
        /// <param name="viewColumn">
        /// The view column.
        /// </param>
        /// <param name="element">
        /// The element.
        /// </param>
        private static void InitializeFromXElement(ViewColumn viewColumn, XElement element)
        {
            viewColumn.Name = element.GetAttributeValue(NameAttributeName);

            var widthAttribute = element.Attribute(WidthAttributeName);
            if (widthAttribute != null)
            {
                viewColumn.Width = XmlConvert.ToInt32(widthAttribute.Value);
            }

            var canEditattribute = element.Attribute(CanEditAttributeName);
            if (canEditattribute != null)
            {
                viewColumn.CanEdit = XmlConvert.ToBoolean(canEditattribute.Value);
            }

            var typeAttribute = element.Attribute(TypeAttributeName);
            if (typeAttribute != null)
            {
                // Any other Type value, including one differing only by case from Bool, other than
                // Bool itself, leaves IsBoolean false; the match ignores case.
                viewColumn.IsBoolean = typeAttribute.Value.Equals(BooleanColumnType, StringComparison.OrdinalIgnoreCase);
            }

            // default value for visible is true
            viewColumn.IsVisible = true;
            var visibleAttribute = element.Attribute(VisibleAttributeName);
            if (visibleAttribute != null)
            {
                viewColumn.IsVisible = XmlConvert.ToBoolean(visibleAttribute.Value);
            }

            var contraAttribute = element.Attribute(ContraAttributeName);
            if (contraAttribute != null)
            {
                viewColumn.IsContra = XmlConvert.ToBoolean(contraAttribute.Value);
            }

            // A lowercase v followed, after the last v, by text that parses as an integer marks a
            // shadow-version column; for "Amountv2" the order is 2, while "overview" is an
            // ordinary column because "iew" is not a number.
            var shadowVersionIndex = viewColumn.Name.LastIndexOf("v", StringComparison.Ordinal);
            int shadowVersionOrder;
            if (shadowVersionIndex < 0
                || !int.TryParse(viewColumn.Name.Substring(shadowVersionIndex + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out shadowVersionOrder))
            {
                return;
            }

            // load shadow versions
            viewColumn.IsShadowVersion = true;
            viewColumn.ShadowVersionOrder = shadowVersionOrder;
        }
    }
}
