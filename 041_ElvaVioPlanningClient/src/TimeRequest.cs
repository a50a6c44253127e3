using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents an API request for Time.
    /// </summary>
    [XmlRoot("call")]
    public class TimeRequest : XmlRequest<TimeResponse>, IXmlSerializable
    {
        internal const string ApiName = "exportTime";
        private const string VersionElementName = "version";
        private const string VersionIdAttributeName = "id";
        private const string VersionOptionAttributeName = "option";
        private const string OptionsElementName = "options";
        private const string IncludeLegacyInformationAttributeName = "includeLegacyInformation";
        private const string CalendarIdAttributeName = "calendarId";

        /// <summary>
        /// Gets the target API name.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }

        /// <summary>
        /// Gets the unique name of the request.
        /// </summary>
        public override string UniqueName
        {
            // Requests for different calendars get distinct unique names; a null CalendarId adds
            // nothing.
            get { return base.UniqueName + (this.CalendarId ?? string.Empty); }
        }

        /// <summary>
        /// Gets or sets a flag indicating if legacy data should be included. When true, "legacySheetTimeId" and "legacyReportTimeId" keys are added to the response.
        /// </summary>
        public bool IncludeLegacyInformation { get; set; } = true;

        /// <summary>
        /// Default ctor.
        /// </summary>
        public TimeRequest()
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TimeRequest"/> class
        /// </summary>
        /// <param name="version">Describes filter criteria for this API call.</param>
        public TimeRequest(Version version)
        {
            Version = version;
        }

        /// <summary>
        /// Gets describes filter criteria for this API call.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets or sets the Id of the calendar to use when retrieving time data. Set this to an empty string to use the default calendar for the app.
        /// </summary>
        public string CalendarId { get; set; }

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
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.ReadHeader(reader);
            // The options element is written only when it has at least one attribute, so its absence
            // means legacy information was turned off.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(TimeRequest.OptionsElementName, StringComparison.OrdinalIgnoreCase))
            {
                string includeLegacyInformation = reader.GetAttribute(TimeRequest.IncludeLegacyInformationAttributeName);
                this.IncludeLegacyInformation = includeLegacyInformation != null && XmlConvert.ToBoolean(includeLegacyInformation);
                this.CalendarId = reader.GetAttribute(TimeRequest.CalendarIdAttributeName);
            }
            else
            {
                this.IncludeLegacyInformation = false;
            }

            // If the reader is not already on a version element, it advances by exactly one node
            // and checks once more.
            if (reader.MoveToContent() != XmlNodeType.Element || !reader.LocalName.Equals(TimeRequest.VersionElementName, StringComparison.OrdinalIgnoreCase)) 
            {
                reader.Read();
            }

            if (reader.LocalName.Equals(VersionElementName, StringComparison.OrdinalIgnoreCase))
            {
                Version = reader.ToObject<Version>(() => { return new Version(); });
            }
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

            this.WriteHeader(writer);

            // The options element is written only when it has at least one attribute.
            if (this.IncludeLegacyInformation || !this.CalendarId.IsNullOrEmpty())
            {
                writer.Write(
                    new XElement(TimeRequest.OptionsElementName,
                        this.IncludeLegacyInformation ? new XAttribute(TimeRequest.IncludeLegacyInformationAttributeName, XmlConvert.ToString(1)) : null,
                        !this.CalendarId.IsNullOrEmpty() ? new XAttribute(TimeRequest.CalendarIdAttributeName, this.CalendarId) : null
                    )
                );
            }

            if (this.Version != null)
            {
                writer.WriteStartElement(VersionElementName);
                // An Id of "-1" leaves out the id attribute, and the Input option is likewise left
                // out as the default.
                if (this.Version.Id != "-1")
                {
                    writer.WriteAttributeString(VersionIdAttributeName, this.Version.Id);
                }
                if (this.Version.Option != VersionOption.Input)
                {
                    writer.WriteAttributeString(VersionOptionAttributeName, this.Version.Option.ToStringValue());
                }
                writer.WriteEndElement();
            }
        }
    }
}
