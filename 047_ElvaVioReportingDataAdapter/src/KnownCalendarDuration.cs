namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// The well-known calendar durations.
	/// </summary>
	public enum KnownCalendarDuration
	{
		/// <summary>The undefined duration type.</summary>
		None = 0,
		/// <summary>Annually.</summary>
		Year = 1,
		/// <summary>Every quarter.</summary>
		Quarter = 2,
		/// <summary>At the specified periodicity. Often undefined unless being reported on.</summary>
		Period = 3,
		/// <summary>Monthly.</summary>
		Month = 4,
		/// <summary>After each week elapses.</summary>
		Week = 5,
		/// <summary>After each day elapses.</summary>
		Day = 6,
		/// <summary>Custom calendar requirements.</summary>
		Custom = 100
	}
}
