namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using System;
    using System.Xml;
    using System.Xml.Linq;

    public class PlanningInstancePropertyIdentity : Identity
    {
        /// <summary>
        /// The XML element name for a <see cref="PlanningInstancePropertyIdentity"/>.
        /// </summary>
        public const string XmlElementName = "propertyType";

        /// <summary>
        ///  The name of the Id attribute
        /// </summary>
        private const string IdAttributeName = "id";
        /// <summary>
        /// This single shared instance is used as the lookup key for effective dates; equality goes
        /// by PropertyType, so any new instance with the same type also matches.
        /// </summary>
        public static readonly PlanningInstancePropertyIdentity EffectiveDateIdentity = new PlanningInstancePropertyIdentity(InstancePropertyType.EffectiveDate);

        internal PlanningInstancePropertyIdentity(InstancePropertyType propertyType)
        {
            this.PropertyType = propertyType;
        }

        internal InstancePropertyType PropertyType { get; }

        /// <summary>Checks whether the specified <paramref name="other" /> object is equal to this identity.
        /// If the <paramref name="other" /> object is not a <see cref="PlanningInstancePropertyIdentity"/>, then the method returns false.
        /// Otherwise, the method compares the property types.</summary>
        /// <param name="other">Object to compare to this identity.</param>
        /// <returns><c>true</c> if the specified object is equal to this identity;
        /// otherwise, <c>false</c>.</returns>
        public override bool Equals(Identity other)
        {
            PlanningInstancePropertyIdentity otherPlanningInstancePropertyIdentity = other as PlanningInstancePropertyIdentity;

            return otherPlanningInstancePropertyIdentity != null && this.PropertyType == otherPlanningInstancePropertyIdentity.PropertyType; 
        }

        /// <summary>
        /// Converts the DataInstanceProvider to Xml.
        /// </summary>
        /// <returns>
        /// XML element.
        /// </returns>
        public override XElement ToXml()
        {
            // The property type is written as an invariant-culture integer and parsed back as an
            // enum in FromXml.
            return new XElement(XmlElementName, new XAttribute(IdAttributeName, XmlConvert.ToString((int)this.PropertyType)));
        }

        internal static PlanningInstancePropertyIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(XmlElementName);

            return new PlanningInstancePropertyIdentity(element.GetAttributeValue<InstancePropertyType>(IdAttributeName));
        }

        protected override int GetHashCodeInternal() => this.PropertyType.GetHashCode();
    }
}
