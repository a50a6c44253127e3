using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using ElvaVio.Common;

    /// <summary>
    /// An account.
    /// </summary>
    public class Account : ReportElement, IAccountElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Account"/> class.
        /// </summary>
        /// <param name="id">Account identity.</param>
        /// <param name="name">Account name.</param>
        public Account(MockReportElementIdentity id, string name)
            : this(id, name, null)
        {
            // The base constructor has already run when this check executes, so it only rejects
            // after the base has seen the arguments.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // Empty names are rejected as well as null, so every account has a usable Name label.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Account"/> class.
        /// </summary>
        /// <param name="id">Account identity.</param>
        /// <param name="name">Account name.</param>
        /// <param name="description">Account description.</param>
        public Account(MockReportElementIdentity id, string name, string description)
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
        }

        /// <summary>
        /// Gets or sets a value indicating whether this account is a contra account.
        /// </summary>
        public bool IsContraAccount { get; set; }

        /// <summary>
        /// Returns the value for the specified label ID.
        /// </summary>
        /// <param name="labelId">Label identifier.</param>
        /// <returns>The requested value, or an empty string if the identifier is unrecognized.</returns>
        public override string GetLabelValue(int labelId)
        {
            // Only Name and Description labels are served. Any other label identifier yields an
            // empty string rather than an exception.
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
