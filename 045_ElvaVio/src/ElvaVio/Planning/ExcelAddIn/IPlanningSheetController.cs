using System;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using Instance = ElvaVio.Common.Instance;
using Version = ElvaVio.Planning.Client.Version;
using CubeDimension = ElvaVio.Planning.Client.ExcelPlanning.CubeDimension;
using CubeDimensionValue = ElvaVio.Planning.Client.ExcelPlanning.CubeDimensionValue;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// The operations the add-in performs on the active planning sheet, along with the context of
    /// that sheet.
    /// </summary>
    public interface IPlanningSheetController
    {
        SheetContext Context { get; }

        /// <summary>
        /// If we are the cube sheet, sets the top level.  If a lower level is needed, sets that level as well.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the account is not currently monitored and inputable at the specified level</exception>
        void SetLevelAndRefresh(Level level);

        /// <summary>
        /// Sets the selected dimension value for a dimension
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the new cube sheet state is not supported</exception>
        void SetSelectedCubeDimensionValue(CubeDimension cubeDimension, CubeDimensionValue value);

        /// <summary>
        /// Switches the sheet to another plan version. CanSelectVersion tells whether a given
        /// version is allowed.
        /// </summary>
        void SetVersion(Version version);

        void SetAccount(Account account);
        /// <summary>
        /// Checked before anything replaces the current sheet's contents.
        /// </summary>
        bool CanOverwriteCurrentSheet();

        bool CanSelectVersion(Version version);

        /// <summary>
        /// The reload flag controls whether the sheet's data is loaded again after the change. The
        /// result reports whether the selection changed.
        /// </summary>
        bool ChangeSheetSelection(string sheetName, bool reload);

        /// <summary>
        /// Follows the same contract as ChangeSheetSelection, applied to the assumption name.
        /// </summary>
        bool AssumptionSelectionChanged(string assumptionName, bool reload);

        void SetInstance(Instance instance);

        /// <summary>
        /// Raised when the controller's active sheet changes.
        /// </summary>
        event EventHandler ActiveSheetChanged;
    }
}
