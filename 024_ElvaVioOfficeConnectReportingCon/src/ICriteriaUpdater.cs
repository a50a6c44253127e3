using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Flags for how to process the criteria operations.
    /// </summary>
    [Flags]
    public enum CriteriaProviderOptions
    {
        /// <summary>
        /// No options
        /// </summary>
        None = 0,

        /// <summary>
        /// Do not automatically change the currency to the organization's.
        /// </summary>
        SuppressOrganizationHierarchyCurrencyInjection = 0x01,

        /// <summary>
        /// Do not automatically change the currency to the client's default.
        /// </summary>
        SuppressDefaultCurrencyInjection = 0x02,

        /// <summary>
        /// Do not remove any "Restricted" type elements.
        /// </summary>
        SuppressRestrictedTypeElements = 0x04,

        /// <summary>
        /// Do not default coordinates when there are no overrides.
        /// </summary>
        SuppressDefaultsWhenNoOverrides = 0x08,

        /// <summary>
        /// Do not automatically change the currency to the organization's or to the client's default.
        /// </summary>
        SuppressCurrencyInjection = SuppressOrganizationHierarchyCurrencyInjection | SuppressDefaultCurrencyInjection,

        /// <summary>
        /// Options that the callers set for their own operations (refresh, set values, show
        /// details, cell exploring); none of them changes how the criteria are updated.
        /// </summary>
        ExplicitlyFetch = 0x10,
        ExpandSelectedElements = 0x20,
        UseElementCriteriaAsParameters = 0x40,
        CacheAddressesForXlEvaluation = 0x80,
        CacheAddresesForRender = 0x100,
        PopulateDynamicCells = 0x200,
        AssumeNestedAccountingCompanyTerritoryList = 0x400,
        RaiseAmbiguousException = 0x800,
        CollectMessages = 0x1000,
        InsideCalcEngine = 0x2000
    }

    /// <summary>
    /// Two-step update. GetOperationInfo decides what to change for the given options, and
    /// UpdateCriteria applies that info to the same criteria in place, since it returns nothing.
    /// Options are flags, so they combine. For example, SuppressCurrencyInjection is 0x01 | 0x02 =
    /// 0x03 and suppresses both kinds of currency injection.
    /// </summary>
    public interface ICriteriaUpdater
    {
        /// <summary>
        /// Provides the operation info for a valid criteria.
        /// </summary>
        /// <param name="options">The criteria provider options.</param>
        /// <param name="criteria">A valid criteria.</param>
        /// <returns>The operation info.</returns>
        CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria);

        /// <summary>
        /// Update the valid criteria based on a valid operation info result.
        /// </summary>
        /// <param name="criteria">The valid criteria to update.</param>
        /// <param name="helperInfo">The operation info.</param>
        void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo);
    }
}
