using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using ElvaVio.Common;

    /// <summary>
    /// A dimension value.
    /// </summary>
    public class DimensionValue : ReportElement
    {
        private readonly string displayName;

        /// <summary>
        /// Gets the dimension value display name.
        /// </summary>
        public string DisplayName { get { return this.displayName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionValue"/> class.
        /// </summary>
        /// <param name="id">Dimension value identity.</param>
        /// <param name="name">Dimension value name.</param>
        /// <param name="displayName">Dimension value display name.</param>
        /// <param name="description">Dimension value description.</param>
        public DimensionValue(MockReportElementIdentity id, string name, string displayName, string description)
            : base(id, name, description)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            this.displayName = displayName;
        }

        /// <summary>
        /// Returns the value for the specified label ID.
        /// </summary>
        /// <param name="labelId">Label identifier.</param>
        /// <returns>The requested value, or an empty string if the identifier is unrecognized.</returns>
        public override string GetLabelValue(int labelId)
        {
            // Only Name is handled here. Every other label, Description included, is delegated to
            // the base class.
            if (labelId == BuiltInLabel.Name)
            {
                return this.Name;
            }
            else
            {
                return base.GetLabelValue(labelId);
            }
        }
    }
}
