namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using Common;
    using Planning.Sheets.Interfaces;

    /// <summary>
    /// Helper methods for CellExplorerParams
    /// </summary>
    public static class CellExplorerHelper
    {
        /// <summary>
        /// Initializes a cell explorer params object based on the adaptive sheet passed.
        /// </summary>
        /// <param name="environment">
        /// Session information object
        /// </param>
        /// <param name="cellExplorerParams">
        /// The cell explorer parameters.
        /// </param>
        /// <param name="adaptiveSheet">
        /// The adaptive sheet.
        /// </param>
        /// <param name="cellAddress">
        /// The cell address.
        /// </param>
        /// <returns>
        /// True if successfully initialized, false otherwise.
        /// </returns>
        /// <exception cref="ArgumentNullException">Environment argument must be assigned.</exception>>
        public static bool InitializeCellExplorerParams(ISessionInformation environment, CellExplorerParams cellExplorerParams, ISheet adaptiveSheet, CellAddress cellAddress)
        {
            // Only environment and adaptiveSheet are checked here; cellAddress is a value used
            // directly, and a null sheet would fail at the first lookup below.
            if (environment == null) throw new ArgumentNullException("environment");

            if (cellExplorerParams == null) throw new ArgumentNullException(nameof(cellExplorerParams));

            if (adaptiveSheet == null) throw new ArgumentNullException("adaptiveSheet");

            string splitId = null;

            string _;

            bool rowIsSplit;

            // The split id and split flag come back through out parameters; the second out value
            // is not used.
            cellExplorerParams.AccountId = adaptiveSheet.xlRowToAcctId(cellAddress.Row, out splitId, out _, out rowIsSplit);

            // In view-by-plan mode a plain row does not carry the account, so the account chosen
            // for the sheet is used instead of the row's account.
            if (!rowIsSplit && adaptiveSheet.ViewByMode == ViewMode.ViewByPlan)
            {
                cellExplorerParams.AccountId = adaptiveSheet.theSelectedAccount;
            }

            // With no account there is nothing to explore, so the caller gets false and the
            // parameters stay partly filled.
            if (string.IsNullOrEmpty(cellExplorerParams.AccountId))
            {
                return false;
            }

            // Sheet columns are converted to absolute grid column numbers; cube sheets overwrite
            // this later with the time member id.
            cellExplorerParams.ColNumber = adaptiveSheet.toAbsoluteGridColumnNumber(cellAddress.Column);

            cellExplorerParams.IsSplit = rowIsSplit;


            // The version id is set before the branch, so cube and non-cube sheets both carry it.
            cellExplorerParams.VersionId = environment.GetSheetVersionId(adaptiveSheet);


            APSheetType sheetType = adaptiveSheet.PlanningSheetType;
            // Cube sheets resolve account, level and column from the cell's tuple; other sheets
            // resolve them from the row and the level lookup.
            if (sheetType == APSheetType.Cube)
            {
                if (!InitializeCubeSheetParams(cellExplorerParams, adaptiveSheet, cellAddress))
                    return false;
            }
            else
            {
                var levelId = adaptiveSheet.GetLevelId(cellAddress);
                var level = adaptiveSheet.GetLevelById(levelId);
                // Only when the level is uncategorized is a numeric id replaced by its absolute
                // value, so a negative id such as -12 becomes 12; an id that is not numeric is
                // kept as it is.
                if (level != null && level.IsUncategorized)
                {
                    int intValue;
                    cellExplorerParams.LevelId = level.Id.TryParseAsInt(out intValue)
                        ? Math.Abs(intValue).ToString(CultureInfo.InvariantCulture)
                        : level.Id;
                }
                else
                {
                    cellExplorerParams.LevelId = levelId;
                }

                // Rollup is turned on only for a level that has children and is not uncategorized.
                // A level that was not found leaves rollup turned off.
                cellExplorerParams.LevelRollup = cellExplorerParams.UseRollup = level?.HasChildren == true && !level.IsUncategorized;
            }

            // An id containing an underscore has its first three characters dropped, so "ac_123"
            // becomes "123". Any other id keeps only its digits. Cube sheets go through this step
            // as well.
            cellExplorerParams.AccountId = cellExplorerParams.AccountId.
                                               Contains("_")
                                               ? cellExplorerParams.AccountId.Remove(0, 3)
                                               : Utilities.stripNonDigitsFromIDVal(cellExplorerParams.AccountId);

            // For a split row the stripped id is the split itself, and the owning account is taken
            // either from the selected account in view-by-plan mode or from splitId after its
            // first character is dropped.
            if (cellExplorerParams.IsSplit &&
                splitId != null)
            {
                if (adaptiveSheet.ViewByMode == ViewMode.ViewByPlan)
                {
                    cellExplorerParams.SplitId = cellExplorerParams.AccountId;
                    cellExplorerParams.AccountId = adaptiveSheet.theSelectedAccount;
                }
                else
                {
                    cellExplorerParams.SplitId = cellExplorerParams.AccountId;
                    cellExplorerParams.AccountId = splitId.Remove(0, 1);

                }
            }

            return true;
        }

        /// <summary>
        /// Fills account, level, column and the remaining dimensions from the cell's tuple. It
        /// returns false when the cell does not map to a tuple.
        /// </summary>
        private static bool InitializeCubeSheetParams(CellExplorerParams cellExplorerParams, ISheet adaptiveSheet, CellAddress cellAddress)
        {
            CubeSheetBeans.Tuple tuple = adaptiveSheet.CellToTuple(cellAddress);
            if (tuple == null)
            {
                return false;
            }

            cellExplorerParams.Dimensions = new Collection<CellExplorerDimension>();
            var cvLevel = tuple.getLevelCubeVal();
            var cvTime = tuple.getTimeCubeVal();
            var cvAccts = tuple.getAccountCubeVal();

            // If the tuple has no time value the column becomes 0. The account and level values
            // are expected to be present.
            cellExplorerParams.ColNumber = cvTime?.idAsInt() ?? 0;
            cellExplorerParams.AccountId = cvAccts.idAsIntStr();
            cellExplorerParams.LevelId = cvLevel.idAsIntStr();

            var level = adaptiveSheet.GetLevelById(cellExplorerParams.LevelId);
            var levelHasChildren = level?.HasChildren ?? false;

            // Level, time and account already have their own fields, so they are excluded here;
            // every other slicer, row or column value becomes a dimension.
            Func<CubeSheetBeans.CubeVal, bool> predicate = scv => scv.Equals(cvLevel) || scv.Equals(cvTime) || scv.Equals(cvAccts);
            var residualSlicerValsList = tuple.slicerVals(predicate);
            residualSlicerValsList.AddRange(tuple.rowsVals(predicate));
            residualSlicerValsList.AddRange(tuple.colsVals(predicate));

            residualSlicerValsList.ForEach(sv => cellExplorerParams.Dimensions.Add(new CellExplorerDimension() { DimensionId = sv.Dimension.id, DimensionValueId = sv.idForExporer() }));

            // Rollup is cleared when the level is the only one or has no children; otherwise the
            // defaults of true stay in place.
            if (cvLevel.isOnlyLevel() || !levelHasChildren)
            {
                cellExplorerParams.UseRollup = false;
                cellExplorerParams.LevelRollup = false;
            }

            return true;
        }
    }

    /// <summary>
    /// Class to hold cell explorer params
    /// </summary>
    public class CellExplorerParams
    {
        /// <summary>
        /// Gets or sets whether we are opening against a split row
        /// </summary>
        public bool IsSplit { get; set; }

        /// <summary>
        /// Gets or sets the account id of the cell selected.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the column number of the cell selected.
        /// </summary>
        public int ColNumber { get; set; }

        /// <summary>
        /// Gets or sets the level id of the cell selected.
        /// </summary>
        public string LevelId { get; set; }

        /// <summary>
        /// Gets or sets the split Id of the selected cell.
        /// </summary>
        public string SplitId { get; set; }

        /// <summary>
        /// Gets or sets the version id of the sheet.
        /// </summary>
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets LevelRollup
        /// </summary>       
        public bool LevelRollup { get; set; } = true;

        /// <summary>
        /// Gets or sets UseRollup
        /// </summary>
        public bool UseRollup { get; set; } = true;
        /// <summary>
        /// Gets or sets Dimensions
        /// </summary>
        public Collection<CellExplorerDimension> Dimensions { get; set; }
    }
}
