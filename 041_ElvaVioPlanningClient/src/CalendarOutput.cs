using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines calendar output
    /// </summary>
    public class CalendarOutput
    {
        /// <summary>
        /// Gets the calendars.
        /// </summary>
        [XmlArray("calendars")]
        [XmlArrayItem("calendar")]
        public Collection<Calendar> Calendars { get; } = new Collection<Calendar>();
    }
}
