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
        Assumption, AverageBalance, Balance, CollectionSheet, EditView,
        LinearModel, MANAGEMENT_SHEET, ManualInput, MemberSheet, ModelBuilderSheet, OfflineSheet,
        Planning, PlanView, PUBLIC_DATASOURCE, RelationalSheet, SourceView, SPAggregateFinanceSheet,
        SPGridSheet,
        None = Unknown,
        MODELED = Modeled,
        STANDARD_VIEW_SHEET = Standard, PlanningGrid = Standard, MODELED_VIEW_SHEET = Modeled,
        CUBE_RES = Cube, CUBE_VIEW_SHEET = Cube, CUBESHEET = Cube
    }
}
