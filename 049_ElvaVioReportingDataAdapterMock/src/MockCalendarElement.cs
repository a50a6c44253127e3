/*
 * Report calendar element that passes every constructor argument to its base, with or without a
 * time hierarchy identity, and changes only label lookup.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockCalendarElement : ReportCalendarElement
    {
        public MockCalendarElement(
            CalendarElementIdentity id,
            string name,
            string description,
            DateTime startDate,
            DateTime endDate,
            CalendarDurationType durationType)
            : base(id, name, description, startDate, endDate, durationType)
        {
        }

        public MockCalendarElement(
            CalendarElementIdentity id,
            TimeHierarchyIdentity timeHierarchyIdentity,
            string name,
            string description,
            DateTime startDate,
            DateTime endDate,
            CalendarDurationType durationType)
            : base(id, timeHierarchyIdentity, name, description, startDate, endDate, durationType)
        {
        }

        /// <summary>
        /// Label 1 returns the element's name; every other label falls through to the base class
        /// lookup.
        /// </summary>
        public override string GetLabelValue(int labelId)
        {
            if (labelId == 1)
            {
                return this.Name;
            }

            return base.GetLabelValue(labelId);
        }
    }
}
