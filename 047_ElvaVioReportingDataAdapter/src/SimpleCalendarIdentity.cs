using ElvaVio.Common;
using System;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>A calendar identity based on a string value.</summary>
	public sealed class SimpleCalendarIdentity : CalendarIdentity
	{
		/// <summary>
		/// Represents the XML element name associated with instances of this class
		/// </summary>
		public const string XmlElementName = "calendarId";

		/// <summary>
		/// Gets the value contained by this ID
		/// </summary>
		public string CalendarId { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public SimpleCalendarIdentity(string calendarId)
		{
			CalendarId = calendarId;
		}

		/// <summary>
		/// Checks two IDs for equality by comparing their values.
		/// </summary>
		/// <param name="identity">Second ID to compare to this ID.</param>
		/// <returns>A Boolean indicating if the two IDs have the same value.</returns>
		public bool Equals(SimpleCalendarIdentity identity)
		{
			// A null argument is never equal, even when this CalendarId is null.
			if (ReferenceEquals(identity, null)) return false;

			// Ordinal string comparison, which matches the ordinal hash below. Case differences
			// make distinct identities.
			return CalendarId == identity.CalendarId;
		}

		/// <summary>
		/// Checks the ID against another for equality based on their values.
		/// </summary>
		/// <param name="other">The object to compare to this.</param>
		/// <returns>A Boolean indicating if the values of the objects are the same.</returns>
		public override bool Equals(Identity other)
		{
			if (ReferenceEquals(this, other)) return true;

			return Equals(other as SimpleCalendarIdentity);
		}

		/// <summary>
		/// Gets the internal hash code to uniquely identify the ID.
		/// </summary>
		/// <returns>The computed hash code.</returns>
		protected override int GetHashCodeInternal()
		{
			// Throws if CalendarId is null, because the constructor accepts null.
			return CalendarId.GetHashCode(StringComparison.Ordinal);
		}

		/// <summary>
		/// Creates an XML element containing the data representing this ID.
		/// </summary>
		/// <returns>A representation of this ID as an XML element.</returns>
		public override XElement ToXml()
		{
			// The element name must stay equal to what FromXml asserts, or round-tripping fails.
			return new XElement(XmlElementName, CalendarId);
		}

		/// <summary>
		/// Builds an ID from the XML data contained in an element.
		/// </summary>
		/// <param name="element">The XML element from which to reconstruct data</param>
		/// <returns>The reconstructed ID</returns>
		public static SimpleCalendarIdentity FromXml(XElement element)
		{
			GeneralUtility.CheckNotNull(element, "element");
			element.AssertName(XmlElementName);

			// The whole text content of the element becomes the id. An empty element gives an
			// empty string, not null.
			return new SimpleCalendarIdentity(calendarId: element.Value);
		}
	}
}
