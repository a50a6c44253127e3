namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// This file contains the EntityType enumeration.
    /// 
    /// The EntityType enumeration is a list of the entity types in the Planning model.
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// No entity.
        /// </summary>
        None,

        /// <summary>
        /// Account entity.
        /// </summary>
        Account,

        /// <summary>
        /// Account attribute entity.
        /// </summary>
        AccountAttribute,

        /// <summary>
        /// Currency entity.
        /// </summary>
        Currency,

        /// <summary>
        /// Dimension entity.
        /// </summary>
        Dimension,

        /// <summary>
        /// Dimension attribute entity.
        /// </summary>
        DimensionAttribute,

        /// <summary>
        /// Level entity.
        /// </summary>
        Level,

        /// <summary>
        /// Level attribute entity.
        /// </summary>
        LevelAttribute,

        /// <summary>
        /// Time entity.
        /// </summary>
        Time,

        /// <summary>
        /// Version entity.
        /// </summary>
        Version,

        /// <summary>
        /// Business unit element entity.
        /// </summary>
        BusinessUnitElement,

        /// <summary>
        /// Financial statement element entity.
        /// </summary>
        FinancialStatementElement,

        /// <summary>
        /// Version element entity.
        /// </summary>
        VersionElement,

        /// <summary>
        /// Planning element entity.
        /// </summary>
        PlanningElement,

        /// <summary>
        /// Context entity.
        /// </summary>
        Context = 100
    }
}
