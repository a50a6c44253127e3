/*
 * Declares the prompts that an apply step can show the user: warnings about applying to one cell
 * or to several cells, whether to replace existing elements, whether to break an existing group,
 * and a plain message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IApplyUserClient
    {
        Task<LocationType> WarnAboutApplyingToSingleCellAsync();
        
        Task<bool> WarnAboutApplyingToMultipleCellsAsync();

        Task<ReplacePromptResponse> ShouldReplaceExistingElementsAsync(
            IEnumerable<OfficeConnect.Locations.ILocationInfo> locationInfo,
            bool canReplace,
            bool mustReplace,
            string elementType);

        /// <summary>
        /// The answer is Break, Keep, Cancel or Unknown; every alias in BreakGroupPromptResponse
        /// shares one of those values.
        /// </summary>
        Task<BreakGroupPromptResponse> ShouldBreakExistingGroupAsync();

        Task ShowMessageAsync(string message);
    }

}
