// Stand-in for the custom XML part collection of an Office document (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps a document's
// parts in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CustomXMLParts"/>.
    /// </summary>
    public class CustomXMLPartsClass : CustomXMLParts
    {
        private readonly List<CustomXMLPartClass> parts = new List<CustomXMLPartClass>();

        /// <summary>
        /// The host application of the document, handed to its parts.
        /// </summary>
        private readonly object application;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomXMLPartsClass"/> class.
        /// </summary>
        public CustomXMLPartsClass()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomXMLPartsClass"/> class for a document
        /// of the given host application.
        /// </summary>
        /// <param name="application">The host application.</param>
        public CustomXMLPartsClass(object application)
        {
            this.application = application;
        }

        /// <inheritdoc />
        public int Count => this.parts.Count;

        /// <inheritdoc />
        public CustomXMLPart Add(string XML = null, object SchemaCollection = null)
        {
            var part = new CustomXMLPartClass("{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", XML ?? string.Empty, p => this.parts.Remove(p), this.application);
            this.parts.Add(part);
            return part;
        }

        /// <summary>
        /// Adds a part that a document file holds, with the id it was stored under, as the host
        /// loads a file's parts.
        /// </summary>
        /// <param name="id">The stored id of the part, a GUID in braces.</param>
        /// <param name="xml">The XML of the part.</param>
        /// <returns>The part.</returns>
        public CustomXMLPart Load(string id, string xml)
        {
            var part = new CustomXMLPartClass(id, xml, p => this.parts.Remove(p), this.application);
            this.parts.Add(part);
            return part;
        }

        /// <inheritdoc />
        public CustomXMLPart SelectByID(string Id)
        {
            return this.parts.FirstOrDefault(p => string.Equals(p.Id, Id, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.parts.ToArray().GetEnumerator();
        }
    }
}
