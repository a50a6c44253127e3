/*
 * Calendar duration type whose year and month flags can be switched on after construction, for
 * setting up test calendars.
 */
namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockCalendarDurationType : CalendarDurationType
    {
        public MockCalendarDurationType(
            string id,
            TimeHierarchyIdentity timeHierarchyIdentity,
            string name,
            string pluralName,
            string nameFormat,
            string pluralNameFormat,
            string currentDescription,
            string namePositionFormat,
            int rank)
            : base(
                id,
                timeHierarchyIdentity,
                name,
                pluralName,
                nameFormat,
                pluralNameFormat,
                currentDescription,
                namePositionFormat,
                rank)
        {
        }

        /// <summary>
        /// Only sets the flag; nothing here clears it or stops IsMonth from also being set.
        /// </summary>
        public void SetIsYear()
        {
            this.IsYear = true;
        }

        /// <summary>
        /// Like SetIsYear, this only switches the flag on.
        /// </summary>
        public void SetIsMonth()
        {
            this.IsMonth = true;
        }
    }
}
