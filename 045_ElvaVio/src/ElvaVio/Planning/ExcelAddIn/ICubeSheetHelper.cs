using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.OfficeConnect.Planning.Sheets;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Contains methods that the Add-In will call on a cube sheet.
    /// Should encapsulate most/all sheet operations that differ between cube sheet and dashboard sheets
    /// </summary>
    public interface ICubeSheetHelper
    {
        /// <summary>
        /// Transposes (pivots) the vertical and horizontal axes, preserving current values
        /// </summary>
        void PivotAxes();

        /// <summary>
        /// Restores the cube sheet to its default layout.
        /// </summary>
        void ResetToDefaultState();

        /// <summary>
        /// Callers check this before changing the layout, such as pivoting, moving, adding or
        /// removing dimensions.
        /// </summary>
        bool CanModifyCubeSheetState();

        /// <summary>
        /// True when the sheet holds changes that have not been saved.
        /// </summary>
        bool ContainsSheetChanges { get; }

        /// <summary>
        /// Moves the named vertical dimension one step in the given direction.
        /// </summary>
        void MoveVerticalDimensions(string dimensionName, MoveDirection direction);

        /// <summary>
        /// Removes a vertical dimension from the cube sheet layout
        /// </summary>
        void RemoveVerticalDimension(string dimensionName);

        /// <summary>
        /// Adds a vertical dimension, using flat or outline layout depending on current sheet state
        /// </summary>
        void AddVerticalDimension(string dimensionName);

        /// <summary>
        /// Sets one dimension to use flat layout across the horizontal axis
        /// </summary>
        void SetHorizontalDimension(string dimensionName);
    }
}
