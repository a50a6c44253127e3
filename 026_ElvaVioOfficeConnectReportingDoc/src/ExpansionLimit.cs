/*
 * Pairs a limit type with a non-negative value; the constructor rejects negative values with
 * ArgumentOutOfRangeException.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions {
	using System;

	public class ExpansionLimit {
		public ExpansionLimit(ExpansionLimitType type, int value) {
			if (value < 0) {
				throw new ArgumentOutOfRangeException(nameof(value), "Value must be greater than zero.");
			}
			this.Type = type;
			this.Value = value;
		}

		public ExpansionLimitType Type { get; }

		public int Value { get; }
	}
}
