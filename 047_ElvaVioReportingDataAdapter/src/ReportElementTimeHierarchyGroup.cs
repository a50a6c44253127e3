/*
 * Describes a group of report elements tied to a calendar and a time hierarchy. Its element type
 * is always the Calendar known type, and the shorter constructor passes an empty description.
 */
namespace ElvaVio.Reporting.DataAdapter
{
	public class ReportElementTimeHierarchyGroup : ReportElementTypeGroup
	{
		/// <summary>
		/// The calendar the group's elements belong to, set once at construction.
		/// </summary>
		public CalendarIdentity CalendarId { get; }

		/// <summary>
		/// Gets the associated time hierarchy identity.
		/// </summary>
		public TimeHierarchyIdentity TimeHierarchyIdentity { get; }

		public ReportElementTimeHierarchyGroup(EntityIdentity identity,
			CalendarIdentity calendarIdentity,
			TimeHierarchyIdentity timeHierarchyIdentity,
			string name)
			: this(identity, calendarIdentity, timeHierarchyIdentity, name, string.Empty)
		{
		}

		public ReportElementTimeHierarchyGroup(EntityIdentity identity,
			CalendarIdentity calendarIdentity,
			TimeHierarchyIdentity timeHierarchyIdentity,
			string name, string description)
			: base(identity, name, KnownElementType.Calendar, description)
		{
			CalendarId = calendarIdentity;
			TimeHierarchyIdentity = timeHierarchyIdentity;
		}
	}
}
