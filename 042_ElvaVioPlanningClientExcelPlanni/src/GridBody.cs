/*
 * Reads and writes a grid Body element, whose account entries sit as "I" children inside a "B"
 * container. An instance is built either from an XElement through FromXElement or by the XML
 * serializer through ReadXml. Both paths fall back to an empty sequence when the container is
 * absent. WriteXml emits the container and one element per entry, and each AccountInfo writes its
 * own content inside that element.
 */
using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Represents a grid Body element
    /// </summary>
    [XmlRoot(RootElementName)]
    public class GridBody : IXmlSerializable
    {
        private const string RootElementName = "Body";
        private const string BodyContainerElement = "B";
        private const string AccountInfoElementName = "I";

        /// <summary>
        /// Gets the collection of <see cref="AccountInfo"/> for this grid
        /// </summary>
        public IEnumerable<AccountInfo> AccountInfoCollection { get; private set; }

        /// <summary>
        /// Creates a new instance of the <see cref="GridBody"/> from an existing <see cref="XElement"/>
        /// </summary>
        public static GridBody FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var returnValue = new GridBody();
            GridBody.InitializeFromXElement(returnValue, element);

            return returnValue;
        }

        /// <inheritdoc />
        public XmlSchema GetSchema()
        {
            // No schema is supplied, so serialization depends only on ReadXml and WriteXml.
            return null;
        }

        /// <inheritdoc />
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();
            // The depth of the Body element is recorded so the fallback branch can unwind back to
            // this level before skipping.
            var depth = reader.Depth;

            // The empty result is chosen in three cases: the current element is not Body, it has
            // no B descendant, or B is self-closing, as in <Body><B/></Body>.
            if (!reader.Name.Equals(RootElementName, StringComparison.Ordinal) ||
                !reader.ReadToDescendant(BodyContainerElement) ||
                reader.IsEmptyElement)
            {
                this.AccountInfoCollection = Enumerable.Empty<AccountInfo>();
                // Returns to the starting element's level and skips past it, leaving the reader after this element.
                while (reader.Depth > depth)
                {
                    reader.Read();
                }

                reader.Skip();
                return;
            }
            else
            {
                // ToList reads every entry immediately, while the reader is still positioned on
                // the container.
                this.AccountInfoCollection = reader.GetCollection<AccountInfo>(AccountInfoElementName).ToList();
            }

            reader.Read();
        }

        /// <inheritdoc />
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement(BodyContainerElement);
            foreach (var accountInfo in this.AccountInfoCollection)
            {
                writer.WriteStartElement(AccountInfoElementName);
                accountInfo.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private static void InitializeFromXElement(GridBody gridBody, XElement element)
        {
            var bodyContainerElement = element.Element(BodyContainerElement);
            
            if (bodyContainerElement != null)
            {
                // Select is deferred, so AccountInfo.FromXElement runs again each time the
                // collection is enumerated, and the result stays tied to the source element.
                gridBody.AccountInfoCollection = bodyContainerElement
                    .Elements(AccountInfoElementName)
                    .Select(AccountInfo.FromXElement);
            }
            else
            {
                gridBody.AccountInfoCollection = Enumerable.Empty<AccountInfo>();
            }
        }
    }
}
