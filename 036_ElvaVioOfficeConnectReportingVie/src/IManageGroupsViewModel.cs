using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Model for the ManageGroups behavior, determines which report groups are in the current workbook.
    /// </summary>
    /// <remarks>
    /// This is presented to the user as a 'Control' ribbon group, which gives the user an option to 'Manage Groups'.
    /// If the elements tree is cleared, report group elements appear grayed so the user can clean-up report group elements from the workbook.
    /// </remarks>
    public interface IManageGroupsViewModel
    {
        /// <summary>
        /// Indicates the current workbook has report group elements in at least one sheet.
        /// </summary>
        bool HasReportGroups { get; }

        /// <summary>
        /// From the given items, returns the collection of items which are removable.
        /// </summary>
        /// <param name="items">The items to test.</param>
        IEnumerable<ManageGroupsViewModelItem> GetRemovableItems(IEnumerable<ManageGroupsViewModelItem> items);

        /// <summary>
        /// Load the items in the workbook.
        /// </summary>
        void LoadItems();

        /// <summary>
        /// Removes the given items from the workbook.
        /// </summary>
        /// <param name="items">The items to remove.</param>
        void RemoveItems(IEnumerable<ManageGroupsViewModelItem> items);
    }
}
