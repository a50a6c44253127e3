// Stands in for the maker's planning service: the served calendar of years, quarters and months.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The calendar of an instance: a standard calendar of years, each of four quarters of three
    /// months, built from the model's year list.
    /// </summary>
    public sealed class ModelCalendar
    {
        /// <summary>
        /// The stratum id of years.
        /// </summary>
        public const string YearStratumId = "3";

        /// <summary>
        /// The stratum id of quarters.
        /// </summary>
        public const string QuarterStratumId = "2";

        /// <summary>
        /// The stratum id of months.
        /// </summary>
        public const string MonthStratumId = "1";

        /// <summary>
        /// Gets the calendar id.
        /// </summary>
        public string Id { get; private set; } = "1";

        /// <summary>
        /// Gets the years in order.
        /// </summary>
        public List<ModelPeriod> Years { get; } = new List<ModelPeriod>();

        /// <summary>
        /// Gets all quarters in order.
        /// </summary>
        public List<ModelPeriod> Quarters { get; } = new List<ModelPeriod>();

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

                for (int quarterIndex = 0; quarterIndex < 4; quarterIndex++)
                {
                    DateTime quarterStart = start.AddMonths(quarterIndex * 3);
                    var quarter = new ModelPeriod
                    {
                        Id = (year.Id * 10) + quarterIndex + 1,
                        Code = year.Code + "Q" + (quarterIndex + 1).ToString(CultureInfo.InvariantCulture),
                        Label = "Q" + (quarterIndex + 1).ToString(CultureInfo.InvariantCulture) + " " + year.Label,
                        ShortName = "Q" + (quarterIndex + 1).ToString(CultureInfo.InvariantCulture),
                        StratumId = QuarterStratumId,
                        Start = quarterStart,
                        End = quarterStart.AddMonths(3).AddDays(-1),
                        Parent = year,
                    };

                    for (int month = quarterIndex * 3; month < (quarterIndex * 3) + 3; month++)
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
                        period.Months.Add(period);
                        quarter.Children.Add(period);
                        quarter.Months.Add(period);
                        year.Months.Add(period);
                        calendar.Months.Add(period);
                    }

                    year.Children.Add(quarter);
                    calendar.Quarters.Add(quarter);
                }

                calendar.Years.Add(year);
            }

            return calendar;
        }

        /// <summary>
        /// Finds a year, quarter or month by id or code.
        /// </summary>
        public ModelPeriod Find(string idOrCode)
        {
            return this.Years.Concat(this.Quarters).Concat(this.Months).FirstOrDefault(
                p => p.Id.ToString(CultureInfo.InvariantCulture) == idOrCode || p.Code == idOrCode);
        }
    }
}
