using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Represents a Uri which can be serialised by the <see cref="System.Xml.Serialization.XmlSerializer"/>. You
    /// can convert between this type and <see cref="System.Uri"/> using implicit casting, or the ToUri() and
    /// FromUri() methods.
    /// </summary>
    /// <remarks>This class supports relative and absolute uris as well as the empty uri.</remarks>
    [Serializable]
    public class XmlUri : IXmlSerializable
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="XmlUri"/> class using the supplied <see cref="Uri"/>
        /// object.
        /// </summary>
        /// <param name="uri">The <see cref="Uri"/> object to use.</param>
        public XmlUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            this.Uri = uri;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="XmlUri"/> class.
        /// </summary>
        /// <remarks>This constructor is required by the framework and should not be called.</remarks>
        private XmlUri()
        {
            // required for IXmlSerializable
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> represented by the <see cref="XmlUri"/> object.
        /// </summary>
        public Uri Uri { get; private set; }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Text that is not a valid URI leaves Uri null instead of throwing, because TryCreate's
        /// result is ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            string xml = reader.ReadElementContentAsString();
            Uri.TryCreate(xml, UriKind.RelativeOrAbsolute, out var uri);

            this.Uri = uri;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // When Uri is null the element is written empty, and reading it back gives an empty
            // relative URI, not null.
            if (this.Uri != null)
            {
                writer.WriteValue(this.Uri.ToString());
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts this object into a new instance of the <see cref="Uri"/> class.
        /// </summary>
        /// <returns>The converted object.</returns>
        public Uri ToUri()
        {
            // Uses the implicit cast to Uri, so this returns the same Uri instance that is held.
            return this;
        }

        /// <summary>
        /// Takes a <see cref="Uri"/> object and converts it to a new instance of the <see cref="XmlUri"/> class.
        /// </summary>
        /// <param name="uri">The <see cref="Uri"/> object to convert.</param>
        /// <returns>The converted object.</returns>
        public static XmlUri FromUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Uses the implicit cast, which wraps the Uri in a new XmlUri.
            return uri;
        }

        #endregion

        #region Implicit Casts

        /// <summary>
        /// Converts an <see cref="XmlUri"/> object to a <see cref="Uri"/> object.
        /// </summary>
        /// <param name="xmlUri">The <see cref="XmlUri"/> object to convert.</param>
        /// <returns>The converted object.</returns>
        public static implicit operator Uri(XmlUri xmlUri)
        {
            // Null maps to null in both directions, so casts never throw on null.
            return xmlUri == null ? null : xmlUri.Uri;
        }

        /// <summary>
        /// Converts a <see cref="Uri"/> object to a <see cref="XmlUri"/> object.
        /// </summary>
        /// <param name="uri">The <see cref="Uri"/> object to convert.</param>
        /// <returns>The converted object.</returns>
        public static implicit operator XmlUri(Uri uri)
        {
            return uri == null ? null : new XmlUri(uri);
        }

        #endregion
    }
}
