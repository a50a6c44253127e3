/*
 * Defines the planning calendar's three standard duration types (year, quarter and month) as
 * shared static instances built on CalendarDurationType. Each copies the names, formats, current
 * description and rank of the matching base Year, Quarter or Month type, and takes its id and
 * stratum id from the stratum constants. Only the month instance is marked IsDefault. Only year
 * and month set the base IsYear or IsMonth flag; quarter sets neither. Other code in the assembly
 * can build more instances through the public constructors and flag them with SetIsYear or
 * SetIsMonth.
 */
using System.Globalization;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class PlanningCalendarDurationType : CalendarDurationType
    {
        /// <summary>
        /// Stratum numbers for the standard types. Each is added to
        /// CalendarDurationType.FirstCustomDurationTypeId to form the type id, and is also used as
        /// text for StratumId. For year this gives the id FirstCustomDurationTypeId + 3 and the
        /// StratumId "3".
        /// </summary>
        public const int StandardYearStratumId = 3;
        public const int StandardQuarterStratumId = 2;
        public const int StandardMonthStratumId = 1;
        public string StratumId { get; }
        public bool IsDefault { get; internal set; }

        /// <summary>
        /// Both numbers are formatted with the invariant culture, so the id strings do not change
        /// with the current culture.
        /// </summary>
        public static PlanningCalendarDurationType PlanningYear { get; }
            = new PlanningCalendarDurationType((CalendarDurationType.FirstCustomDurationTypeId + StandardYearStratumId).ToString(CultureInfo.InvariantCulture),
                StandardYearStratumId.ToString(CultureInfo.InvariantCulture), CalendarDurationType.Year.Name, CalendarDurationType.Year.NamePlural,
                CalendarDurationType.Year.NameFormat, CalendarDurationType.Year.NameFormatPlural,
                CalendarDurationType.Year.CurrentDescription, CalendarDurationType.Year.NamePositionFormat,
                CalendarDurationType.Year.Rank)
            { IsYear = true };

        public static PlanningCalendarDurationType PlanningQuarter { get; }
            = new PlanningCalendarDurationType((CalendarDurationType.FirstCustomDurationTypeId + StandardQuarterStratumId).ToString(CultureInfo.InvariantCulture),
                StandardQuarterStratumId.ToString(CultureInfo.InvariantCulture),
                CalendarDurationType.Quarter.Name,
                CalendarDurationType.Quarter.NamePlural, CalendarDurationType.Quarter.NameFormat,
                CalendarDurationType.Quarter.NameFormatPlural, CalendarDurationType.Quarter.CurrentDescription,
                CalendarDurationType.Quarter.NamePositionFormat, CalendarDurationType.Quarter.Rank);

        public static PlanningCalendarDurationType PlanningMonth { get; }
            = new PlanningCalendarDurationType((CalendarDurationType.FirstCustomDurationTypeId + StandardMonthStratumId).ToString(CultureInfo.InvariantCulture),
                StandardMonthStratumId.ToString(CultureInfo.InvariantCulture), CalendarDurationType.Month.Name,
                CalendarDurationType.Month.NamePlural,
                CalendarDurationType.Month.NameFormat, CalendarDurationType.Month.NameFormatPlural,
                CalendarDurationType.Month.CurrentDescription, CalendarDurationType.Month.NamePositionFormat,
                CalendarDurationType.Month.Rank)
            { IsMonth = true, IsDefault = true };

        /// <summary>
        /// Lets code in this assembly set the base flag on instances built through the
        /// constructors, where no object initializer is used.
        /// </summary>
        internal void SetIsYear()
        {
            base.IsYear = true;
        }
        internal void SetIsMonth()
        {
            base.IsMonth = true;
        }

        /// <summary>
        /// Shorthand for the full constructor with no time hierarchy identity.
        /// </summary>
        public PlanningCalendarDurationType(string id, string stratumId, string name, string pluralName, string nameFormat, string pluralNameFormat, 
            string currentDescription, string namePositionFormat, int rank)
            : this(id, stratumId, name, pluralName, nameFormat, pluralNameFormat, currentDescription, namePositionFormat, rank, null)
        {
        }
        public PlanningCalendarDurationType(string id, string stratumId, string name, string pluralName, string nameFormat, string pluralNameFormat, 
            string currentDescription, string namePositionFormat, int rank, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
            : base(id, timeHierarchyIdentity, name, pluralName, nameFormat, pluralNameFormat, currentDescription,
                namePositionFormat, rank)
        {
                StratumId = stratumId;
        }
    }
}
