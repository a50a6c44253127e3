/*
 * Describes a boolean connection property: its string form is the invariant-culture text of the
 * value, and it never reports an empty value.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace ElvaVio.Connection
{
    public class BooleanConnectionPropertyMetadata : ValueConnectionPropertyMetadata<bool>
    {
        public BooleanConnectionPropertyMetadata( string propertyKey, string displayLabel, string description)
            : base(propertyKey, displayLabel, description, true)
        {
            // no op
        }

        public override string StringValue
        {
            get { return this.Value.ToString(CultureInfo.InvariantCulture); }
        }

        public override bool IsValueNullOrEmpty()
        {
            // A bool always holds true or false, so there is no empty state to report.
            return false;
        }
    }
}
