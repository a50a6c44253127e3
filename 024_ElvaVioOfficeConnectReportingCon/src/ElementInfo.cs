/*
 * Holds descriptive data about one report element: its identity, names, sort keys, time and
 * grouping flags, description and tree node.
 */
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ElementInfo
    {
        /// <summary>
        /// Setters are internal, so only code in this assembly fills these values; outside callers
        /// can only read them.
        /// </summary>
        public ReportElementIdentity Id { get; internal set; }
        public string Name { get; internal set; }
        public int SortOrder { get; internal set; }
        public double SecondarySortOrder { get; internal set; }
        public string TypeName { get; internal set; }
        public string ElementName { get; internal set; }
        public bool IsInjected { get; internal set; }
        public bool IsRelativeTime { get; internal set; }
        public bool IsAbsoluteTime { get; internal set; }
        public string Description { get; internal set; }
        public bool IsGroupMember { get; internal set; }
        public IReportElementNode Node { get; internal set; }

        public ElementInfo()
        {
        }

        /// <summary>
        /// Sets only the node, id and element name; Name and every other property keep their
        /// default values.
        /// </summary>
        public ElementInfo(IReportElementNode node, ReportElementIdentity id, string name)
        {
            Node = node;
            Id = id;
            ElementName = name;
        }
    }
}
