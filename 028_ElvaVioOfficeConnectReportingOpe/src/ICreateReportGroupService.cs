namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Services;

    /// <summary>
    /// Interface for Create Report Group service.
    /// </summary>
    public interface ICreateReportGroupService
    {
        /// <summary>
        /// Runs business rules
        /// </summary>
        RuleResult Validate(IEnumerable<ILocationInfo> locationInfos);

        /// <summary>
        /// Creates the report group.
        /// </summary>
        void Execute();
    }
}
