using System;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Builds report elements either from planning client objects or from raw id, name, code and
    /// currency strings. The two string-based CreateLevel overloads differ only in their last
    /// parameter, a bool isUncategorized or a ReportElementRollupMode, so that argument's type
    /// picks the overload. Calendar elements carry both an id and a legacy time id. Context
    /// elements come back as the base PlanningElement, not a dedicated subtype.
    /// </summary>
    public interface IPlanningElementFactory
    {
        //
        // Summary:
        //     Creates a planning level.
        //
        // Parameters:
        //   level:
        //     The planning level.
        //
        // Returns:
        //     A planning level report element.
        LevelElement CreateLevel(ElvaVio.Planning.Client.Level level);

        //
        // Summary:
        //     Creates a planning level.
        //
        // Returns:
        //     A planning level report element.
        LevelElement CreateLevel(string elementId, string elementName, string elementDisplayName, string elementCode, string currencyCode, bool isUncategorized);

        //
        // Summary:
        //     Creates a planning level.
        //
        // Returns:
        //     A planning level report element.
        LevelElement CreateLevel(string elementId, string elementName, string elementDisplayName, string elementCode, string currencyCode, ReportElementRollupMode rollupMode);

        //
        // Summary:
        //     Creates a planning currency.
        //
        // Parameters:
        //   currency:
        //     The planning currency.
        //
        // Returns:
        //     A planning currency report element.
        CurrencyElement CreateCurrency(ElvaVio.Planning.Client.Currency currency);

        //
        // Summary:
        //     Creates a planning version.
        //
        // Parameters:
        //   version:
        //     The planning version.
        //
        // Returns:
        //     A planning version report element.
        VersionElement CreateVersion(ElvaVio.Planning.Client.Version version);

        //
        // Summary:
        //     Creates a planning account.
        //
        // Parameters:
        //   account:
        //     The planning account.
        //
        // Returns:
        //     A planning account report element.
        AccountElement CreateAccount(ElvaVio.Planning.Client.Account account);

        //
        // Summary:
        //     Gets the planning type factory for this element factory.
        //
        // Returns:
        //     The schema type factory.
        IPlanningElementTypeFactory TypeFactory { get; }

        /// <summary>
        /// Create a calendar element for a time level.
        /// </summary>
        PlanningCalendarElement CreateCalendarElement(
            string id, //calendar element Id
            string legacyTimeId,
            string name,
            string description,
            DateTime startDate,
            DateTime endDate,
            CalendarDurationType durationType,
            PlanningTimeHierarchyIdentity timeHierarchyIdentity);

        /// <summary>
        ///     Create a context report element.  A context report element is a dynamic report populated at runtime with 
        ///     various time levels based on data availability.
        /// </summary>
        PlanningElement CreateContextElement(string id, string name, string relatedDurationTypeId, bool isBeginningBalance);
    }
}
