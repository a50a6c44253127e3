/*
 * Ordered, enumerable list of expansion limits in which each value is validated by ExpansionLimit;
 * the two-argument constructor adds a Report limit and then an ExpansionDescendants limit.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions {
	using System.Collections;
	using System.Collections.Generic;

	public class ExpansionLimitCollection : IEnumerable<ExpansionLimit> {
		private readonly List<ExpansionLimit> limits = new List<ExpansionLimit>();

		public ExpansionLimitCollection() {
			
		}

		public ExpansionLimitCollection(int reportLimit, int descendantsLimit) {
			this.Add(ExpansionLimitType.Report, reportLimit);
			this.Add(ExpansionLimitType.ExpansionDescendants, descendantsLimit);
		}

		/// <summary>
		/// Entries of the same type are not merged; each call appends another entry.
		/// </summary>
		public void Add(ExpansionLimitType type, int value) {
			this.limits.Add(new ExpansionLimit(type, value));
		}

		public IEnumerator<ExpansionLimit> GetEnumerator() {
			return this.limits.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
	}
}
