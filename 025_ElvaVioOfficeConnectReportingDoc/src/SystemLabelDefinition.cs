using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Handles the system (built in) labels.
    /// </summary>
    public class SystemLabelDefinition : LabelDefinition
    {
        private const string IdAttributeName = "id";

        /// <summary>
        /// Identifies the label as being build into the system (e.g. SystemTime).
        /// </summary>
        public override LabelType LabelType => LabelType.SystemDefined;

        private SystemLabel label;

        /// <summary>
        /// Gest or Sets the system label.
        /// </summary>
        public SystemLabel Label
        {
            get => label;
            // Setting the label also sets Id and DisplayText, so these three always agree after
            // construction or reading.
            private set
            {
                label = value;
                Id = (int) label;
                // The property, not the field, is read here; it holds the same value as the field
                // set just above.
                DisplayText = GetDisplayText(Label);
            }
        }

        /// <summary>
        /// Gets the display text associated with the system label.
        /// </summary>
        public string DisplayText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemLabelDefinition"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is internal so it can be called by <see cref="System.Xml.Serialization.XmlSerializer"/>.
        /// </remarks>
        internal SystemLabelDefinition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemLabelDefinition" /> class.
        /// </summary>
        /// <param name="label">The label.</param>
        public SystemLabelDefinition(SystemLabel label)
        {
            Label = label;
        }

        /// <summary>
        /// Gets the schema that represents the object that is produced or consumed by this this class.
        /// </summary>
        public override XmlSchema GetSchema() => null;

        /// <summary>
        /// Sets the state of the instance using the specified <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // ReadFrom consumes the whole current element and moves the reader past it; a reader
            // not on an element gives null, and the next line then throws.
            var element = XNode.ReadFrom(reader) as XElement;
            // The id attribute is read back as the enum, matching the integer WriteXml stores.
            Label = element.GetAttributeValue<SystemLabel>(IdAttributeName);
        }

        /// <summary>
        /// Writes the state of the instance using the specified <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Only the numeric id is written; the display text is rebuilt from resources when read
            // back, so it follows the reading culture.
            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(Id));
        }

        public override bool Equals(LabelDefinition other)
        {
            // A null object cannot be equal to anything.
            if (LabelType != other?.LabelType)
            {
                return false;
            }

            var otherSystemLabelDefinition = other as SystemLabelDefinition;
            return Label == otherSystemLabelDefinition?.Label;
        }

        /// <summary>
        /// The hash is the enum value, consistent with Equals comparing only Label.
        /// </summary>
        protected override int GetHashCodeInternal()
        {
            return (int)label;
        }

        private static string GetDisplayText(SystemLabel label)
        {
            switch (label)
            {
                case SystemLabel.SystemDate:
                    return Strings.SystemDate;

                case SystemLabel.SystemTime:
                    return Strings.SystemTime;

                case SystemLabel.LastRefreshDate:
                    return Strings.LastRefreshDate;

                case SystemLabel.LastRefreshTime:
                    return Strings.LastRefreshTime;

                case SystemLabel.ReportingDate:
                    return Strings.ReportingDate;

                case SystemLabel.CreationDate:
                    return Strings.CreationDate;

                case SystemLabel.CreationTime:
                    return Strings.CreationTime;

                case SystemLabel.LastModifiedDate:
                    return Strings.LastModifiedDate;

                case SystemLabel.LastModifiedTime:
                    return Strings.LastModifiedTime;

                case SystemLabel.BookName:
                    return Strings.BookName;

                case SystemLabel.ReportingDateShort:
                    return Strings.ReportingDateShort;

                case SystemLabel.ReportingDateLong:
                    return Strings.ReportingDateLong;

                // Rounding labels are shown with the Magnitude text.
                case SystemLabel.Rounding:
                    return Strings.Magnitude;

                case SystemLabel.RepeatingReportElement:
                    return Strings.RepeatingReportElement;

                // A label with no mapped resource shows as empty text rather than throwing.
                default:
                    return string.Empty;
            }
        }
    }
}
