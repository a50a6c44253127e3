// Stand-in for a node of a custom XML part (office.dll, namespace Microsoft.Office.Core). The
// Office host programs cannot run here; this class is a node of the part's in-memory XML document:
// changes made through it change the part.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CustomXMLNode"/> over an element, attribute or text of the part's XML.
    /// </summary>
    public class CustomXMLNodeClass : CustomXMLNode
    {
        internal CustomXMLNodeClass(XObject node)
        {
            this.Node = node ?? throw new ArgumentNullException(nameof(node));
        }

        /// <inheritdoc />
        public string BaseName
        {
            get
            {
                switch (this.Node)
                {
                    case XElement element:
                        return element.Name.LocalName;
                    case XAttribute attribute:
                        return attribute.Name.LocalName;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <inheritdoc />
        public string NodeValue
        {
            get
            {
                switch (this.Node)
                {
                    case XElement element:
                        return element.Value;
                    case XAttribute attribute:
                        return attribute.Value;
                    case XText text:
                        return text.Value;
                    default:
                        return string.Empty;
                }
            }

            set
            {
                switch (this.Node)
                {
                    case XElement element:
                        element.Value = value ?? string.Empty;
                        break;
                    case XAttribute attribute:
                        attribute.Value = value ?? string.Empty;
                        break;
                    case XText text:
                        text.Value = value ?? string.Empty;
                        break;
                }
            }
        }

        /// <inheritdoc />
        public CustomXMLNodes ChildNodes => new CustomXMLNodesClass(
            (this.Node as XElement)?.Nodes().Where(n => n is XElement || n is XText).Select(n => (CustomXMLNode)new CustomXMLNodeClass(n))
            ?? Enumerable.Empty<CustomXMLNode>());

        /// <inheritdoc />
        public CustomXMLNodes Attributes => new CustomXMLNodesClass(
            (this.Node as XElement)?.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => (CustomXMLNode)new CustomXMLNodeClass(a))
            ?? Enumerable.Empty<CustomXMLNode>());

        /// <summary>
        /// Gets the node of the XML document.
        /// </summary>
        internal XObject Node { get; }

        /// <inheritdoc />
        public void RemoveChild(CustomXMLNode Child)
        {
            var child = (CustomXMLNodeClass)Child;
            if (child.Node.Parent != this.Node)
            {
                throw new ArgumentException("The node is no child of this node.", nameof(Child));
            }

            switch (child.Node)
            {
                case XAttribute attribute:
                    attribute.Remove();
                    break;
                case XNode node:
                    node.Remove();
                    break;
            }
        }

        /// <inheritdoc />
        public void AppendChildSubtree(string XML)
        {
            this.Element.Add(XElement.Parse(XML));
        }

        /// <inheritdoc />
        public void AppendChildNode(string Name = "", string NamespaceURI = "", MsoCustomXMLNodeType NodeType = MsoCustomXMLNodeType.msoCustomXMLNodeElement, string NodeValue = "")
        {
            XName name = string.IsNullOrEmpty(Name) ? null : XName.Get(Name, NamespaceURI ?? string.Empty);
            switch (NodeType)
            {
                case MsoCustomXMLNodeType.msoCustomXMLNodeAttribute:
                    this.Element.SetAttributeValue(name, NodeValue ?? string.Empty);
                    break;
                case MsoCustomXMLNodeType.msoCustomXMLNodeText:
                    this.Element.Add(new XText(NodeValue ?? string.Empty));
                    break;
                default:
                    this.Element.Add(new XElement(name, NodeValue ?? string.Empty));
                    break;
            }
        }

        private XElement Element => this.Node as XElement ?? throw new InvalidOperationException("Only an element has children.");
    }
}
