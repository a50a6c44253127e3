/*
 * Stores a serializable sheet content object as a custom XML part of the workbook, keyed by a Guid
 * sheet content id. StoreContentAsync serializes a compressed container of the content to a temp
 * file. It then either replaces the XML of the part found by the sheet's current content id, or
 * adds a new part, loads the file into it and records the new part id as the sheet's content id
 * when that id is writable. The base class receives a CustomXmlStorage over the same parts and an
 * optional debug content writer.
 */
using System.Diagnostics.CodeAnalysis;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Windows.Configuration;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    using Microsoft.Office.Core;

    internal class NativeWorksheetXmlDataStoreClient<T> : WorksheetXmlDataStoreClient<Guid, T>,
                                                      IDataStoreClient<T>
                                                      where T : class, IXmlSerializable, new()
    {
        private readonly CustomXMLParts customXMLParts;

        public NativeWorksheetXmlDataStoreClient(Guid sheetId, CustomXMLParts customXMLParts,
            ISheetContentIdHelper<Guid> sheetContentIdHelper)
            : base(
                sheetId,
                new CustomXmlStorage(customXMLParts),
                sheetContentIdHelper,
                CreateContentWriter())
        {
            this.customXMLParts = Throw.IfNull(customXMLParts, nameof(customXMLParts));
        }

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "2017-09-20, Throw.IfNull already used in this class")]
        public override async Task StoreContentAsync(T content) => await this.StoreContentInternalAsync(content);

        private async Task StoreContentInternalAsync(T content)
        {
            Throw.IfNull(content, nameof(content));

            var compressedXmlContainer = this.GetCompressedXmlContainer(content);
            var tempFilePath = PathUtility.GetNewTempFilePath(".tmp");
            Xml.SerializeData(tempFilePath, compressedXmlContainer);

            // A null result means no part exists yet for the sheet's current content id, which
            // sends the store down the add branch.
            var customXmlPart = this.customXMLParts.GetCustomXmlPart(await this.SheetContentId.GetAsync());

            if (customXmlPart != null)
            {
                using var reader = File.OpenText(tempFilePath);
                var document = System.Xml.Linq.XDocument.Load(reader);
                customXmlPart.ReplaceXml(document);
                Logger.WriteVerbose("Custom xml part updated for sheet with part id " + customXmlPart.Id);
            }
            else
            {
                // The new part is created empty and then filled by loading the temp file, rather
                // than from an in-memory string.
                customXmlPart =
                    this.customXMLParts.Add(string.Empty);

                customXmlPart.Load(tempFilePath);

                if (!this.SheetContentId.IsReadOnly)
                {
                    // The part id is parsed as a Guid and becomes the key that the next store uses
                    // to find this part.
                    await this.SheetContentId.SetAsync(Guid.Parse(customXmlPart.Id));
                }

                Logger.WriteVerbose("Custom xml part added for sheet with part id " + customXmlPart.Id);
            }

            File.Delete(tempFilePath);
        }

        private static XmlFileContentWriter<T> CreateContentWriter()
        {
            // The debug writer is created only when debug features are enabled and the configured
            // output directory exists; otherwise null goes to the base class.
            var pathToStore = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);

            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures) &&
                !string.IsNullOrEmpty(pathToStore) && Directory.Exists(pathToStore))
            {
                // Each instance writes to a new file name inside the debug directory.
                var fullFileName = PathUtility.GetNewTempFilePath(pathToStore, ".xml");
                return new XmlFileContentWriter<T>(fullFileName);
            }

            return null;
        }
    }
}
