// Stands in for the maker's planning service: the served calendar of years and months.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The calendar of an instance: years of twelve months each, built from the model's year list.
    /// </summary>
    public sealed class ModelCalendar
    {
        /// <summary>
        /// The stratum id of years.
        /// </summary>
        public const string YearStratumId = "1";

        /// <summary>
        /// The stratum id of months.
        /// </summary>
        public const string MonthStratumId = "2";

        /// <summary>
        /// Gets the calendar id.
        /// </summary>
        public string Id { get; private set; } = "1";

        /// <summary>
        /// Gets the years in order.
        /// </summary>
        public List<ModelPeriod> Years { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets all months in order; a month's index is its timeslot.
        /// </summary>
        public List<ModelPeriod> Months { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Reads the calendar: each year element gives a code, a label and its first day.
        /// </summary>
        public static ModelCalendar Read(XElement element)
        {
            var calendar = new ModelCalendar();
            if (element == null)
            {
                return calendar;
            }

            calendar.Id = (string)element.Attribute("id") ?? calendar.Id;
            foreach (XElement yearElement in element.Elements("year"))
            {
                DateTime start = DateTime.ParseExact((string)yearElement.Attribute("start"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var year = new ModelPeriod
                {
                    Id = start.Year,
                    Code = (string)yearElement.Attribute("code"),
                    Label = (string)yearElement.Attribute("label") ?? (string)yearElement.Attribute("code"),
                    ShortName = (string)yearElement.Attribute("code"),
                    StratumId = YearStratumId,
                    Start = start,
                    End = start.AddYears(1).AddDays(-1),
                };

                for (int month = 0; month < 12; month++)
                {
                    DateTime monthStart = start.AddMonths(month);
                    var period = new ModelPeriod
                    {
                        Id = (year.Id * 100) + month + 1,
                        Code = year.Code + "M" + (month + 1).ToString("00", CultureInfo.InvariantCulture),
                        Label = monthStart.ToString("MMM yyyy", CultureInfo.InvariantCulture),
                        ShortName = monthStart.ToString("MMM", CultureInfo.InvariantCulture),
                        StratumId = MonthStratumId,
                        Start = monthStart,
                        End = monthStart.AddMonths(1).AddDays(-1),
                        Timeslot = calendar.Months.Count,
                        Parent = year,
                    };
                    year.Children.Add(period);
                    calendar.Months.Add(period);
                }

                calendar.Years.Add(year);
            }

            return calendar;
        }

        /// <summary>
        /// Finds a year or month by id or code.
        /// </summary>
        public ModelPeriod Find(string idOrCode)
        {
            return this.Years.Concat(this.Months).FirstOrDefault(
                p => p.Id.ToString(CultureInfo.InvariantCulture) == idOrCode || p.Code == idOrCode);
        }
    }
}
