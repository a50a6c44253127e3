// Stands in for the maker's planning service: a time period (a year or one of its months) of the
// served calendar.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A period of the calendar: a year with its months, or a month.
    /// </summary>
    public sealed class ModelPeriod
    {
        /// <summary>
        /// Gets or sets the numeric id, e.g. 2025 for a year and 202501 for its first month.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Gets or sets the stratum id (1 for years, 2 for months).
        /// </summary>
        public string StratumId { get; set; }

        /// <summary>
        /// Gets or sets the first day.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the last day.
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// Gets or sets the month's position in the calendar, counted from 0; -1 for a year.
        /// </summary>
        public int Timeslot { get; set; } = -1;

        /// <summary>
        /// Gets or sets the parent year of a month.
        /// </summary>
        public ModelPeriod Parent { get; set; }

        /// <summary>
        /// Gets the months of a year.
        /// </summary>
        public List<ModelPeriod> Children { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets a value indicating whether the period is a month (a leaf of the calendar).
        /// </summary>
        public bool IsMonth => this.Timeslot >= 0;
    }
}
