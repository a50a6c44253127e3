/*
 * Declares the exportCalendar call as an XmlRequest typed to CalendarResponse; it adds nothing
 * beyond the call name.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents a request for Calendars
    /// </summary>
    [XmlRoot("call")]
    public class CalendarRequest : XmlRequest<CalendarResponse>
    {
        protected override string InternalMethodName
        {
            get
            {
                return "exportCalendar";
            }
        }
    }
}
