using System;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents an unique identifier for an element within a calendar.
	/// </summary>
	public abstract class CalendarElementIdentity : ReportElementIdentity
	{
		/// <summary>Calendar ID</summary>
		public CalendarIdentity CalendarId { get; private set; }

		/// <summary>Initializes the identity with its element type and calendar ID.</summary>
		protected CalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId) : base(elementType)
		{
			if (elementType == null)
			{
				throw new ArgumentNullException(nameof(elementType));
			}
			if (calendarId == null)
			{
				throw new ArgumentNullException(nameof(calendarId));
			}

			CalendarId = calendarId;
		}

		/// <summary>
		/// Two identities are equal when their element types and calendars match. Nothing else
		/// about the element is compared here.
		/// </summary>
		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
			if (ReferenceEquals(this, identity)) return true;

			bool equal = false;

			if (!ReferenceEquals(identity, null))
			{
				// The element type Ids are compared first, so identities of different types never
				// match even within one calendar.
				if (ElementType.Id.Equals(identity.ElementType.Id))
				{
					if (identity is CalendarElementIdentity calendarElementId)
					{
						equal = CalendarId.Equals(calendarElementId.CalendarId);
					}
				}
			}

			return equal;
		}
	}
}
