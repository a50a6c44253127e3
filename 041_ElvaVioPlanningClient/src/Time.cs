using ElvaVio.Common;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents period in time API response.
    /// </summary>
    [DebuggerDisplay("Name: {Name}")]
    public class Period : IEntity, IXmlSerializable
    {
        /// <summary>
        /// Element name in XML response.
        /// </summary>
        public const string XmlElementName = "period";
        /// <summary>
        /// Period reads and writes with these names, so renaming one changes the wire format.
        /// </summary>
        private const string StratumIdAttributeName = "stratumId";
        private const string LegacyReportTimeIdAttributeName = "legacyReportTimeId";
        private const string LegacySheetTimeIdAttributeName = "legacySheetTimeId";
        private const string TimeslotAttributeName = "timeslot";
        private const string EncodedTimePeriodAttributeName = "encodedTimePeriod";
        private const string StartDateAttributeName = "start";
        private const string EndDateAttributeName = "end";
        /// <summary>
        /// Dates are written with no time part, so on a round trip any time of day in StartDate or
        /// EndDate is lost.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd";

        /// <summary>
        /// Gets or sets Id of the period.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets or sets Name of the period.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets or sets short name of the period.
        /// </summary>
        public string ShortName { get; internal set; }

        /// <summary>
        /// Gets or sets start date of the period.
        /// </summary>
        public DateTime StartDate { get; internal set; }

        /// <summary>
        /// Gets or sets end date of the period.
        /// </summary>
        public DateTime EndDate { get; internal set; }

        /// <summary>
        /// Gets or sets code of the period in the context of the parent stratum.
        /// </summary>
        public string Code { get; internal set; }

        /// <summary>
        /// Gets or sets id of the stratum to which this period belongs.
        /// </summary>
        public string StratumId { get; internal set; }

        /// <summary>
        /// Gets or sets timeslot.
        /// This field is not documented in the API definition and is considered unstable.
        /// </summary>
        public int Timeslot { get; internal set; } = -1;

        /// <summary>
        /// Gets or sets the encoded time period
        /// </summary>
        public string EncodedTimePeriod { get; internal set; }

        /// <summary>
        /// Gets or sets the legacy time id
        /// </summary>
        public string LegacyTimeId { get; internal set; }

        /// <summary>
        /// Gets or sets the legacy sheet time id
        /// </summary>
        public string LegacySheetTimeId { get; internal set; }

        /// <summary>
        /// Gets or sets list of periods.
        /// </summary>
        public Collection<Period> Periods { get; } = new Collection<Period>();

        /// <summary>
        /// Gets the unique name of the dimension member.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets the xml schema; always null.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Sets the read-only properties from an Xml.
        /// </summary>
        /// <param name="reader">An <see cref="XmlReader" /> stream from which to deserialize
        /// the Time object.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();

            // Read in all the attribute values
            this.Code = reader.GetAttribute("code");
            this.Name = reader.GetAttribute("label");
            this.ShortName = reader.GetAttribute("shortName");
            this.StratumId = reader.GetAttribute(StratumIdAttributeName);
            // A missing timeslot becomes 0, not -1, so the attribute is present again when the
            // period is written.
            this.Timeslot = reader.GetAttributeValue<int>(TimeslotAttributeName, 0);
            this.EncodedTimePeriod = reader.GetAttribute(EncodedTimePeriodAttributeName);
            this.Id = reader.GetAttribute("id");
            this.StartDate = reader.GetAttributeValue<DateTime>(StartDateAttributeName);
            this.EndDate = reader.GetAttributeValue<DateTime>(EndDateAttributeName);
            // A missing legacy id is stored as "0". ToXmlContent skips "0", so a round trip does
            // not add the attribute.
            this.LegacyTimeId = reader.GetAttribute(LegacyReportTimeIdAttributeName) ?? "0";
            this.LegacySheetTimeId = reader.GetAttribute(LegacySheetTimeIdAttributeName);

            // Read in all the child elements
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                // Child periods are read recursively. Each ReadXml call consumes its own end tag,
                // so the loop resumes on the next sibling.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == Period.XmlElementName)
                {
                    Period child = new Period();
                    child.ReadXml(reader);
                    this.Periods.Add(child);
                }
            }

            // This consumes either this element's end tag or the self-closing element, leaving the
            // reader on the next sibling.
            reader.Read(); // advance to the next element in the Xml document
        }

        /// <summary>
        /// Null string properties are written as empty attributes. XElement ignores null entries,
        /// which is how the optional attributes are left out.
        /// </summary>
        internal XObject[] ToXmlContent()
        {
            return new XObject[]
            {
                new XAttribute("code", this.Code ?? string.Empty),
                new XAttribute("label", this.Name ?? string.Empty),
                new XAttribute("shortName", this.ShortName ?? string.Empty),
                new XAttribute(Period.StratumIdAttributeName, this.StratumId ?? string.Empty),
                this.Timeslot > -1 ? new XAttribute(Period.TimeslotAttributeName, XmlConvert.ToString(this.Timeslot)) : null,
                !string.IsNullOrEmpty(this.EncodedTimePeriod) ? new XAttribute(EncodedTimePeriodAttributeName, this.EncodedTimePeriod) : null,
                new XAttribute("id", this.Id ?? string.Empty),
                new XAttribute(Period.StartDateAttributeName, XmlConvert.ToString(this.StartDate, Period.DateTimeFormat)),
                new XAttribute(Period.EndDateAttributeName, XmlConvert.ToString(this.EndDate, Period.DateTimeFormat)),
                !string.IsNullOrEmpty(this.LegacyTimeId) && !this.LegacyTimeId.EqualsOrdinal("0") ? new XAttribute(LegacyReportTimeIdAttributeName, this.LegacyTimeId) : null,
                !string.IsNullOrEmpty(this.LegacySheetTimeId) ? new XAttribute(LegacySheetTimeIdAttributeName, this.LegacySheetTimeId) : null
            }.Concat<XObject>(this.Periods?.Count > 0 ? this.Periods.Select(p => new XElement(Period.XmlElementName, p.ToXmlContent())) : System.Linq.Enumerable.Empty<XElement>()).ToArray();
        }

        /// <summary>
        /// Converts a <see cref="Period"/> into its Xml representation.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Only attributes and child elements are written; the caller opens and closes the
            // period element.
            writer.Write(this.ToXmlContent());
        }
    }

    /// <summary>
    /// Represents stratum element in the response to the time API.
    /// </summary>
    [DebuggerDisplay("Name: {Name}")]
    public class Stratum : IXmlSerializable
    {
        /// <summary>
        /// Element name used when parsing the XML body.
        /// </summary>
        public const string XmlElementName = "stratum";
        private const string IsDefaultAttributeName = "isDefault";
        private const string InUseAttributeName = "inUse";

        /// <summary>
        /// Gets or sets code to be used for URL arguments.
        /// </summary>
        public string Code { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the stratum.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets or sets the short name of the stratum.
        /// </summary>
        public string ShortName { get; internal set; }

        /// <summary>
        /// Gets or sets the Id of the stratum.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets or sets a value to indicate if stratum is default value for the application.
        /// </summary>
        public bool IsDefault { get; internal set; }

        /// <summary>
        /// Gets the flag indicating if the stratum is in use.
        /// </summary>
        public bool InUse { get; private set; }

        /// <summary>
        /// Gets or sets the child stratum info if the stratum has a dependent stratum.
        /// </summary>
        public Stratum ChildStratum { get; internal set; }

        /// <summary>
        /// Sets the read-only properties from an Xml.
        /// </summary>
        /// <param name="reader">An <see cref="XmlReader" /> stream from which to deserialize
        /// the Stratum object.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Unlike Period, only one nested stratum is read. Any other child elements are not
            // consumed here.
            reader.MoveToContent();

            // Read in all the attribute values
            this.Code = reader.GetAttribute("code");
            this.Id = reader.GetAttribute("id");
            this.Name = reader.GetAttribute("label");
            this.ShortName = reader.GetAttribute("shortName");
            this.InUse = reader.GetAttributeValue<bool>(InUseAttributeName, false);
            this.IsDefault = reader.GetAttributeValue<bool>(IsDefaultAttributeName, false);

            // Read in all the child elements    
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == XmlElementName)
                {
                    this.ChildStratum = new Stratum();
                    this.ChildStratum.ReadXml(reader);
                }
            }

            // This consumes the end tag or the empty element. It assumes the child stratum was the
            // only content.
            reader.Read();
        }

        internal XObject[] ToXmlContent()
        {
            // Null Code, Name, ShortName and Id are written as empty attributes, because XAttribute
            // throws on a null value.
            return new XObject[]
            {
                new XAttribute("code", this.Code ?? string.Empty),
                new XAttribute("label", this.Name ?? string.Empty),
                new XAttribute("shortName", this.ShortName ?? string.Empty),
                new XAttribute("id", this.Id ?? string.Empty),
                this.InUse ? new XAttribute(InUseAttributeName, 1) : null,
                this.IsDefault ? new XAttribute(IsDefaultAttributeName, 1) : null,
                this.ChildStratum != null ? new XElement(Stratum.XmlElementName, this.ChildStratum.ToXmlContent()) : null
            };
        }

        /// <summary>
        /// Converts a <see cref="Stratum"/> into its Xml representation.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(this.ToXmlContent());
        }

        /// <summary>
        /// Gets the xml schema; always null.
        /// </summary>
        public XmlSchema GetSchema() => null;
    }

    /// <summary>
    /// Represents time output data for metadata response.
    /// </summary>
    public class TimeOutput : IXmlSerializable
    {
        private const string TimeElementName = "time";
        private const string IsCustomAttributeName = "isCustom";
        private const string CalendarIdAttributeName = "calendarId";
        private const string InitialBalanceElementName = "initial-balance";

        /// <summary>
        /// Defines if the calendar is custom
        /// </summary>
        public bool IsCustomCalendar { get; internal set; }

        /// <summary>
        /// Defines the id of the calendar
        /// </summary>
        public string CalendarId { get; internal set; }

        /// <summary>
        /// Defines the stratum information
        /// </summary>
        public Stratum Stratum { get; internal set; }

        /// <summary>
        /// Defines the periods in the results
        /// </summary>
        public Collection<Period> Periods { get; } = new Collection<Period>();

        /// <summary>
        /// The initial balance period if the time API request option include-initial-balances was set to True; otherwise null.
        /// </summary>
        public Period InitialBalance { get; private set; }

        /// <summary>
        /// Defines the sequence number
        /// </summary>
        public int SequenceNumber { get; private set; }

        internal TimeOutput()
        {
        }

        /// <summary>
        /// Gets the xml schema; always null.
        /// </summary>
        public XmlSchema GetSchema() => null;

        /// <summary>
        /// Read xml for getting the property values
        /// </summary>
        /// <param name="reader">xml reader</param>
        public void ReadXml(XmlReader reader)
        {
            // A missing reader returns silently instead of throwing, unlike the other ReadXml
            // methods.
            if (reader == null || reader.MoveToContent() != XmlNodeType.Element || !reader.LocalName.Equals(TimeElementName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            this.IsCustomCalendar = reader.GetAttributeValue<bool>(IsCustomAttributeName);
            this.CalendarId = reader.GetAttribute(CalendarIdAttributeName);
            this.SequenceNumber = reader.GetAttributeValue<int>("seqNo", 0);

            // An empty (self-closing) time element has no children and no end tag, so reading
            // stops once it is consumed.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // An unknown child element matches no case and is skipped.
                switch (reader.LocalName)
                {
                    // The initial-balance element is parsed as a Period, so it uses Period's
                    // attribute set.
                    case InitialBalanceElementName:
                        this.InitialBalance = new Period();
                        this.InitialBalance.ReadXml(reader);
                        break;

                    case Stratum.XmlElementName:
                        this.Stratum = new Stratum();
                        this.Stratum.ReadXml(reader);
                        break;

                    case Period.XmlElementName:
                        Period child = new Period();
                        child.ReadXml(reader);
                        this.Periods.Add(child);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write xml for saving the property values
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(new XElement(TimeOutput.TimeElementName,
                new XAttribute(TimeOutput.IsCustomAttributeName, XmlConvert.ToString(Convert.ToInt32(this.IsCustomCalendar))),
                !this.CalendarId.IsNullOrEmpty() ? new XAttribute(TimeOutput.CalendarIdAttributeName, this.CalendarId) : null,
                new XAttribute("seqNo", XmlConvert.ToString(SequenceNumber)),
                this.InitialBalance != null ? new XElement(InitialBalanceElementName, this.InitialBalance.ToXmlContent()) : null,
                this.Stratum != null ? new XElement(Stratum.XmlElementName, this.Stratum.ToXmlContent()) : null,
                Enumerable.Select(Periods, p => new XElement(Period.XmlElementName, p.ToXmlContent()))
            ));
        }
    }
}
