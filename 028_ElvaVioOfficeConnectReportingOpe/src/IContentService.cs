namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.Reporting.DataAdapter;
    using System.Collections.Generic;

    /// <summary>
    /// Inherits the async members, so an implementation must provide both the synchronous and
    /// asynchronous form of each GetDescription overload.
    /// </summary>
    public interface IContentService : IContentServiceAsync
    {
        /// <summary>
        /// Builds the description from apply results instead of locations.
        /// </summary>
        CellValueItemCollection GetDescription(IEnumerable<ApplyResultInfo> entities);

        /// <summary>
        /// Given a collection of Locations returns the description for the report parts contained in those Locations.
        /// </summary>
        CellValueItemCollection GetDescription(IEnumerable<Location> locations);

        /// <summary>
        /// Given a set of locations for a report returns its description.
        /// </summary>
        /// <param name="locations">Section of a report used to calculate its description.</param>
        /// <param name="excludeFromDescriptionTypes">Report element types to exclude from the description.</param>
        /// <returns>The cell values that make up the descripion.</returns>
        CellValueItemCollection GetDescription(IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes);
    }
}
