/*
 * Stores a browser width and height per URL for XML serialization, gathered in a collection keyed
 * by URL.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    [XmlRoot(XmlElementName)]
    [Serializable]
    public class WebBrowserSizeCollection : KeyedCollection<Uri, WebBrowserSize>
    {
        public const string XmlElementName = "BrowserSizes";

        /// <summary>
        /// The key comes from the wrapped XmlUri; a null item or a null XmlUri gives a null key.
        /// </summary>
        protected override Uri GetKeyForItem(WebBrowserSize item) => item?.Url;
    }

    [Serializable]
    public sealed class WebBrowserSize
    {
        private WebBrowserSize()
        {
        }

        public WebBrowserSize(Uri url, double width, double height)
        {
            this.XmlUri = new XmlUri(url);
            this.Height = height;
            this.Width = width;
        }

        public XmlUri XmlUri { get; set; }

        /// <summary>
        /// Derived from XmlUri and not serialized itself; the XmlUri property carries the address
        /// in the XML.
        /// </summary>
        [XmlIgnore]
        public Uri Url => this.XmlUri?.Uri;

        public double Height { get; set; }

        public double Width { get; set; }
    }
}
