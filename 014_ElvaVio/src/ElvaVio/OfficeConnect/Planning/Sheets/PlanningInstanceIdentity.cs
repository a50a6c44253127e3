/*
 * Identifies a planning instance by a non-empty code, written out as an instance element with a
 * code attribute and compared ordinally, so equality and hashing agree.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// Identifies a planning instance by its code.
    /// </summary>
    public sealed class PlanningInstanceIdentity : Identity
    {
        private const string XmlElementName = "instance";
        private const string CodeAttributeName = "code";

        public string Code { get; }

        public PlanningInstanceIdentity(string code)
        {
            // Refusing null here also keeps the ordinal hash from failing on a null code.
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(code));
            }

            this.Code = code;
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(CodeAttributeName, this.Code));
        }

        public override bool Equals(Identity other)
        {
            // An identity of another type is never equal, and "A1" differs from "a1".
            return other is PlanningInstanceIdentity identity
                && string.Equals(this.Code, identity.Code, StringComparison.Ordinal);
        }

        protected override int GetHashCodeInternal()
        {
            return StringComparer.Ordinal.GetHashCode(this.Code);
        }
    }
}
