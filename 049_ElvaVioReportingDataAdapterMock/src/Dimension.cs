using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using ElvaVio.Common;

    /// <summary>
    /// A dimension.
    /// </summary>
    public class Dimension : ReportElement
    {
        /// <summary>
        /// Defaults to true, so a dimension reports itself as a type unless the four-argument
        /// constructor overrides it.
        /// </summary>
        private readonly bool isType = true;

        /// <summary>
        /// Gets a value indicating whether or not this element represents a reportElement type.
        /// </summary>
        public override bool IsType
        {
            get
            {
                return this.isType;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        /// <param name="id">Dimension identity.</param>
        /// <param name="name">Dimension name.</param>
        public Dimension(MockReportElementIdentity id, string name)
            : this(id, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        /// <param name="id">Dimension identity.</param>
        /// <param name="name">Dimension name.</param>
        /// <param name="isType">Dimension is type group</param>
        public Dimension(MockReportElementIdentity id, string name, bool isType)
            : this(id, name, null, isType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        /// <param name="id">Dimension identity.</param>
        /// <param name="name">Dimension name.</param>
        /// <param name="description">Dimension description.</param>
        public Dimension(MockReportElementIdentity id, string name, string description)
            : base(id, name, description)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // Both constructors reject a null identity and a null or empty name. Only the
            // four-argument one sets isType.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        /// <param name="id">Dimension identity.</param>
        /// <param name="name">Dimension name.</param>
        /// <param name="description">Dimension description.</param>
        /// <param name="isType">Dimension is type group</param>
        public Dimension(MockReportElementIdentity id, string name, string description, bool isType)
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

            this.isType = isType;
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

                // Unknown label identifiers give an empty string.
                default:
                    return string.Empty;
            }
        }
    }
}
