using System;
using System.Diagnostics;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents a single calendar element in a PlanningCalendarHierarchy
    /// </summary>
    [DebuggerDisplay("{GetType().Name,nq}: {Id}|{Name}")]
    [DebuggerTypeProxy(typeof(TypeDebugView))]

    public class PlanningCalendarElement : ReportCalendarElement
    {
        /// <summary>
        /// Instaniate a new instance of an PlanningCalendarElement.
        /// </summary>
        /// <param name="id">The calendar element id.</param>
        /// <param name="name">The calendar element name.</param>
        /// <param name="description">The calendar element description.</param>
        /// <param name="startDate">the start date of the calendar element.</param>
        /// <param name="endDate">the end date of the calendar element.</param>
        /// <param name="durationType">the duration type of the calendar element.</param>
        public PlanningCalendarElement(CalendarElementIdentity id, string name, string description,
            DateTime startDate, DateTime endDate, CalendarDurationType durationType)
            : base(id, name, description, startDate, endDate, durationType)
        {
        }

        /// <summary>
        /// Overload that ties the element to an alternate time hierarchy; the factory uses it only
        /// when a hierarchy identity is supplied.
        /// </summary>
        public PlanningCalendarElement(CalendarElementIdentity id, PlanningTimeHierarchyIdentity timeHierarchyIdentity, string name, string description,
            DateTime startDate, DateTime endDate, CalendarDurationType durationType)
            : base(id, timeHierarchyIdentity, name, description, startDate, endDate, durationType)
        {
        }

        /// <summary>
        /// Code label prefers the planning id when the identity is a planning calendar identity;
        /// every other identity, and every other label, falls back to the base behaviour.
        /// </summary>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case BuiltInLabel.Name:
                    return Name;
                case BuiltInLabel.StartDate:
                    // Dates use the current culture's short date format, so label text changes
                    // with the thread culture.
                    return StartDate.ToShortDateString();
                case BuiltInLabel.EndDate:
                    return EndDate.ToShortDateString();
                case BuiltInLabel.Code:
                    var planningIdentity = CalendarElementId as PlanningCalendarElementIdentity;
                    if (planningIdentity != null)
                    {
                        return planningIdentity.Id;
                    }
                    return base.GetLabelValue(labelId);
                default:
                    return base.GetLabelValue(labelId);
            }
        }
    }
}
