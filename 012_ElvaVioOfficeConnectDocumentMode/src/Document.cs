using ElvaVio.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// A container class to aggregate all sheet and document level components in a single container.
    /// </summary>
    [DebuggerDisplay("{Name}:{Id}")]
    [XmlRoot("document")]
    public class Document : IXmlSerializable
    {
        private const int LatestDocumentVersion = 1;
        private readonly TypeKeyedCollection<IDocumentDefinition> definitions = new TypeKeyedCollection<IDocumentDefinition>();
        private readonly SheetCollection sheets = new SheetCollection();
        private readonly ConcurrentDictionary<Guid, bool> loadedSheets = new ConcurrentDictionary<Guid, bool>();
        private readonly KeyedAsyncLock<Guid> sheetLoadLocks = new KeyedAsyncLock<Guid>();

        private ISheetProvider sheetProvider;
        private IReadOnlyCollection<SheetIdentity> sheetIdentities;

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the individual who created the document.
        /// </summary>
        /// <value>
        /// The original author.
        /// </value>
        public string CreatedBy { get; set; } = Environment.UserName;

        /// <summary>
        /// Gets or sets the individual who modified the document.
        /// </summary>
        /// <value>
        /// The last author.
        /// </value>
        public string ModifiedBy { get; set; } = Environment.UserName;

        /// <summary>
        /// Gets or sets the date the document was created.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime CreatedDate { get; private set; } = DateTime.Now;

        /// <summary>
        /// Gets or sets the date the document was modified.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Gets the definitions.
        /// </summary>
        /// <value>
        /// The definitions.
        /// </value>
        public IEnumerable<IDocumentDefinition> Definitions => definitions;

        /// <summary>
        /// Sheets in the document
        /// </summary>
        public IReadOnlyCollection<SheetIdentity> SheetIdentities =>
            sheetIdentities ?? (sheetIdentities = sheets.Select(s => new SheetIdentity(s.Name, s.Id)).ToList().AsReadOnly());

        /// <summary>
        /// Returns an enumerable of all sheets with definitions, blocks until all sheets are loaded
        /// </summary>
        public IReadOnlyCollection<Sheet> Sheets => GetSheetsAsync().ToListAsync().GetAwaiter().GetResult();

        /// <summary>
        /// Asynchronous enumeration of all sheets in the document.
        /// Returns sheets asynchronously by attempting an asynchronous load of definitions
        /// This includes sheets that have already been loaded.
        /// </summary>
        public async IAsyncEnumerable<Sheet> GetSheetsAsync()
        {
            foreach (var sheetIdentity in SheetIdentities)
            {
                Sheet sheet;
                sheet = await GetSheetAsync(sheetIdentity.Id).ConfigureAwait(false);

                yield return sheet;
            }
        }

        /// <summary>
        /// Gets the document's schema. This is always null.
        /// </summary>
        /// <returns><see langword="null"/>.</returns>
        public XmlSchema GetSchema()
        {
            // Not required to change the structure so return null.
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Document"/> class.
        /// </summary>
        public Document()
        {
            Id = Guid.NewGuid();
            Version = LatestDocumentVersion;
            sheetProvider = new SheetProvider();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Document"/> class.
        /// </summary>
        /// <param name="createdDate">Creation date. Useful for replaying document creation deterministically.</param>
        public Document(DateTime createdDate) : this()
        {
            CreatedDate = createdDate;
        }

        /// <summary>
        /// Adds the sheet.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <returns>
        /// An instance of a Sheet
        /// </returns>
        public Sheet AddSheet(string sheetName)
        {
            return AddSheet(sheetName, Guid.Empty, false);
        }

        /// <summary>
        /// Adds a sheet with a specific id. This is useful for deserializing a document.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="sheetId">Id of the sheet.</param>
        /// <returns>Retuns a sheet with the given name and sheetId.</returns>
        public Sheet AddSheet(string sheetName, Guid sheetId)
        {
            return AddSheet(sheetName, sheetId, true);
        }

        /// <summary>
        /// Adds the specific sheet to the collection.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        public void AddSheet(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (sheets.Contains(sheet.Id))
            {
                throw new InvalidOperationException("A sheet with the same Id already exists in the document.");
            }

            sheetIdentities = null;
            sheets.Add(sheet);
            OnSheetAdded(sheet);
        }

        /// <summary>
        /// Adds the sheet with the specified name and Id.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="sheetId">Id of the sheet.</param>
        /// <param name="useThisGuid">Whether to use the given guid or get a new one.</param>
        /// <returns>A new sheet object.</returns>
        /// <exception cref="System.ArgumentException">
        /// Value can't be null empty or empty. - sheetName
        /// or
        /// Sheet with the same ID already exists. - sheetId
        /// </exception>
        private Sheet AddSheet(string sheetName, Guid sheetId, bool useThisGuid)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value can't be null empty or empty.", nameof(sheetName));
            }

            if (sheets.Contains(sheetId))
            {
                throw new ArgumentException("Sheet with the same ID already exists.", nameof(sheetId));
            }

            var sheet = useThisGuid ? new Sheet(sheetName,sheetId) : new Sheet(sheetName);

            AddSheet(sheet);
            return sheet;
        }


        /// <summary>
        /// Removes the sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        public void RemoveSheet(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            sheetIdentities = null;
            sheets.Remove(sheet);
            OnSheetRemoved(sheet);
        }

        /// <summary>
        /// Removes the sheet.
        /// </summary>
        /// <param name="sheetId">The sheet to remove.</param>
        public async Task RemoveSheetAsync(Guid sheetId)
        {
            Sheet sheet = await GetSheetAsync(sheetId).ConfigureAwait(false);
            if (sheet == null)
            {
                return;
            }
            RemoveSheet(sheet);
        }

        /// <summary>
        /// Gets a sheet by its id. If the <see cref="Sheet"/> with the given <paramref name="id"/>
        /// is not found then null will be returned.
        /// </summary>
        /// <param name="id">The Id of the <see cref="Sheet"/>.</param>
        /// <returns>The <see cref="Sheet"/> or null if not found.</returns>
        public async Task<Sheet> GetSheetAsync(Guid id)
        {
            Sheet sheet = sheets.GetSheet(id);
            if (id != Guid.Empty)
            {
                using (await sheetLoadLocks.LockAsync(id).ConfigureAwait(false))
                {
                    if (!loadedSheets.ContainsKey(id))
                    {
                        Sheet defsSheet = await sheetProvider.GetSheetAsync(id).ConfigureAwait(false);
                        if (defsSheet != null && !defsSheet.Definitions.IsNullOrEmpty())
                        {
                            sheet.SetDefinitions(defsSheet.Definitions);
                        }
                        loadedSheets.TryAdd(id, true);
                    }
                }
            }
            return sheet;
        }

        /// <summary>
        /// Gets the sheets asynchronously.
        /// </summary>
        /// <param name="sheetIds">The sheet ids.</param>
        public async IAsyncEnumerable<Sheet> GetSheetsAsync(IEnumerable<Guid> sheetIds)
        {
            Throw.IfNull(sheetIds, nameof(sheetIds));
            foreach (var sheetId in sheetIds)
            {
                yield return await GetSheetAsync(sheetId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The unique Xpath for a Document
        /// </summary>
        public static string UniqueXPath { get; } = "/document/documentDefinitions";

        /// <summary>
        /// Sets the sheet provider.
        /// </summary>
        /// <param name="provider">The provider to be used when loading/saving sheets.</param>
        public void SetSheetProvider(ISheetProvider provider)
        {
            sheetProvider = Throw.IfNull(provider, nameof(provider));
            loadedSheets.Clear();
        }

        /// <summary>
        /// Adds or overrides a document definition.
        /// This can also be used to replace definition TDefinition with another instance.
        /// </summary>
        /// <typeparam name="TDefinition">The type used to register the document definition which is <see cref="IDocumentDefinition"/>.</typeparam>
        /// <param name="definition">The definition.</param>
        public void AddDefinition<TDefinition>(TDefinition definition) where TDefinition : class, IDocumentDefinition
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (definitions.Contains(typeof(TDefinition)))
            {
                throw new ArgumentException("Definition with the same type already exists", nameof(definition));
            }

            definitions.Add(definition);
        }

        /// <summary>
        /// Removes a document definition.
        /// </summary>
        public void RemoveDefinition<TDefinition>() where TDefinition : IDocumentDefinition
        {
            definitions.Remove(typeof(TDefinition));
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <typeparam name="TDefinition">The type of the definition.</typeparam>
        public TDefinition GetDefinition<TDefinition>() where TDefinition : IDocumentDefinition
        {
            return (TDefinition)definitions.GetValue(typeof(TDefinition));
        }

        /// <summary>
        /// Resets the document identifier.
        /// </summary>
        [SuppressMessage("Performance", "CA1721", Justification = "This is not a getter only property but a function with side effects")]
        public void ResetDocumentIdAndDates()
        {
            Id = Guid.NewGuid();
            CreatedDate = DateTime.Now;
            ModifiedDate = DateTime.Now;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();

            Id = reader.GetAttributeValue<Guid>("Id");
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement(); // <document>
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                switch (reader.LocalName)
                {
                    case "name":
                        Name = reader.ReadElementContentAsString();
                        break;
                    case "version":
                        Version = reader.GetElementValue<int>();
                        break;
                    case "createdBy":
                        CreatedBy = reader.ReadElementContentAsString();
                        break;
                    case "modifiedBy":
                        ModifiedBy = reader.ReadElementContentAsString();
                        break;
                    case "createdDate":
                        CreatedDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                        break;
                    case "modifiedDate":
                        ModifiedDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                        break;
                    case "sheets":
                        this.ReadSheetsXml(reader);
                        break;
                    case "documentDefinitions":
                        this.ReadDefinitionsXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement(); // </document>
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            this.WriteXml(writer, false);
        }

        /// <summary>
        /// Serializes all sheet and document definitions to XML.
        /// </summary>
        /// <param name="writer"></param>
        /// <exception cref="ArgumentNullException">Thrown if the writer is null.</exception>
        public void SerializeToXmlWithSheetDefinitions(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartDocument();
            writer.WriteStartElement("document");

            this.WriteXml(writer, true);

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        internal void WriteXmlIdentifiersOnly(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString("Id", XmlConvert.ToString(Id));
            writer.WriteAttributeString("Name", Name);
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="includeSheetDefinitions">If true, sheet definitions will be included in serialization</param>
        /// <exception cref="ArgumentNullException">If the writer is null.</exception>
        private void WriteXml(XmlWriter writer, bool includeSheetDefinitions)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString("Id", XmlConvert.ToString(Id));

            if (Name != null)
            {
                writer.WriteElementString("name", Name);
            }

            writer.WriteElementString("version", XmlConvert.ToString(Version));

            if (CreatedBy != null)
            {
                writer.WriteElementString("createdBy", CreatedBy);
            }
            if (ModifiedBy != null)
            {
                writer.WriteElementString("modifiedBy", ModifiedBy);
            }
            writer.WriteElementString("createdDate", XmlConvert.ToString(CreatedDate.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));
            writer.WriteElementString("modifiedDate", XmlConvert.ToString(ModifiedDate.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));

            this.WriteSheetsXml(writer, includeSheetDefinitions);
            this.WriteDefinitionsXml(writer);
        }

        private void WriteSheetsXml(XmlWriter writer, bool includeSheetDefinitions)
        {
            writer.WriteStartElement("sheets");
            foreach (var item in sheets)
            {
                writer.WriteStartElement("sheet");
                if (includeSheetDefinitions)
                {
                    item.WriteXml(writer);
                }
                else
                {
                    item.WriteXmlIdentifiersOnly(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void ReadSheetsXml(XmlReader reader)
        {
            var list = reader.GetCollection<Sheet>("sheet");
            foreach (var sheet in list)
            {
                sheets.Add(sheet);
            }
        }

        private void WriteDefinitionsXml(XmlWriter writer)
        {
            writer.WriteStartElement("documentDefinitions");
            foreach (var definition in this.definitions)
            {
                writer.WriteStartElement(definition.ElementName);
                definition.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void ReadDefinitionsXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement(); // <definitions>
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                var documentDefinition = DocumentDefinitionAccessor.DocumentDefinitionProvider.CreateDocumentDefinition(new StringIdentity(reader.Name));
                if (documentDefinition == null)
                {
                    throw new InvalidOperationException($"Document definition provider couldn't create a document definition for {reader.Name}");
                }

                documentDefinition.ReadXml(reader);
                definitions.Add(documentDefinition);
            }
            reader.ReadEndElement(); // </documentDefinitions>
        }

        /// <summary>
        /// When a sheet is added to the document, all of the document definitions will add a definition to that sheet.
        /// </summary>
        /// <param name="sheet">The sheet</param>
        private void OnSheetAdded(Sheet sheet)
        {
            foreach (var documentDefinition in definitions)
            {
                documentDefinition.OnSheetAdded(sheet);
            }
        }

        /// <summary>
        /// Callde when a sheet is removed from a document. Allows removing any sheet specific definitions.
        /// </summary>
        /// <param name="sheet"></param>
        private void OnSheetRemoved(Sheet sheet)
        {
            foreach (var documentDefinitions in this.definitions)
            {
                documentDefinitions.OnSheetRemoved(sheet);
            }
        }
    }
}
