using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Represents a sheet descriptor.
    /// </summary>
    [DebuggerDisplay("{Name}:{Id}")]
    public class Sheet : IXmlSerializable, IDeepCloneable<Sheet>, IShallowCloneable<Sheet>
    {
        /// <summary>
        /// Gets the sheet assigned object guid.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Gets the name of the sheet.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets all sheet definitions stored in the sheet object.
        /// </summary>
        public IEnumerable<ISheetDefinition> Definitions
        {
            // This exposes the live collection, so callers see later additions and removals.
            get { return this.definitions; }
        }

        /// <summary>
        /// Sheet definitions keyed by their type.
        /// </summary>
        private TypeKeyedCollection<ISheetDefinition> definitions = new TypeKeyedCollection<ISheetDefinition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class.
        /// </summary>
        /// <remarks>
        /// Marked public to satisfy IXmlSerializable.
        /// </remarks>
        public Sheet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class.
        /// </summary>
        /// <remarks>
        /// Marked internal for use by <see cref="Document"/> and <see cref="DocumentExtensions"/>.
        /// </remarks>
        /// <param name="name">The sheet name.</param>
        internal Sheet(string name) : this()
        {
            if (string.IsNullOrEmpty(name))
            {
                // Only the parameterless constructor allows a sheet without a name; it exists for
                // XML deserialization.
                throw new ArgumentException($"Value can't be null or empty.", nameof(name));
            }

            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class.
        /// </summary>
        /// <remarks>
        /// Marked internal for use by <see cref="Document"/> and <see cref="DocumentExtensions"/>.
        /// </remarks>
        /// <param name="name">The sheet name.</param>
        /// <param name="id">The sheet guid.</param>
        internal Sheet(string name, Guid id) : this(name)
        {
            this.Id = id;
        }

        /// <summary>
        /// Adds a <see cref="ISheetDefinition"/> to the sheet definitions collection.
        /// </summary>
        /// <typeparam name="TDefinition">The <see cref="ISheetDefinition"/> type.</typeparam>
        /// <param name="definition">The sheet definition object.</param>
        public void AddDefinition<TDefinition>(TDefinition definition) where TDefinition : class, ISheetDefinition
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Definitions are keyed by the static type argument, so a second definition of the
            // same type is rejected instead of replacing the first.
            if (this.definitions.Contains(typeof(TDefinition)))
            {
                throw new ArgumentException($"Definition with the same type already exists", nameof(definition));
            }

            this.definitions.Add(definition);
        }

        /// <summary>
        /// Removes the specified <see cref="ISheetDefinition"/> from the sheet collection.
        /// </summary>
        /// <typeparam name="TDefinition">The <see cref="ISheetDefinition"/> type to remove.</typeparam>
        public void RemoveDefinition<TDefinition>() where TDefinition : ISheetDefinition
        {
            // Removal goes by the type argument; removing a type that is absent is not treated as
            // an error here.
            this.definitions.Remove(typeof(TDefinition));
        }

        /// <summary>
        /// Gets the specified <see cref="ISheetDefinition"/> instance.
        /// </summary>
        /// <typeparam name="TDefinition">The <see cref="ISheetDefinition"/> object.</typeparam>
        /// <returns>Returns instance of the sheet definition with specified type.</returns>
        public TDefinition GetDefinition<TDefinition>() where TDefinition : ISheetDefinition
        {
            // The cast uses the type argument, so the requested type must match the type the
            // definition was stored under.
            return (TDefinition)this.definitions.GetValue(typeof(TDefinition));
        }

        #region ICloneable implementation
        /// <summary>
        /// Returns a copy of the sheet object.
        /// </summary>
        public Sheet DeepClone()
        {
            // The clone gets a new Id because the name-only constructor generates one, unlike
            // parts, whose clones keep their Id.
            var clone = new Sheet(this.Name);
            foreach (var sheetDefinition in this.definitions)
            {
                clone.AddDefinition(sheetDefinition.DeepClone());
            }

            return clone;
        }

        /// <summary>
        /// Returns a shallow copy of the sheet object.
        /// </summary>
        public Sheet ShallowClone()
        {
            var clone = new Sheet(this.Name);
            // The shallow clone shares the same definitions collection, so adding or removing a
            // definition on either sheet shows up in both.
            clone.definitions = this.definitions;
            return clone;
        }

        #endregion ICloneable implementation

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads identifiers and sheet definitions.
        /// </summary>
        /// <param name="reader">Source stream.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            reader.MoveToContent();
            // Id and Name come from attributes and are read before the start tag is consumed.
            this.Id = reader.GetAttributeValue<Guid>("Id");
            this.Name = reader.GetAttribute("Name");

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // None is checked as well so a truncated document ends the loop instead of spinning.
            while (reader.NodeType != XmlNodeType.EndElement
                && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                string elementName = reader.LocalName;
                switch (elementName)
                {
                    case "sheetDefinitions":
                        // Each parsed definition goes through AddDefinition, so a second
                        // definition of the same type in the XML throws.
                        foreach (var definition in GetDefinitionsFromDefinitionsXml(reader))
                        {
                            AddDefinition(definition);
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // This consumes the sheet's own end tag, leaving the reader after the element as
            // IXmlSerializable requires.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Replaces all sheet definition with the specified set.
        /// </summary>
        /// <param name="definitions">ISheetDefinitions to set.</param>
        public void SetDefinitions(IEnumerable<ISheetDefinition> definitions)
        {
            // An empty set throws, so this cannot clear all definitions; a new collection is built
            // and swapped in only after every item has been added.
            Throw.IfNullOrEmpty(definitions, nameof(definitions));

            var newDefinitions = new TypeKeyedCollection<ISheetDefinition>();
            foreach (var definition in definitions)
            {
                newDefinitions.Add(definition);
            }
            this.definitions = newDefinitions;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Attributes must be written before the child element, so the identifiers go first.
            this.WriteXmlIdentifiersOnly(writer);
            this.WriteDefinitionsXml(writer);
        }
        #endregion IXmlSerializable implementation

        #region Helpers

        internal void WriteXmlIdentifiersOnly(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            
            writer.WriteAttributeString("Id", XmlConvert.ToString(this.Id));
            writer.WriteAttributeString("Name", this.Name);
        }

        private void WriteDefinitionsXml(XmlWriter writer)
        {
            writer.WriteStartElement("sheetDefinitions");

            foreach (var definition in this.definitions)
            {
                writer.WriteStartElement(definition.ElementName);
                definition.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Parses XML element to <see cref="ISheetDefinition"/> collection.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> object.</param>
        /// <returns>The parsed <see cref="ISheetDefinition"/> collection.</returns>
        private static TypeKeyedCollection<ISheetDefinition> GetDefinitionsFromDefinitionsXml(XmlReader reader)
        {
            var collection = new TypeKeyedCollection<ISheetDefinition>();
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return collection;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Each child element name selects the definition type through the provider; an
                    // unknown name ends the whole read with an exception.
                    var sheetDefinition = DocumentDefinitionAccessor.DocumentDefinitionProvider.CreateSheetDefinition(new StringIdentity(reader.Name));
                    if (sheetDefinition == null)
                    {
                        throw new InvalidOperationException("Document definition provider couldn't create a sheet definition for " + reader.Name);
                    }
                    sheetDefinition.ReadXml(reader);
                    collection.Add(sheetDefinition);
                }
                else
                {
                    reader.Skip();
                }
                // This moves past whitespace so the loop test sees the next element or the end
                // tag.
                reader.MoveToContent();
            }

            // This consumes the closing sheetDefinitions tag, so the caller's loop goes on to any
            // later sibling elements.
            reader.ReadEndElement();
            return collection;
        }

        #endregion Helpers
    }
}
