using System;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// A strongly-typed identity that wraps the unstrongly-typed Id values of the REST API.
	/// </summary>
	public class WrappedReportElementIdentity : ReportElementIdentity
	{
		/// <summary>Initializes an actual identity with a wrapped identity.</summary>
		/// <param name="wrappedElementId">The Id of the wrapped entity.</param>
		public WrappedReportElementIdentity(ReportElementIdentity wrappedElementId)
			: base(wrappedElementId?.ElementType)
		{
			// The base constructor has already run with a null element type when the argument is
			// null, so the null check can only follow it.
			if (wrappedElementId == null)
			{
				throw new ArgumentNullException("wrappedElementId");
			}

			this.WrappedElementIdentity = wrappedElementId;
		}

		/// <summary>Gets the entity that this type wraps.</summary>
		public ReportElementIdentity WrappedElementIdentity { get; }

		/// <inheritdoc />
		protected override int GetHashCodeInternal()
		{
			// Hashing, equality and the unique identifier all defer to the wrapped identity, so a
			// wrapper compares and hashes like the identity it wraps.
			return this.WrappedElementIdentity.GetHashCode();
		}

		/// <inheritdoc />
		protected override long GetDeterministicUniqueIdentifierInternal()
		{
			return this.WrappedElementIdentity.GetDeterministicUniqueIdentifier();
		}

		/// <inheritdoc />
		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
			// Equality is checked from the wrapped identity's side against the other identity.
			return this.WrappedElementIdentity.Equals(identity);
		}

		/// <inheritdoc />
		public override XElement ToXml()
		{
			// Serializes as the wrapped identity; the wrapper leaves no trace in the XML.
			return this.WrappedElementIdentity.ToXml();
		}
	}
}
