/*
 * Holds one cell note as an id and value pair read from the attributes of a "cn" element. ReadXml
 * loads the whole element through XNode.ReadFrom, which moves the reader past it, then checks the
 * name with AssertName and takes the two attributes. FromXElement does the same for an element
 * that is already loaded. WriteXml writes only the two attributes, so the caller must open and
 * close the element around it.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    // This type doesn't correspond to any type ('CellNotesInfo') on the server side.  This type is only for storing state and json serialization purpose.
    public class CellNote : IXmlSerializable
    {
        private const string RootElementName = "cn";
        private const string IdAttributeName = "id";
        private const string ValueAttributeName = "value";

        public string Id { get; private set; }

        public string Value { get; private set; }

        public static CellNote FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            CellNote cellNote = new CellNote();
            InitializeFromXElement(cellNote, element);

            return cellNote;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // XNode.ReadFrom needs the reader on a node. Taking the whole subtree in one call
            // leaves the reader after the element, so no extra Read is needed.
            XElement element = XNode.ReadFrom(reader) as XElement;
            element.AssertName(RootElementName);
            InitializeFromXElement(this, element);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, Id);
            writer.WriteAttributeString(ValueAttributeName, Value);
        }

        private static void InitializeFromXElement(CellNote cellNote, XElement element)
        {
            // A missing attribute gives null, and WriteXml then writes that attribute with no
            // value.
            cellNote.Id = element.Attribute(IdAttributeName)?.Value;
            cellNote.Value = element.Attribute(ValueAttributeName)?.Value;
        }
    }
}
