/*
 * Holds one named section of the report contents view. The constructor copies the criteria items
 * and the other items into lists, and AllItems joins the two lists with the criteria items first.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A section of the report contents view (cell, row, column, sheet ...) with its criteria items
    /// and its other items.
    /// </summary>
    public class ReportContentSection
    {
        public ReportContentSection(string name, ReportSection reportSection, bool isInHierarchy, IEnumerable<ReportContentItem> reportCriteriaItems, IEnumerable<ReportContentItem> nonCriteriaItems)
        {
            Name = name;
            ReportSection = reportSection;
            IsInHierarchy = isInHierarchy;
            // ToList takes a copy, so later changes to the caller's sequences do not show here.
            // Each sequence goes through Throw.IfNull before it is enumerated.
            ReportCriteriaItems = Throw.IfNull(reportCriteriaItems, nameof(reportCriteriaItems)).ToList();
            NonCriteriaItems = Throw.IfNull(nonCriteriaItems, nameof(nonCriteriaItems)).ToList();
        }

        public string Name { get; }

        public ReportSection ReportSection { get; }

        public bool IsInHierarchy { get; }

        public IEnumerable<ReportContentItem> ReportCriteriaItems { get; }

        public IEnumerable<ReportContentItem> NonCriteriaItems { get; }

        /// <summary>
        /// Concat keeps duplicates and is evaluated anew on each read. For example, two criteria
        /// items and three other items give five items.
        /// </summary>
        public IEnumerable<ReportContentItem> AllItems => ReportCriteriaItems.Concat(NonCriteriaItems);
    }
}
