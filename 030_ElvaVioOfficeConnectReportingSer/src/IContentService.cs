using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Produces the description text that goes into cells for report elements. One overload builds
    /// descriptions from element results. The others read what the given locations hold, optionally
    /// leaving out chosen element types. Results come back as a cell value collection ready to
    /// place into cells.
    /// </summary>
    public interface IContentService
    {
        /// <summary>
        /// Generates the description for report elements based on a list of element results.
        /// </summary>
        /// <param name="entities">The report elements.</param> 
        /// <returns>A cell value item collection, the descriptions ready to place into cells.</returns>
        CellValueItemCollection GetDescription(IEnumerable<ApplyResultInfo> entities);

        /// <summary>
        /// Retrieves the descriptions in a given location.
        /// </summary>
        /// <param name="locations">where description is expected to take place</param> 
        /// <returns>descriptions in the location given</returns>
        CellValueItemCollection GetDescription(IEnumerable<Location> locations);

        /// <summary>
        /// Retrieves the descriptions in a given location, while excluding any descriptions for a list of excluded element types.
        /// </summary>
        /// <param name="locations">where description is expected to take place</param> 
        /// <param name="excludeFromDescriptionTypes">Report element types to exclude from the descriptions</param>
        /// <returns>descriptions in the location given</returns>
        CellValueItemCollection GetDescription(IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes);
    }
}
