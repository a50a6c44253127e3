namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Services;
    using System.Collections.Generic;

    /// <summary>
    /// Applies report part content of type T to a set of locations. Each check member takes its own
    /// locations argument, so a result holds only for the set it was given, not for a later Apply
    /// on a different set.
    /// </summary>
    public interface IApplyReportPartContent<T> where T : class
    {
        /// <summary>
        /// Whether a Apply can be made to Locations.
        /// Locations must be of the same type and data source.
        /// Does not imply the action will succeed if called.
        /// </summary>
        /// <param name="locations">non-empty set of Locations</param>
        /// <param name="dataToApply">report part data to apply</param>
        /// <returns>whether apply can be attempted for Locations with data</returns>
        bool CanApply(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Whether a Apply can be made to Locations.
        /// Includes failures such as canceled prompts when the report has no data to edit.
        /// </summary>
        /// <param name="locations">non-empty set of Locations</param>
        /// <returns>whether apply can be attempted</returns>
        bool CanApply(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Validates that the operation is allowed without any prompts.
        /// </summary>
        bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Returns a result indicating whether the operation is valid for the existing report and given definition to apply.
        /// </summary>
        RuleResult Validate(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Returns a result indicating whether the operation is valid given locations for existing report.
        /// </summary>
        RuleResult Validate(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Applies definition to Locations.
        /// </summary>
        /// <returns>True if apply was successful</returns>
        bool Apply(IEnumerable<ILocationInfo> locations, T dataToApply);
    }
}
