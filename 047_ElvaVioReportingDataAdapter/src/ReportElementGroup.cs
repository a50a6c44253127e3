namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A node of an element tree that groups other nodes and is no element itself.
    /// </summary>
    public class ReportElementGroup : IReportElement<EntityIdentity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementGroup"/> class.
        /// </summary>
        /// <param name="id">The group identity.</param>
        /// <param name="name">The group name.</param>
        public ReportElementGroup(EntityIdentity id, string name)
            : this(id, name, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementGroup"/> class.
        /// </summary>
        /// <param name="id">The group identity.</param>
        /// <param name="name">The group name.</param>
        /// <param name="description">The group description.</param>
        public ReportElementGroup(EntityIdentity id, string name, string description)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Gets the group identity.
        /// </summary>
        public EntityIdentity Id { get; }

        /// <summary>
        /// Gets the group name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the group description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the group is not for display.
        /// </summary>
        public bool NotForDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the group can be added to a report.
        /// </summary>
        public bool CanAddToTheReport { get; set; } = true;

        /// <summary>
        /// Gets a value indicating whether the group stands for a type; a plain group does not.
        /// </summary>
        public virtual bool IsType => false;
    }
}
