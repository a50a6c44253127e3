/*
 * Base for API replies: a success flag, optional error and message lists, and an effective date,
 * with both lists left out of XML when null or empty.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public abstract class Response
    {
        [XmlAttribute("success")]
        public bool Success { get; set; }

        [XmlElement("error")]
        public MessageCollection Errors { get; set; }

        [XmlElement("messages")]
        public MessageCollection Messages { get; set; } = new MessageCollection();

        protected Response()
        {
        }

        protected Response(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// XmlSerializer calls these ShouldSerialize methods; a null list or zero count returns
        /// false and omits the element.
        /// </summary>
        public bool ShouldSerializeMessages()
        { 
            return Messages?.Count > 0;
        }

        public bool ShouldSerializeErrors()
        {
            return Errors?.Count > 0;
        }

		/// <summary>
		/// Reserved for response
		/// </summary>
		[XmlElement("effectiveDate")]
        [DefaultValue("")]
        public string EffectiveDate { get; set; }
    }
}
