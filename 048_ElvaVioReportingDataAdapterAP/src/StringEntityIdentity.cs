/*
 * Holds an identity keyed by a string id and compares ids without regard to case. It writes and
 * reads itself as a stringEntity XML element with an id attribute.
 */
using ElvaVio.Common;
using System.Diagnostics;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    [DebuggerDisplay("{Id}")]
    public class StringEntityIdentity : EntityIdentity
    {
        #region Constants

        public const string XmlElementName = "stringEntity";

        private const string IdAttributeName = "id";

        #endregion

        public string Id { get; }

        public StringEntityIdentity(string id)
        {
            // A null id throws, and the exception names the attribute, "id".
            Id = id ?? throw new System.ArgumentNullException(IdAttributeName);
        }

        public override bool Equals(Identity other)
        {
            var entityIdentity = other as StringEntityIdentity;
            // Ordinal comparison that ignores case, so "Abc" equals "ABC". An identity of any
            // other type is never equal.
            return entityIdentity != null && Id.Equals(entityIdentity.Id, System.StringComparison.OrdinalIgnoreCase);
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(IdAttributeName, Id));
        }

        internal static StringEntityIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            // Checks that the element is named stringEntity before its id attribute is read.
            element.AssertName(XmlElementName);
            return new StringEntityIdentity(element.GetAttributeValue(IdAttributeName));
        }

        #region Overrides of Identity

        protected override int GetHashCodeInternal()
        {
            // This hash ignores case, as Equals does, so equal identities such as
            // "Abc" and "ABC" hash alike.
            return Id.GetHashCode(System.StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
