using System;
using System.Xml;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.Planning.Client.CustomReportValues;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// A time element of a report tier that is a complex period: the period to date as of a
    /// point in a stratum, or the span from a start to an end point.
    /// </summary>
    public class TimeElement : Element
    {
        private const string ComplexTypeAttributeName = "complex-type";
        private const string AsOfAttributeName = "as-of";
        private const string StartAttributeName = "start";
        private const string EndAttributeName = "end";
        private const string StratumIdAttributeName = "stratum-id";

        /// <summary>
        /// Gets or sets the kind of complex period.
        /// </summary>
        public ComplexType ComplexType { get; set; }

        /// <summary>
        /// Gets or sets the time point the period runs to.
        /// </summary>
        public string AsOf { get; set; } = Constants.InvalidId;

        /// <summary>
        /// Gets or sets the stratum the period to date is summed in.
        /// </summary>
        public string StratumId { get; set; } = Constants.InvalidId;

        /// <summary>
        /// Gets or sets the first time point of a span.
        /// </summary>
        public string Start { get; set; } = Constants.InvalidId;

        /// <summary>
        /// Gets or sets the last time point of a span.
        /// </summary>
        public string End { get; set; } = Constants.InvalidId;

        /// <summary>
        /// Gets the content key for this element.
        /// </summary>
        public override int ContentKey => GeneralUtility.CombineHashCodes(
            base.ContentKey,
            this.AsOf,
            this.ComplexType,
            this.StratumId,
            this.Start,
            this.End);

        /// <summary>
        /// Validates the serialized data.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            if (this.ComplexType == ComplexType.None)
            {
                throw new ValidationException("A time element must have a complex type.");
            }
        }

        /// <summary>
        /// Reads the el element, its id and rollup mode as an <see cref="Element"/> does, and the
        /// period attributes.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            XElement element = XNode.ReadFrom(reader) as XElement;
            element.AssertName(XmlElementName);

            using (XmlReader elementReader = element.CreateReader())
            {
                base.ReadXml(elementReader);
            }

            this.ComplexType = EnumExtensions.FromStringValue(this.ComplexType, element.GetAttributeValue(ComplexTypeAttributeName, string.Empty));
            this.AsOf = element.GetAttributeValue(AsOfAttributeName, Constants.InvalidId);
            this.StratumId = element.GetAttributeValue(StratumIdAttributeName, Constants.InvalidId);
            this.Start = element.GetAttributeValue(StartAttributeName, Constants.InvalidId);
            this.End = element.GetAttributeValue(EndAttributeName, Constants.InvalidId);
        }

        /// <summary>
        /// Writes the attributes of an <see cref="Element"/> and the period attributes that are set.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            base.WriteXml(writer);
            writer.Write(
                (this.ComplexType != ComplexType.None) ? new XAttribute(ComplexTypeAttributeName, EnumExtensions.ToStringValue(this.ComplexType)) : null,
                (this.AsOf != Constants.InvalidId) ? new XAttribute(AsOfAttributeName, this.AsOf) : null,
                (this.StratumId != Constants.InvalidId) ? new XAttribute(StratumIdAttributeName, this.StratumId) : null,
                (this.Start != Constants.InvalidId) ? new XAttribute(StartAttributeName, this.Start) : null,
                (this.End != Constants.InvalidId) ? new XAttribute(EndAttributeName, this.End) : null);
        }
    }
}
