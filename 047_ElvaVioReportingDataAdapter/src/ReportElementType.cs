using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Describes a type of report elements (accounts, a dimension, the calendar ...).
    /// </summary>
    /// <remarks>
    /// Two element types are equal when their identities are equal.
    /// </remarks>
    public abstract class ReportElementType : IEquatable<ReportElementType>
    {
        /// <summary>
        /// The name of a type that is not known yet.
        /// </summary>
        protected const string UninitializedTypeName = "##NotSet##";

        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementType"/> class.
        /// </summary>
        /// <param name="id">The type identity.</param>
        /// <param name="name">The type name.</param>
        protected ReportElementType(EntityIdentity id, string name)
            : this(id, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementType"/> class.
        /// </summary>
        /// <param name="id">The type identity.</param>
        /// <param name="name">The type name.</param>
        /// <param name="typeProperties">The properties of the type; <see langword="null"/> for the defaults.</param>
        protected ReportElementType(EntityIdentity id, string name, ReportElementTypeProperties typeProperties)
        {
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            this.name = name;

            if (typeProperties != null)
            {
                this.IsRestricted = typeProperties.IsRestricted;
                this.PreventMultiplePerCoordinate = typeProperties.PreventMultiplePerCoordinate;
                this.IsFilterOnly = typeProperties.IsFilterOnly;
                this.KnownElementType = typeProperties.KnownElementType;
                this.RestrictMultipleOnSetValues = typeProperties.RestrictMultipleOnSetValues;
            }
        }

        /// <summary>
        /// Gets the type identity.
        /// </summary>
        public EntityIdentity Id { get; }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public virtual string Name => this.name;

        /// <summary>
        /// Gets the name to show for this type when a report is anonymized.
        /// </summary>
        public virtual string AnonymizedName => this.Name;

        /// <summary>
        /// Gets the labels the elements of this type support.
        /// </summary>
        public virtual IEnumerable<ReportElementLabelDefinition> SupportedLabels => Enumerable.Empty<ReportElementLabelDefinition>();

        /// <summary>
        /// Gets the well-known meaning of the type.
        /// </summary>
        public virtual KnownElementType KnownElementType { get; }

        /// <summary>
        /// Gets or sets the set of types, one of which a report must use, that this type belongs to.
        /// </summary>
        public virtual RequiredElementTypeSetInfo RequiredTypeSetInfo { get; protected set; }

        /// <summary>
        /// Gets the position of the type among the types of an adapter.
        /// </summary>
        public virtual int SortOrder => int.MaxValue;

        /// <summary>
        /// Gets a value indicating whether the elements of this type can only be used as filters.
        /// </summary>
        public virtual bool IsFilterOnly { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the type is restricted: its elements are
        /// available only as filters for the elements they restrict.
        /// </summary>
        public virtual bool IsRestricted { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether a report has to explore this type to be valid.
        /// </summary>
        public virtual bool IsRequiredToExplore => false;

        /// <summary>
        /// Gets a value indicating whether a coordinate may hold at most one element of this type.
        /// </summary>
        public virtual bool PreventMultiplePerCoordinate { get; }

        /// <summary>
        /// Gets or sets a value indicating whether at most one element of this type may be used
        /// when values are written.
        /// </summary>
        public virtual bool RestrictMultipleOnSetValues { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether elements of this type can be grouped.
        /// </summary>
        public virtual bool CanGroup => true;

        /// <summary>
        /// Gets the display name of a label of this type.
        /// </summary>
        /// <param name="id">The label identifier.</param>
        /// <returns>The display name, or an empty string for an unknown label.</returns>
        public virtual string GetLabelDisplayName(int id)
        {
            switch (id)
            {
                case BuiltInLabel.Name:
                    return "Name";
                case BuiltInLabel.Description:
                    return "Description";
                case BuiltInLabel.Code:
                    return "Code";
                case BuiltInLabel.StartDate:
                    return "Start Date";
                case BuiltInLabel.EndDate:
                    return "End Date";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the text that identifies this type in label expressions.
        /// </summary>
        /// <returns>The identifier.</returns>
        public virtual string GetLabelIdentifier()
        {
            return this.Name;
        }

        /// <inheritdoc />
        public bool Equals(ReportElementType other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && this.Id.Equals(other.Id);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReportElementType);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
