namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Services;

    /// <summary>
    /// Async counterpart of IApplyReportPartContent. T is constrained to a reference type, so
    /// dataToApply may be null at the call site.
    /// </summary>
    public interface IApplyReportPartContentAsync<T> where T : class
    {
        /// <summary>
        /// Whether a ApplyAsync can be made to Locations.
        /// Locations must be of the same type and data source.
        /// Does not imply the action will succeed if called.
        /// </summary>
        /// <param name="locations">non-empty set of Locations</param>
        /// <returns>whether apply can be attempted for Locations with data</returns>
        Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Whether a ApplyAsync can be made to Locations.
        /// Includes failures such as canceled prompts when the report has no data to edit.
        /// </summary>
        /// <param name="locations">non-empty set of Locations</param>
        /// <returns>whether apply can be attempted</returns>
        Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Checks that the operation is allowed without any prompts, matching IsApplyAllowed in the
        /// synchronous interface.
        /// </summary>
        Task<bool> IsApplyAllowedAsync(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Returns a result indicating whether the operation is valid for the existing report and given definition to apply.
        /// </summary>
        Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Returns a result indicating whether the operation is valid given locations for existing report.
        /// </summary>
        Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Applies definition to Locations.
        /// </summary>
        /// <returns>True if apply was successful</returns>
        Task<bool> ApplyAsync(IEnumerable<ILocationInfo> locations, T dataToApply);
    }
}
