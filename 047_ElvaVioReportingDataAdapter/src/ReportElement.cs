namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// An element of a data adapter that reports can be built from (an account, a period, a
    /// dimension value ...).
    /// </summary>
    public class ReportElement : IReportElement<ReportElementIdentity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElement"/> class.
        /// </summary>
        /// <param name="id">The element identity.</param>
        /// <param name="name">The element name.</param>
        /// <param name="description">The element description.</param>
        public ReportElement(ReportElementIdentity id, string name, string description)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Gets the element identity.
        /// </summary>
        public ReportElementIdentity Id { get; }

        /// <summary>
        /// Gets the element name.
        /// </summary>
        public virtual string Name { get; }

        /// <summary>
        /// Gets the element description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the name under which the element is reviewed in lists and trees.
        /// </summary>
        public virtual string ReviewName => this.Name;

        /// <summary>
        /// Gets or sets a value indicating whether the element is not for display.
        /// </summary>
        public bool NotForDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the element is a default of its type.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets a value indicating whether the element stands for its type rather than for an instance.
        /// </summary>
        public virtual bool IsType => false;

        /// <summary>
        /// Gets the value of a label of the element.
        /// </summary>
        /// <param name="labelId">The label identifier.</param>
        /// <returns>The label value, or an empty string for an unknown label.</returns>
        public virtual string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case BuiltInLabel.Name:
                    return this.Name;
                case BuiltInLabel.Description:
                    return this.Description;
                default:
                    return string.Empty;
            }
        }
    }
}
