// Stands in for the maker's planning service: a time period (a year, a quarter or a month) of the
// served calendar.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A period of the calendar: a year with its quarters, a quarter with its months, or a month.
    /// </summary>
    public sealed class ModelPeriod
    {
        /// <summary>
        /// Gets or sets the numeric id, e.g. 2025 for a year, 20251 for its first quarter and 202501
        /// for its first month.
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
        /// Gets or sets the stratum id (3 for years, 2 for quarters, 1 for months).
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
        /// Gets or sets the year of a quarter or month.
        /// </summary>
        public ModelPeriod Parent { get; set; }

        /// <summary>
        /// Gets the periods of the next stratum down: the quarters of a year, the months of a quarter.
        /// </summary>
        public List<ModelPeriod> Children { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets the months the period covers, in order (a month covers itself).
        /// </summary>
        public List<ModelPeriod> Months { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets a value indicating whether the period is a month (a leaf of the calendar).
        /// </summary>
        public bool IsMonth => this.Timeslot >= 0;
    }
}
