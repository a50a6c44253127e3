// Stand-in for the Office shared library's CustomXMLNode interface (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; CustomXMLNodeClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A node (element, attribute or text) of a custom XML part.
    /// </summary>
    public interface CustomXMLNode
    {
        /// <summary>
        /// Gets the name of the node without its prefix.
        /// </summary>
        string BaseName { get; }

        /// <summary>
        /// Gets or sets the value of an attribute or text node (the text of an element).
        /// </summary>
        string NodeValue { get; set; }

        /// <summary>
        /// Gets the child nodes of an element.
        /// </summary>
        CustomXMLNodes ChildNodes { get; }

        /// <summary>
        /// Gets the attributes of an element.
        /// </summary>
        CustomXMLNodes Attributes { get; }

        /// <summary>
        /// Removes a child node or attribute of this element.
        /// </summary>
        /// <param name="Child">The node to remove.</param>
        void RemoveChild(CustomXMLNode Child);

        /// <summary>
        /// Appends the XML of a subtree as the last child of this element.
        /// </summary>
        /// <param name="XML">The XML of the subtree.</param>
        void AppendChildSubtree(string XML);

        /// <summary>
        /// Appends a new element, attribute or text node to this element.
        /// </summary>
        /// <param name="Name">The name (ignored for a text node).</param>
        /// <param name="NamespaceURI">The namespace, empty for none.</param>
        /// <param name="NodeType">The kind of node.</param>
        /// <param name="NodeValue">The value of the node.</param>
        void AppendChildNode(string Name = "", string NamespaceURI = "", MsoCustomXMLNodeType NodeType = MsoCustomXMLNodeType.msoCustomXMLNodeElement, string NodeValue = "");
    }
}
