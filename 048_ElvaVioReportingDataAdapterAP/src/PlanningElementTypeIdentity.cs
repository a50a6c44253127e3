namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using System;
    using System.Diagnostics;
    using System.Xml.Linq;

    /// <summary>
    /// Represents the identity of a planning element type.
    /// </summary>
    /// <remarks>
    /// This wraps <see cref="ElvaVio.Planning.Client.EntityType"/>, which is used for identifying entities
    /// in calls to the api.
    /// However the authored Xaml Report references entity types by a string identifier (<see cref="ElvaVio.Planning.Client.EntityType.XmlNames"/>)
    /// which is not compatible with name lookup via <see cref="System.Enum.Parse(Type, string, bool)"/> due to its hyphens.
    /// </remarks>
    [DebuggerDisplay("{EntityType} ({EntityId})")]
    public sealed class PlanningElementTypeIdentity : EntityIdentity
    {
        private readonly string entityId;

        /// <summary>
        /// The xml element name used to represent this identity's entity type.
        /// </summary>
        /// <remarks>
        /// Till we don't move to Grand Unified Report Model 2.0, this needs to be "type" even though our element is entityType as this is not exposed to the user
        /// and is usually translated to a i:type for the DataTypeSource appropriately.
        /// </remarks>
        public const string XmlElementName = "type";

        /// <summary>
        /// The name of the ElementId attribute used in Xaml.
        /// </summary>
        private const string ElementIdAttributeName = "entityId";

        /// <summary>
        /// The name of the ElementType attribute used in Xaml.
        /// </summary>
        private const string ElementTypeAttributeName = "entityType";

        /// <summary>
        /// Gets a value indicating whether there is a valid <see cref="EntityId"/> for the <see cref="EntityType"/>.
        /// </summary>
        public bool HasEntityId => this.entityId != Constants.InvalidId;

        /// <summary>
        /// Gets the element Id, if it exists for this identity.
        /// </summary>
        public string EntityId => this.HasEntityId ? this.entityId : null;

        /// <summary>
        /// Gets the element type.
        /// </summary>
        public EntityType EntityType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningElementTypeIdentity"/> class.
        /// </summary>
        /// <param name="elementType">
        /// The type of planning element (e.g. department) that elements conform to.
        /// If the type refers to a dynamic type, this should be a valid entity ID.
        /// </param>
        public PlanningElementTypeIdentity(EntityType elementType)
        {
            this.EntityType = elementType;
            this.entityId = Constants.InvalidId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningElementTypeIdentity"/> class using an element type and
        /// an element id.
        /// </summary>
        /// <param name="elementType">
        /// The type of planning element (e.g. department) that elements conform to.
        /// If the type refers to a dynamic type, this should be a valid entity ID.
        /// </param>
        /// <param name="entityId">An element ID for a planning element that conforms to the provided element type.</param>
        public PlanningElementTypeIdentity(EntityType elementType, string entityId)
        {
            this.EntityType = elementType;
            // No check is made here, so passing Constants.InvalidId gives the same identity as the
            // single-argument constructor.
            this.entityId = entityId;
        }

        /// <summary>
        /// Returns true if this object is equal to the specified object.
        /// </summary>
        /// <param name="other">The object to compare against this object.</param>
        /// <returns>True if the specified object is equal to this object.</returns>
        public override bool Equals(Identity other)
        {
            return this.Equals(other as PlanningElementTypeIdentity);
        }

        /// <summary>
        /// Returns true if this object is equal to the specified object.
        /// </summary>
        /// <param name="other">The object to compare against this object.</param>
        /// <returns>True if the specified object is equal to this object.</returns>
        public bool Equals(PlanningElementTypeIdentity other)
        {
            // This compares the raw field rather than EntityId, so two identities that both hold
            // Constants.InvalidId are equal.
            return (other != null)
                && this.EntityType == other.EntityType
                && this.entityId == other.entityId;
        }

        /// <summary>
        /// Gets the hash code for the instance, not taking into account the Parent.
        /// </summary>
        /// <returns>
        /// The hash code for the instance, not taking into account the Parent.
        /// </returns>
        protected override int GetHashCodeInternal()
        {
            // When there is no id, only the type is hashed, which keeps the hash consistent with
            // Equals for id-less identities.
            if (this.HasEntityId)
            {
                return GeneralUtility.CombineHashCodes(this.EntityType, this.entityId);
            }

            return this.EntityType.GetHashCode();
        }

        /// <summary>Converts the object to XML.</summary>
        /// <returns>The XML element representing the object.</returns>
        public override XElement ToXml()
        {
            // The type is written as its integer value, not as an XmlNames string, and FromXml
            // reads it back the same way.
            XElement element = new XElement(XmlElementName, new XAttribute(ElementTypeAttributeName, (int)this.EntityType));

            // The id attribute is left out when there is no id, and FromXml then falls back to
            // Constants.InvalidId, so a round trip keeps HasEntityId false.
            if (this.HasEntityId)
            {
                element.Add(new XAttribute(ElementIdAttributeName, this.EntityId));
            }

            return element;
        }

        internal static PlanningElementTypeIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // This rejects elements whose name is not "type" before any attribute is read.
            element.AssertName(XmlElementName);

            return new PlanningElementTypeIdentity(
                element.GetAttributeValue<EntityType>(ElementTypeAttributeName),
                element.GetAttributeValue(ElementIdAttributeName, Constants.InvalidId));
        }
    }
}
