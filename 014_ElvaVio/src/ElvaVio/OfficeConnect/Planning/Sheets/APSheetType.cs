using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Represents sheet types. Used to handle different read only behaviour (based on type) and command processing.
    /// </summary>    
    public enum APSheetType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown,
        /// <summary>
        /// Standard plan sheet type.
        /// </summary>
        [Description("Standard")]
        Standard,
        /// <summary>
        /// Modeled plan sheet type.
        /// </summary>
        [Description("Modeled")]
        Modeled,
        /// <summary>
        /// Cube plan sheet type.
        /// </summary>
        [Description("Cube")]
        Cube,
        /// <summary>
        /// Standard assumption plan sheet type.
        /// </summary>
        [Description("StandardAssumption")]
        StandardAssumption,
        None = Unknown,
        MODELED = Modeled,
        Assumption, AverageBalance, Balance, CollectionSheet, CUBE_RES, CUBE_VIEW_SHEET, CUBESHEET, EditView,
        LinearModel, MANAGEMENT_SHEET, ManualInput, MemberSheet, ModelBuilderSheet, MODELED_VIEW_SHEET, OfflineSheet,
        Planning, PlanningGrid, PlanView, PUBLIC_DATASOURCE, RelationalSheet, SourceView, SPAggregateFinanceSheet,
        SPGridSheet, STANDARD_VIEW_SHEET
    }
}
