namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A group node that holds the elements of one element type; its identity is the identity of
    /// that type.
    /// </summary>
    public class ReportElementTypeGroup : ReportElementGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The element type identity.</param>
        /// <param name="name">The group name.</param>
        public ReportElementTypeGroup(EntityIdentity typeIdentity, string name)
            : this(typeIdentity, name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The element type identity.</param>
        /// <param name="name">The group name.</param>
        /// <param name="filterOnly">Whether the elements of the type can only be used as filters.</param>
        public ReportElementTypeGroup(EntityIdentity typeIdentity, string name, bool filterOnly)
            : this(typeIdentity, name, KnownElementType.None, string.Empty)
        {
            this.FilterOnly = filterOnly;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The element type identity.</param>
        /// <param name="name">The group name.</param>
        /// <param name="knownElementType">The well-known meaning of the type.</param>
        public ReportElementTypeGroup(EntityIdentity typeIdentity, string name, KnownElementType knownElementType)
            : this(typeIdentity, name, knownElementType, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The element type identity.</param>
        /// <param name="name">The group name.</param>
        /// <param name="knownElementType">The well-known meaning of the type.</param>
        /// <param name="description">The group description.</param>
        public ReportElementTypeGroup(EntityIdentity typeIdentity, string name, KnownElementType knownElementType, string description)
            : base(typeIdentity, name, description)
        {
            this.KnownElementType = knownElementType;
        }

        /// <summary>
        /// Gets the well-known meaning of the type.
        /// </summary>
        public KnownElementType KnownElementType { get; }

        /// <summary>
        /// Gets a value indicating whether the elements of the type can only be used as filters.
        /// </summary>
        public bool FilterOnly { get; }

        /// <inheritdoc />
        public override bool IsType => true;
    }
}
