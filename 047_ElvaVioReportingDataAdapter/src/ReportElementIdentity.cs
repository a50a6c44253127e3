using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Identifies one report element of a data adapter, together with the type it belongs to.
    /// </summary>
    /// <remarks>
    /// Derived classes decide what makes two identities equal (<see cref="EqualsInternal"/>) and
    /// give each identity a number that stands for it in value lookups
    /// (<see cref="GetDeterministicUniqueIdentifierInternal"/>).
    /// </remarks>
    public abstract class ReportElementIdentity : EntityIdentity, IReportElementIdentity
    {
        /// <summary>
        /// The name of the XML attribute that holds the element ID.
        /// </summary>
        protected const string IdAttributeName = "id";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentity"/> class.
        /// </summary>
        /// <param name="elementType">The type of the element.</param>
        protected ReportElementIdentity(ReportElementType elementType)
        {
            this.ElementType = elementType;
        }

        /// <summary>
        /// Gets the element type.
        /// </summary>
        public ReportElementType ElementType { get; }

        /// <summary>
        /// Gets or sets the rollup mode of the element.
        /// </summary>
        public ReportElementRollupMode RollupMode { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the element is uncategorized; this is the
        /// <see cref="ReportElementRollupMode.Uncategorized"/> rollup mode.
        /// </summary>
        public bool IsUncategorized
        {
            get
            {
                return this.RollupMode == ReportElementRollupMode.Uncategorized;
            }

            protected set
            {
                this.RollupMode = value ? ReportElementRollupMode.Uncategorized : ReportElementRollupMode.Normal;
            }
        }

        /// <summary>
        /// Gets a number that stands for this identity in value lookups.
        /// </summary>
        /// <returns>The identifier.</returns>
        public long GetDeterministicUniqueIdentifier()
        {
            return this.GetDeterministicUniqueIdentifierInternal();
        }

        /// <inheritdoc />
        public sealed override bool Equals(Identity other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is ReportElementIdentity identity && this.EqualsInternal(identity);
        }

        /// <summary>
        /// Gets the number that stands for this identity in value lookups.
        /// </summary>
        /// <returns>The identifier.</returns>
        protected abstract long GetDeterministicUniqueIdentifierInternal();

        /// <summary>
        /// Compares this identity with another, non-null element identity.
        /// </summary>
        /// <param name="identity">The identity to compare with.</param>
        /// <returns><see langword="true"/> when both identify the same element.</returns>
        protected abstract bool EqualsInternal(ReportElementIdentity identity);
    }
}
