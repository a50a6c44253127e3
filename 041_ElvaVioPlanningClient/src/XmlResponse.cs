using System;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Base for every response read from a "response" element: success is an attribute of the
    /// root, then come the errors, messages and effective date, then the output.
    /// </summary>
    [XmlRoot(RootElementName)]
    public abstract class XmlResponse : Response
    {
        internal const string RootElementName = "response";
        public const string OutputElementName = "output";
        private const string SuccessAttributeName = "success";
        private const string ErrorElementName = "error";
        private const string MessagesElementName = "messages";
        private const string MessageElementName = "message";
        private const string EffectiveDateElementName = "effectiveDate";

        protected XmlResponse()
        {
        }

        protected XmlResponse(bool success)
            : base(success)
        {
        }

        /// <summary>
        /// Reads the success attribute and the errors, messages and effective date that open the
        /// response, leaving the reader on the next node (the output, if any).
        /// </summary>
        /// <param name="reader">The reader positioned on the response element</param>
        protected void ReadHeader(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            string success = reader.GetAttribute(SuccessAttributeName);
            this.Success = !string.IsNullOrEmpty(success) && XmlConvert.ToBoolean(success);

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName.Equals(MessagesElementName, StringComparison.Ordinal))
                {
                    var messages = new MessageCollection();
                    messages.ReadXml(reader);
                    this.Messages = messages;
                }
                else if (reader.LocalName.Equals(ErrorElementName, StringComparison.Ordinal))
                {
                    // An error element holds message elements like the messages element does.
                    this.Errors = this.Errors ?? new MessageCollection();
                    using (XmlReader errorReader = reader.ReadSubtree())
                    {
                        errorReader.MoveToContent();
                        while (errorReader.Read())
                        {
                            if (errorReader.NodeType == XmlNodeType.Element && errorReader.LocalName.Equals(MessageElementName, StringComparison.Ordinal))
                            {
                                var message = new Message();
                                message.ReadXml(errorReader.ReadSubtree());
                                this.Errors.Add(message);
                            }
                        }
                    }

                    reader.Read();
                }
                else if (reader.LocalName.Equals(EffectiveDateElementName, StringComparison.Ordinal))
                {
                    this.EffectiveDate = reader.ReadElementContentAsString();
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the success attribute, then the errors, messages and effective date.
        /// </summary>
        /// <param name="writer">The writer, inside the response element</param>
        protected void WriteHeader(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(SuccessAttributeName, XmlConvert.ToString(this.Success));

            if (this.ShouldSerializeErrors())
            {
                writer.WriteStartElement(ErrorElementName);
                this.Errors.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.ShouldSerializeMessages())
            {
                writer.WriteStartElement(MessagesElementName);
                this.Messages.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(this.EffectiveDate))
            {
                writer.WriteElementString(EffectiveDateElementName, this.EffectiveDate);
            }
        }
    }
}
