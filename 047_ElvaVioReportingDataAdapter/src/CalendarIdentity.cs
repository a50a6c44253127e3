namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Represents an unique identifier for a calendar.</summary>
	public abstract class CalendarIdentity : EntityIdentity
	{
		/// <summary>Default protected constructor to prevent initialization.</summary>
		protected CalendarIdentity()
		{
		}
	}
}
