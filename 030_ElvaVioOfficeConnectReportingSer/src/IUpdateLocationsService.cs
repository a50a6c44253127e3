using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Recomputes where report parts sit in a book, either on every sheet with report definitions
    /// or on one sheet. When deletePartsWithoutLocation is true, parts that no longer have a
    /// location are removed from the definitions; pass false to keep them. The UpdateAndGet
    /// variants also return the refreshed location caches, which report result retrieval expects to
    /// be up to date.
    /// </summary>
    public interface IUpdateLocationsService
    {
        /// <summary>
        /// Updates location for the document/workbook specified, for all the worksheets that have report definitions.
        /// </summary>
        /// <param name="bookName">Name of the workbook</param>
        /// <param name="deletePartsWithoutLocation">Whether the report parts with no location should be deleted from the report definitions, false by default if not specified</param>
        void Update(string bookName, bool deletePartsWithoutLocation);

        /// <summary>
        /// Updates locations for the document/workbook specified, only for the supplied worksheet.
        /// </summary>
        /// <param name="bookName">Name of the workbook</param>
        /// <param name="sheet"> Worksheet to update </param>
        /// <param name="deletePartsWithoutLocation">Whether the report parts with no location should be deleted from the report definitions, false by default if not specified</param>
        void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation);

        /// <summary>
        /// Updates locations for the document/workbook specified, for all the worksheets that have report definitions, and returns the updated locations.
        /// </summary>
        /// <param name="bookName">Name of the workbook</param>
        /// <param name="deletePartsWithoutLocation">Whether the report parts with no location should be deleted from the report definitions, false by default if not specified</param>
        /// <returns>Updated location caches for all sheets</returns>
        LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation);

        /// <summary>
        /// Updates locations for the document/workbook specified, only for the supplied worksheet, and returns the updated location cache for that sheet.
        /// </summary>
        /// <param name="bookName">Name of the workbook</param>
        /// <param name="sheet">Sheet to update</param>
        /// <param name="deletePartsWithoutLocation">Whether the report parts with no location should be deleted from the report definitions, false by default if not specified</param>
        /// <returns>Updated location cache for this specific sheet</returns>
        ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation);
    }
}
