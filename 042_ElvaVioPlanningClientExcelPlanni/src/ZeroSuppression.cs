/*
 * Reads and writes the single suppressed flag of a zero-suppression element, and compares
 * instances by that flag alone.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// Whether a sheet's view leaves out the rows whose values are all zero.
    /// </summary>
    public class ZeroSuppression
    {
        internal const string ElementName = "zero-suppression";
        private const string IsSuppressedAttributeName = "suppressed";

        public bool IsSuppressed { get; set; }

        internal static ZeroSuppression FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A missing attribute reads as not suppressed.
            return new ZeroSuppression { IsSuppressed = element.GetAttributeValue<bool>(IsSuppressedAttributeName, false) };
        }

        /// <summary>
        /// Writes only the attribute; the caller opens and closes the element.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(IsSuppressedAttributeName, XmlConvert.ToString(this.IsSuppressed));
        }

        /// <summary>
        /// Equality by flag lets the view state's SetProperty skip the change event when an equal
        /// setting is assigned.
        /// </summary>
        public override bool Equals(object obj) => obj is ZeroSuppression other && other.IsSuppressed == this.IsSuppressed;

        public override int GetHashCode() => this.IsSuppressed.GetHashCode();
    }
}
