/*
 * Carries the inputs needed to build an element tree: the root nodes, and optionally a calendar
 * manager, a parent tree item and the query result the nodes came from. Each constructor fills a
 * different subset and leaves the rest null. DefaultReportDate is the only settable property, and
 * it stays at DateTime's default unless assigned.
 */
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ElementTreeBuildInfo
    {
        #region Public Properties

        public ReportElementResult ElementResult { get; }
        public IEnumerable<IReportElementNode> Nodes { get; }
        public CalendarManager CalendarManager { get; }
        public ITreeItem Parent { get; }
        /// <summary>
        /// No constructor sets this.
        /// </summary>
        public DateTime DefaultReportDate { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor used for building element trees after executing a metadata query
        /// </summary>
        public ElementTreeBuildInfo(ReportElementResult elementResult, CalendarManager calendarManager)
        {
            ElementResult = Throw.IfNull(elementResult, nameof(elementResult));

            // Only this constructor sets ElementResult, and Nodes comes from the result's
            // ElementTrees rather than from a separate argument.
            Nodes = elementResult.ElementTrees;
            CalendarManager =  Throw.IfNull(calendarManager, nameof(calendarManager));
        }

        public ElementTreeBuildInfo(IEnumerable<IReportElementNode> rootNodes)
        {
            Nodes = Throw.IfNull(rootNodes, nameof(rootNodes));
        }

        /// <summary>
        /// Builds under an existing tree item. CalendarManager stays null in this form.
        /// </summary>
        public ElementTreeBuildInfo(IEnumerable<IReportElementNode> rootNodes, ITreeItem parent)
        {
            Nodes = Throw.IfNull(rootNodes, nameof(rootNodes));
            Parent = Throw.IfNull(parent, nameof(parent));
        }

        public ElementTreeBuildInfo(IEnumerable<IReportElementNode> rootNodes, CalendarManager calendarManager)
        {
            Nodes = Throw.IfNull(rootNodes, nameof(rootNodes));
            CalendarManager = Throw.IfNull(calendarManager, nameof(calendarManager));
        }

        public ElementTreeBuildInfo(IEnumerable<IReportElementNode> rootNodes, CalendarManager calendarManager, ITreeItem parent)
        {
            Nodes = Throw.IfNull(rootNodes, nameof(rootNodes));
            CalendarManager = Throw.IfNull(calendarManager, nameof(calendarManager));
            Parent = Throw.IfNull(parent, nameof(parent));
        }

        #endregion
    }
}
