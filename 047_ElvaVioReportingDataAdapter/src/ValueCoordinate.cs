using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>The offset of the value within the override table.</summary>
	public class ValueCoordinate
	{
		/// <summary>Initializes the override offset for the element with the specified value.</summary>
		public ValueCoordinate(IEnumerable<ReportElementIdentity> elements, object value)
		{
			// A coordinate needs at least one element; null or empty input is rejected before
			// anything is stored. Value itself may be null.
			Throw.IfNullOrEmpty(elements, "elements");
			// The element sequence is kept as given, not copied.
			this.Elements = elements;
			this.Value = value;
		}

		/// <summary>Gets the list of elements that, together, describe this specific coordinate.</summary>
		public IEnumerable<ReportElementIdentity> Elements { get; }

		/// <summary>Gets the override value.</summary>
		public object Value { get; }
	}
}
