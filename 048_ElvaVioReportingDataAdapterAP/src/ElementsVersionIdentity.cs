/*
 * Identifies an elements version by one string id: equality and hashing both compare that id
 * ordinally, and the XML form writes it as the id attribute of an elementsVersion element.
 */
using ElvaVio.Common;
using System;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class ElementsVersionIdentity : Identity
    {
        public ElementsVersionIdentity(string elementVersionId)
        {
            Id = elementVersionId;
        }

        public string Id
        {
            get;
        }

        public override bool Equals(Identity other)
        {
            return other is ElementsVersionIdentity norEquals && string.Equals(this.Id, norEquals.Id, StringComparison.Ordinal);
        }

        protected override int GetHashCodeInternal()
        {
            // A null id hashes to 0.
            return this.Id?.GetHashCode(StringComparison.Ordinal) ?? 0;
        }

        public override XElement ToXml()
        {
            return new XElement("elementsVersion", new XAttribute("id", this.Id));
        }
    }
}
