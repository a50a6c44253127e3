/*
 * Builds the criteria definition that the base elements tree manager reads for one report group.
 * On first access it gathers every tier's disabled and enabled element identities into a single
 * element set tied to the session's data instance, then caches the result. Each read of Definition
 * wraps that cached criteria in a new definition object that is enabled by default.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System;

    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;

    /// <summary>
    /// Represents a report element management interface for report group tiers.
    /// </summary>
    public class ReportGroupTreeManager : ElementsTreeManager
    {
        private readonly Lazy<ReportCriteria> reportCriteria;

        private readonly ReportGroup reportGroup;

        private readonly DataSession dataSession;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTreeManager"/> class.
        /// </summary>
        /// <param name="dataSession">The relevant data session.</param>
        /// <param name="reportGroup">The relevant report group instance.</param>
        public ReportGroupTreeManager(DataSession dataSession, ReportGroup reportGroup) : base(dataSession)
        {
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            // Lazy builds the criteria only once, on the first read of Definition. Tier changes
            // made after that read are not picked up.
            this.reportCriteria = new Lazy<ReportCriteria>(this.GetGroupCriteria);
        }

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition => new PartCriteriaDefinition
                                                                 {
                                                                     Criteria = this.reportCriteria.Value
                                                                 };

        private ReportCriteria GetGroupCriteria()
        {
            ReportCriteria criteria = new ReportCriteria();
            // A single element set holds the identities from all tiers, so the tiers are merged
            // rather than kept apart.
            ReportElementSet set = criteria.AddElementSet(this.dataSession.DataInstance);
            foreach (ReportGroupTier tier in this.reportGroup.ReportGroupTiers)
            {
                // Within each tier, the disabled identities are added with false before the
                // enabled ones are added with true.
                foreach (var disabled in tier.DisabledElements)
                {
                    set.AddElementIdentity(disabled, false);
                }

                foreach (var enabled in tier.EnabledElements)
                {
                    set.AddElementIdentity(enabled, true);
                }
            }

            return criteria;
        }

        /// <summary>
        /// A helper definition for reporting criteria.
        /// </summary>
        private class PartCriteriaDefinition : ICriteriaDefinition
        {
            /// <inheritdoc />
            public ReportCriteria Criteria { get; set; }

            /// <inheritdoc />
            public bool IsCriteriaEnabled { get; set; } = true;
        }
    }
}
