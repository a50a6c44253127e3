using System;
using System.Globalization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The duration of the periods of a calendar level: year, quarter, month, day or a duration
    /// that a data adapter defines.
    /// </summary>
    /// <remarks>
    /// Two duration types are equal when their identifiers are equal, whatever time hierarchy
    /// they belong to.
    /// </remarks>
    public class CalendarDurationType : IEquatable<CalendarDurationType>
    {
        /// <summary>
        /// The first identifier a data adapter may use for its own duration types.
        /// </summary>
        public const int FirstCustomDurationTypeId = (int)KnownCalendarDuration.Custom;

        /// <summary>
        /// Gets the day duration.
        /// </summary>
        public static CalendarDurationType Day { get; } = new CalendarDurationType(
            "0",
            null,
            Strings.DayDurationName,
            Strings.DayDurationNamePlural,
            Strings.DayDurationNameFormat,
            Strings.DayDurationNameFormatPlural,
            Strings.DayCurrentDescription,
            Strings.DayDurationNamePositionFormat,
            (int)CalendarDurationRank.Day);

        /// <summary>
        /// Gets the month duration.
        /// </summary>
        public static CalendarDurationType Month { get; } = new CalendarDurationType(
            "1",
            null,
            Strings.MonthDurationName,
            Strings.MonthDurationNamePlural,
            Strings.MonthDurationNameFormat,
            Strings.MonthDurationNameFormatPlural,
            Strings.MonthCurrentDescription,
            Strings.MonthDurationNamePositionFormat,
            (int)CalendarDurationRank.Month)
        {
            IsMonth = true,
        };

        /// <summary>
        /// Gets the quarter duration.
        /// </summary>
        public static CalendarDurationType Quarter { get; } = new CalendarDurationType(
            "2",
            null,
            Strings.QuarterDurationName,
            Strings.QuarterDurationNamePlural,
            Strings.QuarterDurationNameFormat,
            Strings.QuarterDurationNameFormatPlural,
            Strings.QuarterCurrentDescription,
            Strings.QuarterDurationNamePositionFormat,
            (int)CalendarDurationRank.Quarter);

        /// <summary>
        /// Gets the year duration.
        /// </summary>
        public static CalendarDurationType Year { get; } = new CalendarDurationType(
            "3",
            null,
            Strings.YearDurationName,
            Strings.YearDurationNamePlural,
            Strings.YearDurationNameFormat,
            Strings.YearDurationNameFormatPlural,
            Strings.YearCurrentDescription,
            Strings.YearDurationNamePositionFormat,
            (int)CalendarDurationRank.Year)
        {
            IsYear = true,
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarDurationType"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="timeHierarchyIdentity">The time hierarchy the duration belongs to; may be <see langword="null"/>.</param>
        /// <param name="name">The name, e.g. "month".</param>
        /// <param name="pluralName">The plural name, e.g. "months".</param>
        /// <param name="nameFormat">The format of a count of one such period.</param>
        /// <param name="pluralNameFormat">The format of a count of several such periods.</param>
        /// <param name="currentDescription">The text that describes the current period.</param>
        /// <param name="namePositionFormat">The format of a period by its position.</param>
        /// <param name="rank">The rank; a longer duration has a higher rank.</param>
        public CalendarDurationType(
            string id,
            TimeHierarchyIdentity timeHierarchyIdentity,
            string name,
            string pluralName,
            string nameFormat,
            string pluralNameFormat,
            string currentDescription,
            string namePositionFormat,
            int rank)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(id));
            }

            this.Id = id;
            this.TimeHierarchyIdentity = timeHierarchyIdentity;
            this.Name = name;
            this.NamePlural = pluralName;
            this.NameFormat = nameFormat;
            this.NameFormatPlural = pluralNameFormat;
            this.CurrentDescription = currentDescription;
            this.NamePositionFormat = namePositionFormat;
            this.Rank = rank;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the time hierarchy the duration belongs to, if any.
        /// </summary>
        public TimeHierarchyIdentity TimeHierarchyIdentity { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the plural name.
        /// </summary>
        public string NamePlural { get; }

        /// <summary>
        /// Gets the format of a count of one such period.
        /// </summary>
        public string NameFormat { get; }

        /// <summary>
        /// Gets the format of a count of several such periods.
        /// </summary>
        public string NameFormatPlural { get; }

        /// <summary>
        /// Gets the text that describes the current period.
        /// </summary>
        public string CurrentDescription { get; }

        /// <summary>
        /// Gets the format of a period by its position.
        /// </summary>
        public string NamePositionFormat { get; }

        /// <summary>
        /// Gets the rank; a longer duration has a higher rank.
        /// </summary>
        public int Rank { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the periods of this duration are years.
        /// </summary>
        public bool IsYear { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the periods of this duration are months.
        /// </summary>
        public bool IsMonth { get; protected set; }

        /// <inheritdoc />
        public bool Equals(CalendarDurationType other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && string.Equals(this.Id, other.Id, StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as CalendarDurationType);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(this.Id);
        }
    }
}
