/*
 * Identifies a document container by a single integer. Equality and hashing use only that integer,
 * so two instances built from the same number are interchangeable as keys. The identity can be
 * written as an XML element with the number as an attribute, or as a culture-independent string.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    [DebuggerDisplay("{documentContainerId}")]
    [SuppressMessage("Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes", Justification = "Approved Legacy Code")]
    [SuppressMessage("Microsoft.Usage", "CA2218:OverrideGetHashCodeOnOverridingEquals", Justification = "Approved Identity Equatable based on resourceIdentifier")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Approved Legacy Code")]
    public class DocumentContainerIdentity : Identity
    {
        private const string XmlElementName = "documentContainerIdentity";

        private const string CodeAttributeName = "id";

        private readonly int documentContainerId;

        public DocumentContainerIdentity(int documentContainerId)
        {
            this.documentContainerId = documentContainerId;
        }

        public override bool Equals(Identity other)
        {
            // The cast yields null for any other Identity subclass, so those never compare equal
            // even with the same number.
            DocumentContainerIdentity id = other as DocumentContainerIdentity;

            if (other is null || id is null)
            {
                return false;
            }

            return id.documentContainerId.Equals(this.documentContainerId);
        }

        public override XElement ToXml()
        {
            // For example, id 42 gives <documentContainerIdentity id="42" />.
            return new XElement(DocumentContainerIdentity.XmlElementName, new XAttribute(DocumentContainerIdentity.CodeAttributeName, this.documentContainerId));
        }

        protected override int GetHashCodeInternal()
        {
            // This uses the same integer that Equals compares, so equal identities hash alike.
            return this.documentContainerId.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture keeps the text identical on every machine, e.g. -5 always
            // becomes "-5".
            return this.documentContainerId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
