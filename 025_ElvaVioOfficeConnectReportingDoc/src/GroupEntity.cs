using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The primary entity of a report group: an entity identity together with the data adapter and
    /// the instance it comes from. Two group entities are equal when all three are equal.
    /// </summary>
    public sealed class GroupEntity : IEquatable<GroupEntity>, IDeepCloneable<GroupEntity>
    {
        private const string ElementName = "entity";
        private const string AdapterIdAttributeName = "adapterId";
        private const string InstanceElementName = "instance";
        private const string IdentityElementName = "identity";

        public GroupEntity(int adapterId, Identity instanceIdentity, EntityIdentity identity)
        {
            this.AdapterId = adapterId;
            this.InstanceIdentity = instanceIdentity;
            this.Identity = identity ?? throw new ArgumentNullException(nameof(identity));
        }

        /// <summary>
        /// Gets the id of the data adapter of the entity.
        /// </summary>
        public int AdapterId { get; }

        /// <summary>
        /// Gets the identity of the data instance of the entity.
        /// </summary>
        public Identity InstanceIdentity { get; }

        /// <summary>
        /// Gets the entity identity.
        /// </summary>
        public EntityIdentity Identity { get; }

        /// <summary>
        /// Writes the "entity" element that <see cref="FromXml"/> reads.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement(ElementName,
                new XAttribute(AdapterIdAttributeName, XmlConvert.ToString(this.AdapterId)),
                this.InstanceIdentity == null ? null : new XElement(InstanceElementName, this.InstanceIdentity.ToXml()),
                new XElement(IdentityElementName, this.Identity.ToXml()));
        }

        /// <summary>
        /// Reads an "entity" element written by <see cref="ToXml"/>.
        /// </summary>
        public static GroupEntity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.AssertName(ElementName);
            int adapterId = element.GetAttributeValue<int>(AdapterIdAttributeName);
            XElement instanceElement = element.Element(InstanceElementName)?.Elements().FirstOrDefault();
            Identity instanceIdentity = instanceElement == null ? null : AdapterObjectCreator.CreateIdentity(adapterId, instanceElement);
            XElement identityElement = element.Element(IdentityElementName)?.Elements().FirstOrDefault()
                ?? throw new XmlFormatException("Expected element wasn't found.");
            return new GroupEntity(adapterId, instanceIdentity, identityElement.ToEntityIdentity(new ElementDeserializationContext(adapterId)));
        }

        public GroupEntity DeepClone()
        {
            // Identities are immutable, so the clone shares them.
            return new GroupEntity(this.AdapterId, this.InstanceIdentity, this.Identity);
        }

        public bool Equals(GroupEntity other)
        {
            return other != null
                && this.AdapterId == other.AdapterId
                && Equals(this.InstanceIdentity, other.InstanceIdentity)
                && this.Identity.Equals(other.Identity);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as GroupEntity);
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.AdapterId, this.InstanceIdentity?.GetHashCode() ?? 0, this.Identity.GetHashCode());
        }
    }
}
