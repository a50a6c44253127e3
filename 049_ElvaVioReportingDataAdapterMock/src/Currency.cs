using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using ElvaVio.Common;

    /// <summary>
    /// A currency.
    /// </summary>
    public class Currency : ReportElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Currency"/> class.
        /// </summary>
        /// <param name="id">Currency identity.</param>
        /// <param name="name">Currency name.</param>
        public Currency(MockReportElementIdentity id, string name)
            : this(id, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Currency"/> class.
        /// </summary>
        /// <param name="id">Currency identity.</param>
        /// <param name="name">Currency name.</param>
        /// <param name="description">Currency description.</param>
        public Currency(MockReportElementIdentity id, string name, string description)
            : base(id, name, description)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // The base constructor runs first, so these checks apply only after it has received
            // the arguments.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
        }

        /// <summary>
        /// Returns the value for the specified label ID.
        /// </summary>
        /// <param name="labelId">Label identifier.</param>
        /// <returns>The requested value, or an empty string if the identifier is unrecognized.</returns>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case BuiltInLabel.Name:
                    return this.Name;

                case BuiltInLabel.Description:
                    return this.Description;

                // Labels other than Name and Description return an empty string.
                default:
                    return string.Empty;
            }
        }
    }
}
