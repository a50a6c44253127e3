/*
 * Sorts element identities into matched identities and several kinds of unknown or unresolved
 * identities, and also holds the types that are restricted. Each optional collection is created
 * only when its property is first read. The Has checks test the backing fields directly, so
 * querying never allocates. AllIdentities merges every bucket into one lazy sequence.
 */
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class FilteredElementIdentitySet
	{
		/// <summary>
		/// These fields stay null until the matching property getter runs; null and empty mean the
		/// same thing to the Has checks and to AllIdentities.
		/// </summary>
		private Collection<ReportElementIdentity> unknownIdentities;

		private Collection<DatePartCalendarElementIdentity> unresolvedDateParts;

		private Collection<RelativeCalendarElementIdentity> unknownRelativeCalendarIdentities;

		private Collection<DatePartCalendarElementIdentity> unknownDateParts;

		private HashSet<ReportElementType> restrictedTypes;

		public bool AreDatePartsExcluded
		{
			get;
			set;
		}

		public ICollection<ReportElementType> RestrictedTypes
		{
			get
			{
				if (restrictedTypes == null)
				{
					restrictedTypes = new HashSet<ReportElementType>();
				}
				return restrictedTypes;
			}
		}

		public ReportElementIdentityCollection FilteredIdentities
		{
			get;
		} = new ReportElementIdentityCollection();

		public Collection<ReportElementIdentity> UnknownIdentities
		{
			get
			{
				if (unknownIdentities == null)
				{
					unknownIdentities = new Collection<ReportElementIdentity>();
				}
				return unknownIdentities;
			}
		}

		/// <summary>
		/// True when any element type among FilteredIdentities is a Period type.
		/// </summary>
		public bool HasResolvedCalendarIdentities => FilteredIdentities.ElementTypes.Any((ReportElementType t) => t.KnownElementType == KnownElementType.Period);

		public Collection<DatePartCalendarElementIdentity> UnresolvedDateParts
		{
			get
			{
				if (unresolvedDateParts == null)
				{
					unresolvedDateParts = new Collection<DatePartCalendarElementIdentity>();
				}
				return unresolvedDateParts;
			}
		}

		/// <summary>
		/// Null-conditional: when the collection was never created, the comparison is against null
		/// and yields false.
		/// </summary>
		public bool HasUnresolvedDateParts => unresolvedDateParts?.Count > 0;

		public Collection<DatePartCalendarElementIdentity> UnknownDateParts
		{
			get
			{
				if (unknownDateParts == null)
				{
					unknownDateParts = new Collection<DatePartCalendarElementIdentity>();
				}
				return unknownDateParts;
			}
		}

		public bool HasUnknownDateParts => unknownDateParts?.Count > 0;

		public Collection<RelativeCalendarElementIdentity> UnknownRelativeCalendarIdentities
		{
			get
			{
				if (unknownRelativeCalendarIdentities == null)
				{
					unknownRelativeCalendarIdentities = new Collection<RelativeCalendarElementIdentity>();
				}
				return unknownRelativeCalendarIdentities;
			}
		}

		public bool HasUnknownRelativeCalendarIdentities => unknownRelativeCalendarIdentities?.Count > 0;

		public bool HasAnyUnresolvedOrUnknownCalendarIdentity => HasUnknownRelativeCalendarIdentities || HasUnresolvedDateParts || HasUnknownDateParts;

		/// <summary>
		/// Yields filtered identities, then unknown ones, unknown relative calendar ones,
		/// unresolved date parts and unknown date parts. Buckets that were never created are
		/// skipped. Enumeration reads the collections as they are at that moment.
		/// </summary>
		public IEnumerable<ReportElementIdentity> AllIdentities
		{
			get
			{
				foreach (ReportElementIdentity filteredIdentity in FilteredIdentities)
				{
					yield return filteredIdentity;
				}
				if (unknownIdentities != null)
				{
					foreach (ReportElementIdentity unknownIdentity in unknownIdentities)
					{
						yield return unknownIdentity;
					}
				}
				if (unknownRelativeCalendarIdentities != null)
				{
					foreach (RelativeCalendarElementIdentity unknownRelativeCalendarIdentity in unknownRelativeCalendarIdentities)
					{
						yield return unknownRelativeCalendarIdentity;
					}
				}
				if (unresolvedDateParts != null)
				{
					foreach (DatePartCalendarElementIdentity unresolvedDatePart in unresolvedDateParts)
					{
						yield return unresolvedDatePart;
					}
				}
				if (unknownDateParts != null)
				{
					foreach (DatePartCalendarElementIdentity unknownDatePart in unknownDateParts)
					{
						yield return unknownDatePart;
					}
				}
			}
		}
	}
}
