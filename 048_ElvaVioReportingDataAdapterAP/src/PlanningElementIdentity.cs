using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// Represents the identity for a <see cref="PlanningElementType"/>.
    /// </summary>
    /// <remarks>
    /// Note that this class has non-standard <see cref="object.Equals(object)"/> and <see cref="object.GetHashCode"/>
    /// behaviors that must be considered when attempting to use it in containers such as dictionaries and hash sets
    /// or in compare/sort methods where exact comparisons operations are important.  Instances compare their <see cref="Id"/>s
    /// ordinally together with the element type and the rollup mode; <see cref="GetHashCode"/> returns a combined hash code
    /// of the <see cref="Id"/>, the element type and the rollup mode.
    /// </remarks>
    [System.Diagnostics.DebuggerDisplay("{PlanningElementType.Name} {Id}")]
    public class PlanningElementIdentity : ReportElementIdentity, IPlanningElementIdentity {
        /// <summary>
        /// *element*
        /// </summary>
        public const string XmlElementName = "element";

        /// <summary>
        /// *id*
        /// </summary>
        protected const string IdAttributeName = "id";

        /// <summary>
        /// *isUncategorized*
        /// </summary>
        private const string UncategorizedAttributeName = "isUncategorized";

        /// <summary>
        /// *rollupMode*
        /// </summary>
        private const string RollupModeAttributeName = "rollupMode";

        /// <summary>
        /// *isType*
        /// </summary>
        private const string TypeAttributeName = "isType";

        /// <summary>
        /// This identity's type
        /// </summary>
        public PlanningElementType PlanningElementType => ElementType as PlanningElementType;

        /// <summary>
        /// The ID of the planning element
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Neither this constructor nor the one taking isUncategorized touches RollupMode, so it
        /// keeps the value the base class gives it.
        /// </summary>
        public PlanningElementIdentity(string id, PlanningElementType planningElementType)
            : base(planningElementType) {
            GeneralUtility.CheckNotNullOrEmpty(id, IdAttributeName);
            if (planningElementType == null) {
                throw new ArgumentNullException(nameof(planningElementType));
            }
            this.Id = id;
        }

        /// <summary>
        /// This constructor sets IsUncategorized instead of RollupMode, so equality and the hash
        /// see this flag only through whatever the base class derives from it.
        /// </summary>
        public PlanningElementIdentity(string id, PlanningElementType planningElementType, bool isUncategorized)
            : base(planningElementType) {
            GeneralUtility.CheckNotNullOrEmpty(id, IdAttributeName);

            if (planningElementType == null) {
                throw new ArgumentNullException(nameof(planningElementType));
            }

            this.Id = id;
            this.IsUncategorized = isUncategorized;
        }

        public PlanningElementIdentity(string id, PlanningElementType planningElementType, ReportElementRollupMode rollupMode)
            : this(id, planningElementType) {
            this.RollupMode = rollupMode;
        }

        /// <summary>
        /// Returns true if and only if this is an identity for a [generic] planning element that also represents
        /// a Type element like standard dimension, account, version elements.
        /// </summary>
        protected virtual bool IsType => false;

        protected override bool EqualsInternal(ReportElementIdentity identity) {
            if (!(identity is PlanningElementIdentity other)) {
                return false;
            }

            // Ids are unique only within a type (a level and a version can both be "2"), so the
            // element type is compared as it is hashed.
            return this.Id.EqualsOrdinal(other.Id) && Equals(this.ElementType, other.ElementType) && this.RollupMode == other.RollupMode;
        }

        protected override int GetHashCodeInternal() {
            return GeneralUtility.CombineHashCodes(this.Id, this.ElementType, this.RollupMode);
        }

        protected override long GetDeterministicUniqueIdentifierInternal() {
            return GeneralUtility.CreateDeterministicUniqueIdentifier(this.Id, this.ElementType, this.RollupMode);
        }

        /// <summary>
        /// Both arguments are checked before elementType.Id is read; a null or empty id or a null
        /// type throws here.
        /// </summary>
        internal static PlanningElementIdentity CreateIdentity(string id, PlanningElementType elementType, bool isUncategorized) {

            Throw.IfNullOrEmpty(id, IdAttributeName);
            Throw.IfNull(elementType, nameof(elementType));

            // org hierarchies share an exact same object model except that they are identified further by rollup mode flags.
            if (((PlanningElementTypeIdentity)elementType.Id).EntityType == EntityType.Level) {
                return new OrganizationHierarchyIdentity(id, elementType, isUncategorized);
            }

            return new PlanningElementIdentity(id, elementType, isUncategorized);
        }

        /// <summary>
        /// Unlike the overload above, elementType is not null-checked, so a null type fails when
        /// its Id is read.
        /// </summary>
        internal static PlanningElementIdentity CreateIdentity(string id, PlanningElementType elementType, ReportElementRollupMode rollupMode) {
            GeneralUtility.CheckNotNullOrEmpty(id, IdAttributeName);

            // org hierarchies share an exact same object model except that they are identified further by rollup mode flags.
            if (((PlanningElementTypeIdentity)elementType.Id).EntityType == EntityType.Level) {
                return new OrganizationHierarchyIdentity(id, elementType, rollupMode);
            }

            return new PlanningElementIdentity(id, elementType, rollupMode);
        }

        public override XElement ToXml() {
            XElement root = new XElement(
                XmlElementName,
                new XAttribute(IdAttributeName, this.Id),
                this.ElementType.Id.ToXml()
            );

            // Normal is never written, and FromXml falls back to Normal when the attribute is
            // missing, so both forms read back the same way.
            if (this.RollupMode != ReportElementRollupMode.Normal) {
                root.Add(new XAttribute(RollupModeAttributeName, (int)this.RollupMode));
            }

            // The attribute is written only when true, matching the false default that FromXml
            // uses.
            if (this.IsType) {
                root.Add(new XAttribute(TypeAttributeName, this.IsType));
            }

            return root;
        }

        internal static PlanningElementIdentity FromXml(XElement element, IPlanningElementTypeFactory elementTypeFactory) {
            if (element == null) {
                throw new ArgumentNullException(XmlElementName);
            }

            if (elementTypeFactory == null) {
                throw new ArgumentNullException(nameof(elementTypeFactory));
            }

            element.AssertName(XmlElementName);
            // The type child is read before anything else, so an element without a type child
            // fails before the id is looked at.
            PlanningElementTypeIdentity typeIdentity = PlanningElementTypeIdentity.FromXml(element.GetElement("type"));
            // A missing id attribute gives null, which the identity constructors reject through
            // their id check.
            string id = element.Attribute(IdAttributeName)?.Value;
            PlanningElementType elementType = elementTypeFactory.Create(typeIdentity.EntityType, typeIdentity.EntityId);

            ReportElementRollupMode rollupMode;
            // Older XML carries isUncategorized instead of rollupMode; when both are present,
            // isUncategorized wins and rollupMode is ignored.
            if (element.Attribute(UncategorizedAttributeName) != null) {
                bool isUncategorized = element.GetAttributeValue(UncategorizedAttributeName, false);
                rollupMode = isUncategorized ? ReportElementRollupMode.Uncategorized : ReportElementRollupMode.Normal;
            } else {
                rollupMode = element.GetAttributeValue(RollupModeAttributeName, ReportElementRollupMode.Normal);
            }

            // Type element identity and creation Type elements are defined and created as standard entity classes.
            // Same planning elements that are used to represent sets of elements can also be an element type.
            if (rollupMode == ReportElementRollupMode.Normal) {
                bool isType = element.GetAttributeValue(TypeAttributeName, false);
                if (isType) {
                    return new TypeElementIdentity(id, elementType);
                }
            }

            // These cases follow the same split as CreateIdentity, so Level identities read back
            // as OrganizationHierarchyIdentity and equal the ones that were written.
            switch (typeIdentity.EntityType) {
                case EntityType.Level:
                    return new OrganizationHierarchyIdentity(id, elementType, rollupMode);
                case EntityType.Context:
                    return PlanningContextElementIdentity.FromXml(element, id, elementType);
                default:
                    break;
            }

            return new PlanningElementIdentity(id, elementType, rollupMode);
        }
    }
}
