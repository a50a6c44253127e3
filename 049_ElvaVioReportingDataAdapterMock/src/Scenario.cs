/*
 * Report element for a scenario, built from a mock identity, a name and an optional description.
 * The two-argument constructor passes a null description. Label lookup returns the name or
 * description for the built-in labels and an empty string for any other.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class Scenario : ReportElement
    {
        public Scenario(MockReportElementIdentity id, string name)
            : this(id, name, null)
        {
        }

        public Scenario(MockReportElementIdentity id, string name, string description)
            : base(id, name, description)
        {
            // The base constructor has already run with these arguments, and these checks then
            // reject a null id or an empty name.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
        }

        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case BuiltInLabel.Name:
                    return this.Name;
                case BuiltInLabel.Description:
                    return this.Description;
                // Unknown labels give an empty string instead of using the base class lookup.
                default:
                    return string.Empty;
            }
        }
    }
}
