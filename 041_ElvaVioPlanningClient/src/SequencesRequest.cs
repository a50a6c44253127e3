using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Request for sequence number API
    /// </summary>
    [XmlRoot("call")]
    public class SequencesRequest : XmlRequest<SequenceResponse>, IXmlSerializable
    {
        internal const string ApiName = "exportModelElementSequenceNumbers";

        /// <summary>
        /// Gets the target API name.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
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
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The request has no body beyond the header, so reading and writing touch only the
            // header.
            this.ReadHeader(reader);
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
            // Only the header is written; this call takes no options.
            this.WriteHeader(writer);
        }
    }
}
