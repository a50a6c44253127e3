namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Services;

    /// <summary>
    /// Interface for copy definition service.
    /// </summary>
    public interface ICopyDefinitionService
    {
        /// <summary>
        /// Copies the report definition.
        /// </summary>
        void Copy();

        /// <summary>
        /// Cut the report definition.
        /// </summary>
        void Cut();

        /// <summary>
        /// Copies the report definition.
        /// </summary>
        void Copy(bool isCutOperation);

        /// <summary>
        /// Reveals whether the Copy operation will succeed if called with this set of locations.
        /// Allows pre-checking whether the operation will succeed or will fail due to business rules or other issues.
        /// </summary>
        bool CanCopy(IEnumerable<ILocationInfo> locations, bool isCutOperation);

        /// <summary>
        /// Given a set of locations, validates whether the copy is allowed
        /// </summary>
        RuleResult Validate(IEnumerable<ILocationInfo> locations, bool isCutOperation);
    }
}
