using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Represents the value of a Plan's ID, Name and Currency Code
    /// </summary>
    public class PlanValue : IXmlSerializable
    {
        private const string RootElementName = "plan";

        private const string IdAttributeName = "id";
        private const string NameAttributeName = "name";
        private const string CurrencyCodeAttributeName = "currency-code";
        private const string CurrencyPrecisionAttributeName = "currency-precision";

        private const string PlanElementName = "plan";

        /// <summary>
        /// Gets the Plan's ID
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the Plan's Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the Plan's Currency Code
        /// </summary>
        public string CurrencyCode { get; private set; }

        /// <summary>
        /// Gets the Currency Precision
        /// </summary>
        public int CurrencyPrecision { get; private set; }

        /// <summary>
        /// Gets the collection of child plans
        /// </summary>
        public Collection<PlanValue> Plans { get; } = new Collection<PlanValue>();

        /// <summary>
        /// Returns the Schema of the Version object
        /// </summary>
        /// <returns>Null as there is no XML schema</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Converts the XElement to an ExcelPlanningPlan
        /// </summary>
        /// <param name="element">XElement to convert</param>
        /// <returns>An ExcelPlanningPlan</returns>
        public static PlanValue FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var planValue = new PlanValue();
            InitializeFromXElement(planValue, element);

            return planValue;
        }

        /// <summary>
        /// Reads from Xml to create a Plan
        /// </summary>
        /// <param name="reader">The Xml Stream</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // ReadFrom consumes the whole plan element, children included, so the reader ends up
            // after it.
            var xElement = XNode.ReadFrom(reader) as XElement;
            // Checks that the element consumed above is named plan.
            xElement.AssertName(PlanValue.RootElementName);
            InitializeFromXElement(this, xElement);
        }

        /// <summary>
        /// Writes the Plan to the Xml Stream
        /// </summary>
        /// <param name="writer">The Stream to write to</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
            writer.WriteAttributeString(NameAttributeName, this.Name);
            writer.WriteAttributeString(CurrencyCodeAttributeName, this.CurrencyCode);
            writer.WriteAttributeString(CurrencyPrecisionAttributeName, XmlConvert.ToString(CurrencyPrecision));

            if (this.Plans.Count > 0)
            {
                foreach (var plan in this.Plans)
                {
                    // Each child opens its own element because its WriteXml writes only attributes
                    // and children.
                    writer.WriteStartElement(PlanValue.PlanElementName);
                    plan.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        private static void InitializeFromXElement(PlanValue planValue, XElement element)
        {
            planValue.Id = element.GetAttributeValue<int>(IdAttributeName);
            planValue.Name = element.GetAttributeValue(NameAttributeName);
            planValue.CurrencyCode = element.GetAttributeValue(CurrencyCodeAttributeName);
            // An absent currency-precision reads as 0.
            planValue.CurrencyPrecision = element.GetAttributeValue(CurrencyPrecisionAttributeName, 0);

            foreach (var itemElement in element.Elements(PlanElementName))
            {
                planValue.Plans.Add(PlanValue.FromXElement(itemElement));
            }
        }
    }
}
