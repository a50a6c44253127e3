namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Represents the identity of a data instance.
    /// </summary>
    public sealed class PlanningInstanceIdentity : Identity
    {
        /// <summary>The xml element name for a PlanningInstance.Identity.</summary>
        public const string XmlElementName = "instance";

        /// <summary>The code attribute name.</summary>
        private const string CodeAttributeName = "code";

        /// <summary>
        /// Gets the code for the instance.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningInstanceIdentity"/> class.
        /// </summary>
        /// <param name="code">The instance code.</param>
        /// <exception cref="System.ArgumentException">Thrown when code is null or empty.</exception>
        public PlanningInstanceIdentity(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                throw new ArgumentException("Value can't be null or empty.", CodeAttributeName);
            }

            this.Code = code;
        }

        /// <summary>Converts the object to XML.</summary>
        /// <returns>The XML element representing the object.</returns>
        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(CodeAttributeName, this.Code));
        }

        /// <summary>
        /// Returns true if this object is equal to the specified object.
        /// </summary>
        /// <param name="other">The object to compare against this object.</param>
        /// <returns>True if the specified object is equal to this object.</returns>
        public override bool Equals(Identity other) 
        {
            return this.Equals(other as PlanningInstanceIdentity);
        }

        /// <summary>
        /// Returns true if this object is equal to the specified object.
        /// </summary>
        /// <param name="other">The object to compare against this object.</param>
        /// <returns>True if the specified object is equal to this object.</returns>
        public bool Equals(PlanningInstanceIdentity other)
        {
            return other != null
                && this.Code == other.Code;
        }

        /// <summary>
        /// Gets the hash code for the instance, not taking into account the Parent.
        /// </summary>
        /// <returns>
        /// The hash code for the instance, not taking into account the Parent.
        /// </returns>
        protected override int GetHashCodeInternal()
        {
            // Ordinal hashing matches the ordinal == comparison used in Equals.
            return this.Code.GetHashCode(StringComparison.Ordinal);
        }

        internal static PlanningInstanceIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The code attribute is passed straight to the constructor, so a missing or empty code
            // throws ArgumentException.
            element.AssertName(XmlElementName);

            return new PlanningInstanceIdentity(element.GetAttributeValue(CodeAttributeName));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return this.Code;
        }
    }
}
