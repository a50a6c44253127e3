using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Defines a label which references a <see cref="DataInstance"/> in an external
	/// <see cref="IReportDataContext"/>.
	/// </summary>
	public class InstanceLabelDefinition : LabelDefinition
	{
		/// <summary>
		/// These attribute names make up the persisted XML format. ReadXml and WriteXml must use
		/// the same names.
		/// </summary>
		private const string AdapterIdAttributeName = "adapterId";
		private const string IdAttributeName = "id";

		/// <summary>
		/// Gets the <see cref="LabelType"/> associated with this <see cref="LabelDefinition"/>
		/// </summary>
		/// <value>This instances <see cref="LabelType"/></value>
		public override LabelType LabelType
		{
			// The label type is fixed, and Equals relies on it to reject labels of any other kind.
			get { return LabelType.SingleInstance; }
		}

		/// <summary>
		/// The ID of the <see cref="IReportDataContext"/> from which this label gets its instance
		/// identifier.
		/// </summary>
		public int AdapterId { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="InstanceLabelDefinition"/> class.
		/// </summary>
		public InstanceLabelDefinition() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="InstanceLabelDefinition"/> class.
		/// </summary>
		/// <param name="id">The ID.</param>
        /// <param name="adapterId">The adapter ID.</param>
		public InstanceLabelDefinition(int id, int adapterId)
		{
			this.Id = id;
			this.AdapterId = adapterId;
		}

		/// <summary> 
		/// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/> to the class.  
		/// </summary> 
		/// <returns> 
		/// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
		/// </returns>
		public override XmlSchema GetSchema()
		{
			// Returning null follows the IXmlSerializable rule for GetSchema.
			return null;
		}

		/// <summary>
		/// Generates an object from its XML representation. 
		/// </summary>
		/// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
		public override void ReadXml(XmlReader reader)
		{
			GeneralUtility.CheckNotNull(reader, "reader");
			// XNode.ReadFrom takes the whole current node from the reader and moves the reader
			// past it.
			XElement element = XNode.ReadFrom(reader) as XElement;
			// A reader positioned on anything other than an element, such as text or a comment, is
			// rejected.
			if (element == null) throw new XmlFormatException("Expected element wasn't found.");

			// Both attributes are read as int. Their absence or parse behaviour depends on
			// GetAttributeValue.
			this.AdapterId = element.GetAttributeValue<int>(AdapterIdAttributeName);
			this.Id = element.GetAttributeValue<int>(IdAttributeName);
		}

		/// <summary>
		/// Converts an object into its XML representation. 
		/// </summary>
		/// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
		public override void WriteXml(XmlWriter writer)
		{
			GeneralUtility.CheckNotNull(writer, "writer");
			// Invariant culture keeps the text the same on every locale, so ReadXml can parse it
			// back. For example, 1234 is written as "1234".
			writer.WriteAttributeString(AdapterIdAttributeName, this.AdapterId.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString(IdAttributeName, this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <inheritdoc />
		public override bool Equals(LabelDefinition other)
		{
			// The ?. operator lets a null argument compare unequal instead of throwing.
			if (LabelType != other?.LabelType) return false;
			InstanceLabelDefinition that = other as InstanceLabelDefinition;
			if (that == null) return false;
			return AdapterId == that.AdapterId && Id == that.Id;
		}

		/// <summary>
		/// Returns a hash code.
		/// </summary>
		/// <returns>The hash code.</returns>
		protected override int GetHashCodeInternal()
		{
			// The hash uses the same two fields as Equals, so labels that are equal also have
			// equal hashes.
			return GeneralUtility.CombineHashCodes(AdapterId, Id);
		}
	}
}
