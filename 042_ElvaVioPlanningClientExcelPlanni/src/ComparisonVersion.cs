/*
 * Holds a comparison version setting and converts it to and from a "shadow-version" element with
 * enabled, id, offset and order attributes. Name is never serialized but takes part in equality
 * and hashing, while Enabled is serialized but not compared.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Represents the comparison version query setting.
    /// </summary>
    public class ComparisonVersion
    {
        private const string RootElementName = "shadow-version";

        private const string EnabledAttributeName = "enabled";
        private const string VersionIdAttributeName = "id";
        private const string OffsetAttributeName = "offset-timePeriods";
        private const string OrderAttributeName = "order";

        // We use a default Id of "0" to indicate the version which has been saved to the database.
        // Any other Id value indicates an unsaved shadow version.
        public string Id { get; set; } = "0";

        public bool Enabled { get; set; }

        public string Name { get; set; }

        public int Offset { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Returns the object as <see cref="XElement"/>.
        /// </summary>
        public XElement ToXElement()
        {
            // Enabled is written as 1 or 0, which FromXElement reads back through
            // XmlConvert.ToBoolean.
            return new XElement(RootElementName,
                new XAttribute(EnabledAttributeName, Convert.ToInt32(Enabled)),
                new XAttribute(VersionIdAttributeName, Id),
                new XAttribute(OffsetAttributeName, XmlConvert.ToString(Offset)),
                new XAttribute(OrderAttributeName, Order)
                );
        }

        /// <summary>
        /// Initializes the instance of <see cref="ComparisonVersion"/> from the specified <see cref="XElement"/>.
        /// </summary>
        public static ComparisonVersion FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // A missing id attribute leaves Id null rather than the "0" default. Missing or
            // unparseable offset and order values become 0.
            var comparisonVersion = new ComparisonVersion
            {
                Id = element.Attribute(VersionIdAttributeName)?.Value,
                Offset = ParseInt(element.Attribute(OffsetAttributeName)?.Value),
                Order = ParseInt(element.Attribute(OrderAttributeName)?.Value)
            };

            var enabledAsString = element.Attribute(EnabledAttributeName)?.Value;
            // Enabled stays false when the attribute is absent, and any value other than true,
            // false, 1 or 0 throws FormatException.
            if (enabledAsString != null)
            {
                comparisonVersion.Enabled = XmlConvert.ToBoolean(enabledAsString);
            }

            return comparisonVersion;
        }

        /// <summary>
        /// Tries the current culture first and then the invariant culture, returning 0 for null,
        /// empty or unparseable text; for example, "12" gives 12 and "abc" gives 0.
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign.
        /// </summary>
        private static int ParseInt(string stringInt)
        {
            if (!string.IsNullOrEmpty(stringInt))
            {
                int i;
                if (Int32.TryParse(stringInt, NumberStyles.Integer, CultureInfo.CurrentCulture, out i) ||
                    Int32.TryParse(stringInt, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
            }

            return 0;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing. A null Id
            // and a null or empty Name each add 0, in line with Equals treating null and empty
            // names as equal.
            unchecked
            {
                int hash = Id != null ? StringComparer.Ordinal.GetHashCode(Id) : 0;
                hash = (hash * 397) ^ Offset;
                hash = (hash * 397) ^ Order;
                hash = (hash * 397) ^ (string.IsNullOrEmpty(Name) ? 0 : StringComparer.Ordinal.GetHashCode(Name));
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ComparisonVersion;

            // String == compares Ids ordinally, and Enabled is not compared.
            return other != null && Id == other.Id && Offset == other.Offset && Order == other.Order && 
                ((string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(other.Name)) || string.Equals(Name, other.Name, StringComparison.Ordinal));
        }
    }
}
