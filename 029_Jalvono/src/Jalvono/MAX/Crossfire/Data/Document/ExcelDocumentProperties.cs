/*
 * Describes Excel report documents to the client: their object types, file-open filter and default
 * extension, the Excel application type and a container identity. Every instance shares the one
 * static default container.
 */
namespace Jalvono.MAX.Crossfire.Data.Document
{
    using ElvaVio.Common.Office;
    using ElvaVio.OfficeConnect.Reporting.Clients;


    using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
    
    using Jalvono.MAX.Common.Data;

    using ElvaVio.OfficeConnect.Reporting.Common;

    public class ExcelDocumentProperties : IDocumentProperties
    {
        /// <summary>
        /// One shared identity built with 0, used as every instance's ContainerId.
        /// </summary>
        public static DocumentContainerIdentity DefaultContainerId { get; } = new DocumentContainerIdentity(0);

        public ObjectType GetDocumentObjectType()
        {
            return ObjectType.DynamicFolio;
        }

        public ObjectType GetLocalDocumentObjectType()
        {
            return ObjectType.LocalFolio;
        }

        public string GetLocalFileOpenFilterOption()
        {
            return Strings.ReportingExcelFileOpenFilter;
        }

        public string GetLocalFileOpenDefaultExt()
        {
            // Default extension offered when opening a local Excel report file.
            return "*.xlsxai";
        }

        public OfficeAppType ApplicationType => OfficeAppType.Excel;
        public DocumentContainerIdentity ContainerId { get; } = DefaultContainerId;

        public ExcelDocumentProperties()
        {
        }
    }
}
