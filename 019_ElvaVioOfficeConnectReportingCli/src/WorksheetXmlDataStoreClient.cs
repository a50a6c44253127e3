using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Core;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Stores content by storing a custom xml part for a given worksheet using the given sheetContent
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class WorksheetXmlDataStoreClient<T> : IDataStoreClient<T>
        where T : class, new()
    {
        /// <summary>
        /// Gets or sets the serializer used to deserialize a compressed xml container instance as an xml string.
        /// </summary>
        private readonly XmlSerializer compressedXmlContainerSerializer = new XmlSerializer(typeof(CompressedXmlContainer<T>));

        /// <summary>
        /// The custom XML parts collection within the workbook.
        /// </summary>
        private readonly CustomXMLParts customXMLParts;
        
        /// <summary>
        /// Gets or sets the sheet content id used to store and retrieve back the associated T.
        /// </summary>
        private readonly ISheetContentId sheetContentId;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorksheetXmlDataStoreClient{T}"/> class.
        /// </summary>
        /// <param name="customXMLParts"> The custom XML parts collection within the workbook. </param>
        /// <param name="sheetContentId"> Sheet content id used to store and retrieve back the associated T.</param>
        public WorksheetXmlDataStoreClient(CustomXMLParts customXMLParts, ISheetContentId sheetContentId)
        {
            this.customXMLParts = customXMLParts ?? throw new ArgumentNullException(nameof(customXMLParts));
            this.sheetContentId = sheetContentId ?? throw new ArgumentNullException(nameof(sheetContentId));
        }

        /// <summary>
        /// Stores the given content to the worksheet
        /// </summary>
        /// <param name="content"> Content to store</param>
        public void StoreContent(T content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Serialize and store document content
            var container = new CompressedXmlContainer<T>(content);
            // The serialized container goes through a temporary file so the same XML can feed
            // either ReplaceXml on an existing part or Load on a new one.
            var filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            using (var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
            {
                compressedXmlContainerSerializer.Serialize(writer, container);
            }

            // Create/Replace Document Custom XML Part
            CustomXMLPart documentCustomXmlPart = customXMLParts.GetCustomXmlPart(sheetContentId.Get());

            // A non-null part means the stored id still resolves, so the part is replaced in place
            // and its id, and the id held for the sheet, stay the same.
            if (documentCustomXmlPart != null)
            {
                // Reload this custom xml part with the updated data.
                XDocument xDocument;

                using (var text = File.OpenText(filePath))
                {
                    xDocument = XDocument.Load(text);
                }

                // ReplaceXml is an extension that takes the loaded document; the file is closed
                // before this call so it can be deleted afterwards.
                documentCustomXmlPart.ReplaceXml(xDocument);

                Logger.WriteVerbose("Custom xml part updated for sheet with part id " + documentCustomXmlPart.Id);
            }
            else
            {
                // The new part starts empty and gets its content from the file; Office assigns the
                // part id, which becomes the sheet's identifier.
                documentCustomXmlPart = customXMLParts.Add(string.Empty);
                documentCustomXmlPart.Load(filePath);

                // A read-only identifier is left untouched, so the new part cannot be found again
                // through this id on a later read or remove.
                if (!sheetContentId.IsReadOnly)
                {
                    // Guid.Parse throws if the part id is not in a form it accepts.
                    sheetContentId.Set(Guid.Parse(documentCustomXmlPart.Id));
                }

                Logger.WriteVerbose("Custom xml part added for sheet with part id " + documentCustomXmlPart.Id);
            }

            // Runs only when every step above succeeds; an exception leaves the temporary file
            // behind.
            File.Delete(filePath);
        }

        /// <summary>
        /// Gets the deserialized document from the worksheet custom xml part.
        /// </summary>
        /// <returns>The deserialized document</returns>
        public T GetContent()
        {
            Guid customXmlPartId = sheetContentId.Get();

            Logger.WriteVerbose("Getting content for worksheet custom xml part id " + customXmlPartId);
            // An empty or stale id makes the lookup return null, and the method falls through to
            // default.
            CustomXMLPart part = customXMLParts.GetCustomXmlPart(customXmlPartId);
            if (part != null)
            {
                using (var reader = new StringReader(part.XML))
                {
                    // The stored XML lives in the workbook, so it is read with the shared secure
                    // reader settings.
                    using (var xmlReader = XmlReader.Create(reader, ElvaVio.Common.Xml.SecureXmlReaderSettings))
                    {
                        if (compressedXmlContainerSerializer.Deserialize(xmlReader) is CompressedXmlContainer<T> container)
                        {
                            Logger.WriteVerbose("Found content for worksheet custom xml part id " + customXmlPartId);
                            return container.Content;
                        }
                    }
                }
            }

            // Null for a missing part or one whose root does not deserialize to the container
            // type.
            return default;
        }

        /// <summary>
        /// Removes the worksheet custom xml part that represents the document.
        /// </summary>
        public void RemoveContent()
        {
            Guid sheetContentId = this.sheetContentId.Get();
            // The id is cleared only when a part removal was attempted, never for an empty id.
            if (RemoveCustomXmlPart(sheetContentId))
            {
                if (!this.sheetContentId.IsReadOnly)
                {
                    this.sheetContentId.Remove();
                    Logger.WriteVerbose("Custom xml part id removed from sheet properties. Part id " + sheetContentId);
                }
            }
        }

        /// <summary>
        /// Removes the custom xml part with the given id.
        /// </summary>
        /// <param name="customXmlPartId">The id of the custom xml part to remove.</param>
        /// <returns>true when the custom xml part is removed; otherwise false.</returns>
        private bool RemoveCustomXmlPart(Guid customXmlPartId)
        {
            // Guid.Empty stands for no stored content, so there is nothing to delete.
            if (customXmlPartId.Equals(Guid.Empty))
            {
                return false;
            }

            CustomXMLPart part = customXMLParts.GetCustomXmlPart(customXmlPartId);
            // True is returned even when no part matched the id, so a stale id is still cleared
            // from the sheet.
            part?.Delete();

            Logger.WriteVerbose("Custom xml part removed for sheet. Part id " + customXmlPartId);

            return true;
        }
    }
}
