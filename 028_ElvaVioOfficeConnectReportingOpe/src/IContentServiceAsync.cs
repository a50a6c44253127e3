namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.Reporting.DataAdapter;
    using System.Collections.Generic;
    using System.Threading.Tasks;
 
    /// <summary>
    /// Task-returning form of the GetDescription overloads; IContentService extends this interface.
    /// </summary>
    public interface IContentServiceAsync
    {
        /// <summary>
        /// Describes the report parts named by apply results rather than by locations.
        /// </summary>
        Task<CellValueItemCollection> GetDescriptionAsync(IEnumerable<ApplyResultInfo> entities);

        /// <summary>
        /// Given a collection of Locations returns the description for the report parts contained in those Locations.
        /// </summary>
        Task<CellValueItemCollection> GetDescriptionAsync(IEnumerable<Location> locations);

        /// <summary>
        /// Given a set of locations for a report returns its description.
        /// </summary>
        /// <param name="locations">Section of a report used to calculate its description.</param>
        /// <param name="excludeFromDescriptionTypes">Report element types to exclude from the description.</param>
        /// <returns>The cell values that make up the descripion.</returns>
        Task<CellValueItemCollection> GetDescriptionAsync(IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes);
    }
}
