using Microsoft.Office.Core;
using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Stores workbook content as custom XML parts, keyed by the part ID parsed as a Guid. Every
    /// async member runs synchronously and returns a completed task.
    /// </summary>
    public class CustomXmlStorage : ICustomContentStorage<Guid>
    {
        private readonly CustomXMLParts customXMLParts;
        private readonly CustomXMLSchemaCollection customXMLSchemaCollection;

        public CustomXmlStorage(CustomXMLParts customXMLParts)
        {
            Throw.IfNull(customXMLParts, "customXMLParts");

            this.customXMLParts = customXMLParts;
        }

        /// <summary>
        /// When a schema collection is given, Add validates new parts against it; otherwise parts
        /// are added without one.
        /// </summary>
        public CustomXmlStorage(CustomXMLParts customXMLParts, CustomXMLSchemaCollection customXMLSchemaCollection) : this(customXMLParts)
        {
            this.customXMLSchemaCollection = customXMLSchemaCollection;
        }

        /// <summary>
        /// Gets the content of the custom XML part with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the custom XML part</param>
        /// <returns>The XML of the custom XML part, null if none exists</returns>
        public string GetContent(Guid id)
        {
            // An empty Guid is never looked up and always reads as "no content".
            if (id.IsEmpty())
            {
                return null;
            }
            var customXmlPart = customXMLParts.GetCustomXmlPart(id);
            return customXmlPart?.XML;
        }

        /// <inheritdoc cref="GetContent(System.Guid)"/>
        public Task<string> GetContentAsync(Guid id)
        {
            return Task.FromResult(GetContent(id));
        }

        /// <summary>
        /// Queries whether a custom XML part with the given ID exists
        /// </summary>
        /// <returns>True or False</returns>
        public bool Contains(Guid id)
        {
            var exists = false;
            if (id.IsEmpty())
            {
                return false;
            }
            var customXmlPart = customXMLParts.GetCustomXmlPart(id);
            if (customXmlPart != null)
            {
                exists = true;
            }
            return exists;
        }

        /// <inheritdoc cref="Contains(System.Guid)"/>
        public Task<bool> ContainsAsync(Guid id)
        {
            return Task.FromResult(Contains(id));
        }

        /// <summary>
        /// Finds the first custom XML part that matches the specified xml path query
        /// </summary>
        /// <param name="query">The query to use</param>
        /// <returns>The ID and content of the found part, null if none matches</returns>
        public CustomContentStorageFindResult<Guid> Find(string query)
        {
            Throw.IfNullOrWhiteSpace(query, "query");

            // Only the first part in collection order whose query selects at least one node is
            // returned. A part where SelectNodes yields null counts as no match.
            var foundXmlPart = customXMLParts.OfType<CustomXMLPart>()
                .FirstOrDefault(p => p.SelectNodes(query)?.Count > 0);

            if (foundXmlPart != null)
            {
                    // Part IDs are strings, so they are parsed back into a Guid; an ID that does
                    // not parse throws here.
                    return new CustomContentStorageFindResult<Guid>(Guid.Parse(foundXmlPart.Id), foundXmlPart.XML);
            }

            return null;
        }

        /// <inheritdoc cref="Find(string)"/>
        public Task<CustomContentStorageFindResult<Guid>> FindAsync(string query)
        {
            return Task.FromResult(this.Find(query));
        }

        /// <summary>
        /// Adds a document
        /// </summary>
        /// <param name="content">The content to add</param>
        /// <returns>The ID of the document</returns>
        public Guid Add(string content)
        {
            Throw.IfNullOrWhiteSpace(content, "content");
            // The null check decides which Add overload is used, so storages built with the
            // single-argument constructor never pass a schema collection.
            CustomXMLPart addedXmlPart = customXMLSchemaCollection == null ?
                        customXMLParts.Add(content) :
                        customXMLParts.Add(content, customXMLSchemaCollection);
            // Guid.Empty signals that no part was created, the same value the read, delete and
            // update methods treat as "not found".
            return addedXmlPart != null ? Guid.Parse(addedXmlPart.Id) : Guid.Empty;
        }

        /// <inheritdoc cref="Add(string)"/>
        public Task<Guid> AddAsync(string content)
        {
            return Task.FromResult(Add(content));
        }

        /// <summary>
        /// Deletes the given ID
        /// </summary>
        /// <param name="id">The id of the document to delete</param>
        /// <returns>True when a custom XML part is found and deleted</returns>
        public bool Delete(Guid id)
        {
            var customXmlPartWasDeleted = false;

            // Empty IDs return false without touching the parts collection, matching the behaviour
            // of Contains.
            if (id.IsEmpty())
            {
                return false;
            }

            var foundCustomXmlPart = customXMLParts.GetCustomXmlPart(id);
            if (foundCustomXmlPart != null)
            {
                foundCustomXmlPart.Delete();
                customXmlPartWasDeleted = true;
            }

            return customXmlPartWasDeleted;
        }

        /// <inheritdoc cref="Delete(Guid)"/>
        public Task<bool> DeleteAsync(Guid id)
        {
            return Task.FromResult(Delete(id));
        }

        /// <summary>
        /// Updates the content based on the Id
        /// </summary>
        /// <param name="id">The id to update</param>
        /// <param name="content">The content to use</param>
        /// <returns>True if updated, otherwise false</returns>
        public bool Update(Guid id, string content)
        {
            // Content is checked before the ID, so blank content throws even when the ID is empty.
            Throw.IfNullOrWhiteSpace(content, "content");

            var updated = false;
            // This matches the IsEmpty checks in the other methods, so an empty ID reports "not
            // updated" rather than throwing.
            if (id.Equals(Guid.Empty))
            {
                return false;
            }

            var customXmlPart = customXMLParts.GetCustomXmlPart(id);
            if (customXmlPart != null)
            {
                ReplaceXml(customXmlPart, content);
                updated = true;
            }
            return updated;
        }

        /// <inheritdoc cref="Update(System.Guid, string)"/>
        public Task<bool> UpdateAsync(Guid id, string content)
        {
            return Task.FromResult(Update(id, content));
        }

        private static void ReplaceXml(CustomXMLPart customXMLPart, string content)
        {
            // Parsing first means malformed XML throws before the existing part is changed.
            var document = System.Xml.Linq.XDocument.Parse(content);
            customXMLPart.ReplaceXml(document);
        }
    }
}
