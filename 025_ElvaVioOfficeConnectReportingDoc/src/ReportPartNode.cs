using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// A part in a hierarchy of parts: the part, the entities that link it to its parent, and for a
    /// root, the options its hierarchy expands with. Nodes are compared by part id by the sheet.
    /// </summary>
    internal class ReportPartNode
    {
        private const string ElementName = "partNode";
        private const string PartIdAttributeName = "partId";
        private const string AdapterIdAttributeName = "adapterId";
        private const string ParentEntitiesElementName = "parentEntities";
        private const string OptionsElementName = "options";

        /// <summary>
        /// Used when the node is read from XML.
        /// </summary>
        public ReportPartNode()
        {
        }

        public ReportPartNode(ReportPart part)
            : this(part, Enumerable.Empty<EntityIdentity>())
        {
        }

        public ReportPartNode(ReportPart part, IEnumerable<EntityIdentity> parentEntities)
        {
            this.Part = part ?? throw new ArgumentNullException(nameof(part));
            this.ParentEntities = (parentEntities ?? Enumerable.Empty<EntityIdentity>()).ToList();
        }

        public ReportPartNode(ReportPart part, IEnumerable<EntityIdentity> parentEntities, HierarchyOptions options)
            : this(part, parentEntities)
        {
            this.HierarchyOptions = options;
        }

        public ReportPart Part { get; private set; }

        public IEnumerable<EntityIdentity> ParentEntities { get; private set; } = Enumerable.Empty<EntityIdentity>();

        public HierarchyOptions HierarchyOptions { get; private set; }

        /// <summary>
        /// Copies the node onto the cloned part with the same id.
        /// </summary>
        public ReportPartNode DeepClone(IDictionary<Guid, ReportPart> clonedParts)
        {
            if (clonedParts == null)
            {
                throw new ArgumentNullException(nameof(clonedParts));
            }

            return new ReportPartNode(clonedParts[this.Part.Id], this.ParentEntities, this.HierarchyOptions?.DeepClone());
        }

        /// <summary>
        /// Writes the whole "partNode" element that <see cref="ReadXml"/> reads.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString(PartIdAttributeName, XmlConvert.ToString(this.Part.Id));

            // The parent entities are read back by the adapter of the part's criteria.
            int? adapterId = this.Part.Criteria?.ElementSets.FirstOrDefault()?.AdapterId;
            if (adapterId.HasValue && this.ParentEntities.Any())
            {
                new XElement(ParentEntitiesElementName,
                    new XAttribute(AdapterIdAttributeName, XmlConvert.ToString(adapterId.Value)),
                    this.ParentEntities.Select(e => e.ToXml())).WriteTo(writer);
            }

            this.HierarchyOptions?.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the "partNode" element the reader is on, taking the part from
        /// <paramref name="getPart"/> by id, and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader, Func<Guid, ReportPart> getPart)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var element = (XElement)XNode.ReadFrom(reader);
            this.Part = getPart?.Invoke(element.GetAttributeValue(PartIdAttributeName, Guid.Empty));

            XElement parentEntitiesElement = element.Element(ParentEntitiesElementName);
            if (parentEntitiesElement != null)
            {
                var context = new ElementDeserializationContext(parentEntitiesElement.GetAttributeValue<int>(AdapterIdAttributeName));
                this.ParentEntities = parentEntitiesElement.Elements().Select(e => e.ToEntityIdentity(context)).Where(e => e != null).ToList();
            }

            XElement optionsElement = element.Element(OptionsElementName);
            if (optionsElement != null)
            {
                var options = new HierarchyOptions();
                using (XmlReader optionsReader = optionsElement.CreateReader())
                {
                    optionsReader.MoveToContent();
                    options.ReadXml(optionsReader);
                }

                this.HierarchyOptions = options;
            }

            // A node whose part is missing from the sheet can't be kept.
            if (this.Part == null)
            {
                throw new InvalidOperationException("The hierarchy node refers to a part that doesn't exist.");
            }
        }
    }
}
