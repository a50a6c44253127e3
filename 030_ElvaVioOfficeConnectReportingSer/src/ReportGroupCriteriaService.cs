/*
 * Exposes a report group's tier selections as criteria for the shared criteria-service base. On
 * first use, the group's tiers are flattened into a single element set for the session's data
 * instance, and the result is cached. Each read of Definition then wraps that same cached criteria
 * in a new definition whose criteria flag starts as enabled.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// A service for an individual group criteria.
    /// </summary>
    public class ReportGroupCriteriaService : ReportCriteriaService
    {
        /// <summary>
        /// GetGroupCriteria builds this on first access and it is reused afterwards, so identities
        /// added to the group's tiers later are not picked up.
        /// </summary>
        private readonly Lazy<ReportCriteria> reportCriteria;
        private readonly ReportGroup reportGroup;
        private readonly DataSession dataSession;

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition => new PartCriteriaDefinition { Criteria = this.reportCriteria.Value };

        /// <summary>
        /// Constructs a loaded report groups service.
        /// </summary>
        /// <param name="dataSession">The data session.</param>
        /// <param name="reportGroup">The report groups for which we want to load the service.</param>
        public ReportGroupCriteriaService(DataSession dataSession, ReportGroup reportGroup)
            : base(dataSession)
        {
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.reportCriteria = new Lazy<ReportCriteria>(this.GetGroupCriteria);
        }

        private ReportCriteria GetGroupCriteria()
        {
            var result = new ReportCriteria();
            // Every tier feeds this one set, so a group with two tiers puts both tiers' identities
            // into the same set.
            var set = result.AddElementSet(this.dataSession.DataInstance);
            foreach (var groupTier in this.reportGroup.ReportGroupTiers)
            {
                // Within each tier, the disabled identities are added with false before its
                // enabled ones are added with true.
                foreach (var identity in groupTier.DisabledElements)
                {
                    set.AddElementIdentity(identity, false);
                }

                foreach (var identity in groupTier.EnabledElements)
                {
                    set.AddElementIdentity(identity, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Holds the cached criteria with IsCriteriaEnabled defaulting to true, so the base
        /// IsCriteriaEnabled reports true for a newly created definition.
        /// </summary>
        private class PartCriteriaDefinition : ICriteriaDefinition
        {
            public bool IsCriteriaEnabled { get; set; } = true;

            public ReportCriteria Criteria { get; set; }
        }
    }
}
