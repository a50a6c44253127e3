using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Helper class for determining visibility actions for taskpanes based on sheet types and user actions.
    /// </summary>
    public class TaskPaneVisibilityHelper
    {
        /// <summary>
        /// Holds the previous call's sheet type. It is updated at the end of every
        /// GetVisibilityAction call.
        /// </summary>
        private SheetType initialSheetType;
        /// <summary>
        /// This set is changed by GetVisibilityAction, which adds or removes SheetType.None, so it
        /// is not fixed after construction.
        /// </summary>
        private readonly HashSet<SheetType> hideOnSheets;
        private readonly TaskPaneType currentAddInTaskPane;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPaneVisibilityHelper"/> class.
        /// </summary>
        /// <param name="initialSheetType">The initial sheet type.</param>
        /// <param name="currentAddInTaskPane">The current add-in task pane.</param>
        /// <param name="hideOnSheets">An array of sheet types on which the task pane should be hidden.</param>
        public TaskPaneVisibilityHelper(SheetType initialSheetType, TaskPaneType currentAddInTaskPane, params SheetType[] hideOnSheets)
        {
            this.initialSheetType = initialSheetType;
            this.currentAddInTaskPane = currentAddInTaskPane;
            // A null params array means no sheets hide the pane.
            this.hideOnSheets = hideOnSheets != null ? new HashSet<SheetType>(hideOnSheets) : new HashSet<SheetType>();
        }

        /// <summary>
        /// Gets the corresponding <see cref="VisibilityAction"/> for the specified sheet type, active task pane, and current visibility.
        /// </summary>
        /// <param name="sheetType">The current sheet type.</param>
        /// <param name="activeTaskPane">The current active task pane.</param>
        /// <param name="currentTaskPaneVisible">The current visibility of the add-in task pane.</param>
        /// <returns>The corresponding <see cref="VisibilityAction"/>.</returns>
        public VisibilityAction GetVisibilityAction(SheetType sheetType, TaskPaneType activeTaskPane, bool currentTaskPaneVisible)
        {
            // The previous sheet's membership is read before SheetType.None is toggled, so it
            // reflects the set as the last call left it.
            VisibilityAction retVal = VisibilityAction.None;

            // Check if the initial sheet type is in the hideOnSheets list
            var initialSheetTypeIsInHideOnSheets = this.hideOnSheets.Contains(this.initialSheetType);

            // Check if the active task pane is the current add-in task pane
            if (this.currentAddInTaskPane.Equals(activeTaskPane))
            {
                // Remove the None sheet type from the hideOnSheets list
                this.hideOnSheets.Remove(SheetType.None);
            }
            else
            {
                // Add the None sheet type to the hideOnSheets list
                this.hideOnSheets.Add(SheetType.None);
            }

            // Check if the current sheet type is in the hideOnSheets list
            var currentSheetTypeIsInHideOnSheets = this.hideOnSheets.Contains(sheetType);

            // Example: hideOnSheets holds Planning, the previous sheet is Planning, the current
            // sheet is Reporting. The result is Restore regardless of visibility.
            if (initialSheetTypeIsInHideOnSheets)
            {
                // Previous sheet is in hideOnSheets, and current sheet is not
                if (!currentSheetTypeIsInHideOnSheets)
                {
                    // This restores even when the pane is already visible, unlike the branch with
                    // no hide before.
                    retVal = VisibilityAction.Restore;
                }
                // Both sheets are in hideOnSheets, and the pane is currently visible
                else if (currentTaskPaneVisible)
                {
                    retVal = VisibilityAction.Hide;
                }
            }
            else
            {
                // Transition to a sheet in hideOnSheets
                if (currentSheetTypeIsInHideOnSheets)
                {
                    // The pane is currently visible
                    if (currentTaskPaneVisible)
                    {
                        retVal = VisibilityAction.Hide;
                    }
                }
                // If the current sheet type is not in hideOnSheets and the pane is not currently visible
                else if (!currentTaskPaneVisible)
                {
                    // Restore is sent here only when the pane is hidden, so a visible pane is left
                    // alone.
                    retVal = VisibilityAction.Restore;
                }
            }

            // This must run last so the next call compares against this sheet.
            this.initialSheetType = sheetType;
            return retVal;
        }

        /// <summary>
        /// Determines if the visibility can be changed based on the current sheet type and active task pane.
        /// </summary>
        /// <param name="sheetType">The current sheet type.</param>
        /// <param name="activeTaskPane">The current active task pane.</param>
        /// <returns>True if the visibility can be changed, otherwise false.</returns>
        public bool CanChangeVisibility(SheetType sheetType, TaskPaneType activeTaskPane)
        {
            // Reporting and Planning sheets are only handled by the matching pane. Sheets of type
            // None also need that pane to be the active one.
            switch (sheetType)
            {
                case SheetType.Reporting:
                    return this.currentAddInTaskPane == TaskPaneType.Reporting;
                case SheetType.Planning:
                    return this.currentAddInTaskPane == TaskPaneType.Planning;
                case SheetType.None:
                    return this.currentAddInTaskPane == activeTaskPane;
                default:
                    return false;
            }
        }
    }
}
