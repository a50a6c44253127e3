using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines an Excel Planning Sheet result element containing time structure of the sheet
    /// </summary>
    [XmlRoot("time")]
    public class Time : IXmlSerializable
    {
        private const string TimeElementName = "time";
        private const string CalendarElementName = "calendar";
        private const string SelectedCalendarIdAttributeName = "selected-calendar-id";

        private string selectedCalendarId;
        private List<Calendar> alternateCalendars = new List<Calendar>();

        /// <summary>
        ///  Initializes a new instance of the Time class.
        /// </summary>
        /// <param name="calendar">The calendar to select by default</param>
        public Time(Calendar calendar)
        {
            if (calendar == null)
            {
                // The argument name is "calendar", which is the same as the parameter's name.
                throw new ArgumentNullException(CalendarElementName);
            }

            this.selectedCalendarId = calendar.Id;
            this.Calendar = calendar;
        }

        /// <summary>
        /// Initializes a new instance of the Time class.
        /// </summary>
        public Time()
        {
        }

        /// <summary>
        /// Gets the main calendar associated with the sheet.
        /// </summary>
        [XmlElement("calendar")]
        public Calendar Calendar { get; private set; }

        /// <summary>
        /// Implements IXmlSerializable. Returns the XML schema for the type.
        /// </summary>
        /// <returns>Null, since there is no schema object model.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Sets the main calendar for the sheet.
        /// </summary>
        /// <param name="calendar">The calendar object</param>
        public void SetCalendar(Calendar calendar)
        {
            this.Calendar = calendar;
        }

        /// <summary>
        /// Read the time element and populate the header calendar and the other child calendars.
        /// </summary>
        /// <param name="reader">The reader object</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();

            // The name comparison is culture-sensitive, so it is not a strict ordinal match.
            if (!reader.LocalName.Equals(TimeElementName, StringComparison.CurrentCulture))
            {
                throw new ElvaVio.Common.XmlFormatException("Expected time element");
            }

            selectedCalendarId = reader.GetAttribute(SelectedCalendarIdAttributeName);

            // Steps inside time. The selected-calendar-id attribute has already been captured.
            reader.Read();

            while (reader.MoveToContent() != XmlNodeType.EndElement ||
                   !string.Equals(reader.LocalName, TimeElementName, StringComparison.InvariantCulture))
            {
                var calendar = new Calendar();
                // Calendar.ReadXml must advance the reader, or this loop never ends.
                calendar.ReadXml(reader);

                if (calendar.IsDefault)
                {
                    // If several calendars are flagged default, the last one wins and the earlier
                    // ones are dropped.
                    Calendar = calendar;
                }
                else
                {
                    alternateCalendars.Add(calendar);
                }
            }

            // Consumes the closing time tag.
            reader.Read();
        }

        /// <summary>
        /// Creates a time XML container, and adds calendars to it in the proper format.
        /// </summary>
        /// <param name="writer">The writer stream object to persist the calendar information</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(SelectedCalendarIdAttributeName, selectedCalendarId);

            WriteCalendar(writer, Calendar);
            foreach (var calendar in alternateCalendars)
            {
                WriteCalendar(writer, calendar);
            }
        }

        private static void WriteCalendar(XmlWriter writer, Calendar calendar)
        {
            writer.WriteStartElement(CalendarElementName);
            calendar.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
