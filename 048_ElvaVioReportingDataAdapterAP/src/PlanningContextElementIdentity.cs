/*
 * Identifies a planning context element: a time context tied to a duration type and optionally
 * marked as a beginning balance. Five shared instances cover year-to-date and quarter-to-date,
 * each with and without beginning balance, plus a month beginning balance. Each of them uses the
 * standard duration type id both as its own id and as the related duration type. ToXml adds the
 * duration type and the flag to the base XML, and FromXml reads them back with defaults. Equality
 * and the hash code both extend the base versions with the same two fields, so equal identities
 * hash alike.
 */
using System.Diagnostics;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    [DebuggerDisplay("{GetType().Name,nq}: {Id}|FromDurationType = {RelatedDurationTypeId} IsBeginningBalance = {IsBeginningBalance}")]
    public class PlanningContextElementIdentity : PlanningElementIdentity
    {
        private const string IsBeginningBalanceAttributeName = "isBeginningBalance";
        private const string DurationTypeIdAttributeName = "durationTypeId";

        public string RelatedDurationTypeId { get; }

        public bool IsBeginningBalance { get; }

        public static PlanningContextElementIdentity StandardYtd { get; }
           = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningYear.Id, PlanningCalendarDurationType.PlanningYear.Id, false);

        public static PlanningContextElementIdentity StandardYtdBeginningBalance { get; }
            = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningYear.Id, PlanningCalendarDurationType.PlanningYear.Id, true);

        public static PlanningContextElementIdentity StandardQtd { get; }
            = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningQuarter.Id, PlanningCalendarDurationType.PlanningQuarter.Id, false);

        public static PlanningContextElementIdentity StandardQtdBeginningBalance { get; }
            = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningQuarter.Id, PlanningCalendarDurationType.PlanningQuarter.Id, true);

        public static PlanningContextElementIdentity StandardBeginningBalance { get; }
            = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningMonth.Id, PlanningCalendarDurationType.PlanningMonth.Id, true);

        public PlanningContextElementIdentity(string id, string relatedDurationTypeId, bool isBeginningBalance) 
            : this(id, relatedDurationTypeId, isBeginningBalance, PlanningElementType.ContextElementType)
        {
        }

        internal PlanningContextElementIdentity(string id, string relatedDurationTypeId, bool isBeginningBalance, PlanningElementType timeElementType)
            : base(id, timeElementType)
        {
            IsBeginningBalance = isBeginningBalance;
            RelatedDurationTypeId = relatedDurationTypeId;
        }

        internal static PlanningContextElementIdentity FromXml(XElement element, string id, PlanningElementType contextType)
        {
            // A missing isBeginningBalance attribute reads as false. This matches ToXml, which
            // writes the attribute only when the flag is true.
            var isBeginningBalance = element.GetAttributeValue(IsBeginningBalanceAttributeName, false);
            var durationTypeId = element.Attribute(DurationTypeIdAttributeName)?.Value;
            // An absent or empty durationTypeId becomes "0". The id itself comes from the caller,
            // not from this node.
            var contextDurationTypeId = string.IsNullOrEmpty(durationTypeId) ? "0" : durationTypeId;
            return new PlanningContextElementIdentity(id, contextDurationTypeId, isBeginningBalance, contextType);
        }


        public override XElement ToXml()
        {
            XElement element = base.ToXml();
            // SetAttributeValue with a null value removes the attribute instead of writing it. So
            // a null RelatedDurationTypeId leaves no durationTypeId attribute, and FromXml then
            // reads "0".
            element.SetAttributeValue(DurationTypeIdAttributeName, RelatedDurationTypeId);
            if (IsBeginningBalance)
            {
                element.SetAttributeValue(IsBeginningBalanceAttributeName, XmlConvert.ToString(IsBeginningBalance));
            }
            return element;
        }

        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            var other = identity as PlanningContextElementIdentity;
            // The type check comes first, so a null cast result is never used; duration type ids
            // are compared ordinally.
            return other != null && base.EqualsInternal(identity) &&
                   RelatedDurationTypeId.EqualsOrdinal(other.RelatedDurationTypeId) &&
                   IsBeginningBalance == other.IsBeginningBalance;
        }

        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(base.GetHashCodeInternal(), RelatedDurationTypeId, IsBeginningBalance);
        }
    }
}
