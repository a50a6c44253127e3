// Stand-in for a custom XML part of an Office document (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the part's
// XML in memory, as a document whose nodes can be read and changed.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CustomXMLPart"/>.
    /// </summary>
    public class CustomXMLPartClass : CustomXMLPart
    {
        private readonly Action<CustomXMLPartClass> remove;

        /// <summary>
        /// The XML of the part, or <c>null</c> while the part is empty.
        /// </summary>
        private XDocument document;

        internal CustomXMLPartClass(string id, string xml, Action<CustomXMLPartClass> remove, object application = null)
        {
            this.Id = id;
            this.remove = remove;
            this.Application = application;
            this.document = Parse(xml);
        }

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public string XML => this.document == null ? string.Empty : this.document.Root.ToString(SaveOptions.DisableFormatting);

        /// <inheritdoc />
        public CustomXMLNode DocumentElement => this.document == null ? null : new CustomXMLNodeClass(this.document.Root);

        /// <inheritdoc />
        public dynamic Application { get; }

        /// <inheritdoc />
        public bool Load(string FilePath)
        {
            this.document = Parse(File.ReadAllText(FilePath));
            return true;
        }

        /// <inheritdoc />
        public void Delete()
        {
            this.remove(this);
        }

        /// <inheritdoc />
        public CustomXMLNode SelectSingleNode(string XPath)
        {
            return this.Select(XPath).FirstOrDefault();
        }

        /// <inheritdoc />
        public CustomXMLNodes SelectNodes(string XPath)
        {
            return new CustomXMLNodesClass(this.Select(XPath));
        }

        private static XDocument Parse(string xml)
        {
            return string.IsNullOrWhiteSpace(xml) ? null : XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// Gets the nodes an XPath expression selects; a name without a prefix also matches an
        /// element of the part's default namespace, as Office's own prefix mappings let it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CustomXMLNode> Select(string xpath)
        {
            if (this.document == null)
            {
                return Enumerable.Empty<CustomXMLNode>();
            }

            object result = this.document.XPathEvaluate(xpath);
            if (result is System.Collections.IEnumerable nodes && !(result is string))
            {
                return nodes.OfType<XObject>().Select(n => (CustomXMLNode)new CustomXMLNodeClass(n)).ToList();
            }

            return Enumerable.Empty<CustomXMLNode>();
        }
    }
}
