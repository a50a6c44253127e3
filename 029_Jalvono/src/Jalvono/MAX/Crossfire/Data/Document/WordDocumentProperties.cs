/*
 * Describes Word report documents to the client: their object types, a .docx/.docm file-open
 * filter with the product name, default extension, the Word application type, and a container
 * identity that must be supplied when the object is built.
 */
namespace Jalvono.MAX.Crossfire.Data.Document
{
    using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
    using Jalvono.MAX.Common.Data;
    using ElvaVio.Common.Office;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients;
    using System;

    public class WordDocumentProperties : IDocumentProperties
    {
        public ObjectType GetDocumentObjectType()
        {
            return ObjectType.WordFolio;
        }

        public ObjectType GetLocalDocumentObjectType()
        {
            return ObjectType.WordLocalFolio;
        }

        public string GetLocalFileOpenFilterOption()
        {
            // Builds a dialog filter whose display text and pattern both list .docx and .docm.
            return CommonStrings.ProductName + " (*.docx;*.docm)|*.docx;*.docm";
        }

        public string GetLocalFileOpenDefaultExt()
        {
            return ".docx";
        }

        public OfficeAppType ApplicationType => OfficeAppType.Word;
        public DocumentContainerIdentity ContainerId { get; }

        public WordDocumentProperties(DocumentContainerIdentity containerId) {
            // The container identity is required; null throws at construction, so ContainerId is
            // never null afterwards.
            ContainerId = containerId ?? throw new ArgumentNullException(nameof(containerId));
        }
    }
}
