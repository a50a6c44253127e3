using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// An identity implementation used to define a type of calendar element which may be used
    /// in place of real element identities as part of a set. 
    /// </summary>
    public class ReportingCalendarElementTypeIdentity : EntityIdentity
    {
        /// <summary>
        /// Sentinel ids sit at the very bottom of the int range and differ only by identity type,
        /// so relative and date part identities start from different hash seeds.
        /// </summary>
        private const int RelativeTypeId = int.MinValue;
        private const int DatePartTypeId = int.MinValue + 1;
        private readonly IdentityType identityType;

        /// <summary>
        /// The durationTypeId of this element type identity.
        /// </summary>
        public string DurationTypeId { get; }

        private ReportingCalendarElementTypeIdentity(IdentityType identityType, string durationTypeId)
        {
            this.DurationTypeId = durationTypeId;
            this.identityType = identityType;
        }

        /// <summary>
        /// Create a new element type identity for a calendar date part element type.
        /// </summary>
        /// <param name="durationType">The duration type that this element type represents.</param>
        /// <returns>A new element type identity.</returns>
        public static ReportingCalendarElementTypeIdentity CreateDatePartTypeIdentity(CalendarDurationType durationType)
        {
            // A null duration type falls back to the id "0", the same id a relative identity
            // carries.
            return new ReportingCalendarElementTypeIdentity(IdentityType.DatePart, durationType?.Id ?? "0");
        }

        /// <summary>
        /// Create a new element type identity for a calendar date part element type.
        /// </summary>
        /// <param name="durationTypeId">The duration type id that this element type represents.</param>
        /// <returns>A new element type identity.</returns>
        public static ReportingCalendarElementTypeIdentity CreateDatePartTypeIdentity(string durationTypeId)
        {
            return new ReportingCalendarElementTypeIdentity(IdentityType.DatePart, durationTypeId);
        }

        /// <summary>
        /// Create a new element type identity for a calendar relative element type.
        /// </summary>
        /// <returns>A new element type identity.</returns>
        public static ReportingCalendarElementTypeIdentity CreateRelativeTypeIdentity()
        {
            // Relative identities carry the id "0"; equality ignores the duration type id for
            // them, so every relative identity equals every other.
            return new ReportingCalendarElementTypeIdentity(IdentityType.Relative, "0");
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            // The hash mixes only the identity type and the duration type id, matching what Equals
            // compares; for relative identities the id is always "0", so equal relative identities
            // hash alike.
            return GeneralUtility.CombineHashCodes(this.identityType == IdentityType.Relative ? RelativeTypeId : DatePartTypeId,
                this.identityType, this.DurationTypeId);
        }

        #region Equality

        /// <inheritdoc />
        public override bool Equals(Identity other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var calendarIdentity = other as ReportingCalendarElementTypeIdentity;
            return calendarIdentity != null &&
                   calendarIdentity.identityType == this.identityType &&
                   // Relative elements are equal regardless of the id; date part elements must also match the duration type id
                   (this.identityType == IdentityType.Relative || this.DurationTypeId == calendarIdentity.DurationTypeId);
        }

        #endregion Equality

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement("calendarElementType",
                new XAttribute("type", this.identityType.ToString()),
                new XAttribute("durationTypeId", this.DurationTypeId ?? string.Empty));
        }


        /// <summary>
        /// The order is fixed: Relative is 0 and DatePart follows as 1.
        /// </summary>
        enum IdentityType
        {
            Relative = 0,
            DatePart,
        }
    }
}
