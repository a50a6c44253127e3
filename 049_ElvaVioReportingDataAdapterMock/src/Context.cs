using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using ElvaVio.Common;

    /// <summary>
    /// A context.
    /// </summary>
    public class Context : ReportElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="id">Context identity.</param>
        /// <param name="name">Context name.</param>
        public Context(ReportElementIdentity id, string name)
            : base(id, name, string.Empty)
        {
            // Unlike the other elements, the name is not validated and the description is always
            // empty.
            if (id == null)
            {
                throw new ArgumentNullException("id");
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

                default:
                    return string.Empty;
            }
        }
    }
}
