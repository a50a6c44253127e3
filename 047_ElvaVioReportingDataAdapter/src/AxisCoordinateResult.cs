/*
 * Collects the distinct coordinates of one axis: each is built from a non-empty sequence of
 * element identities and kept in a hash set, which stores equal coordinates once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	public class AxisCoordinateResult : IEnumerable<AxisCoordinate>
	{
		public int AxisId { get; private set; }

		public bool HasCoordinates => coordinates.Count > 0;

		private readonly HashSet<AxisCoordinate> coordinates = new HashSet<AxisCoordinate>();

		public AxisCoordinateResult(int axisId)
		{
			AxisId = axisId;
		}

		public void AddCoordinate(IEnumerable<ReportElementIdentity> elements)
		{
			Throw.IfNullOrEmpty(elements, "elements");
			coordinates.Add(new AxisCoordinate(elements));
		}

		public bool HasCoordinate(IEnumerable<ReportElementIdentity> elements)
		{
			Throw.IfNullOrEmpty(elements, "elements");
			// A fresh instance is looked up, so a match depends on AxisCoordinate equality and
			// hashing, not reference.
			return coordinates.Contains(new AxisCoordinate(elements));
		}

		public IEnumerator<AxisCoordinate> GetEnumerator() => coordinates.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
