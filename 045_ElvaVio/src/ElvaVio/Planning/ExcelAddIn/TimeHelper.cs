using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Answers the display options' questions about a calendar: its root periods (one per column
    /// of the sheet's stratum), its leaf periods (those without children, in date order), and
    /// lookups by code, encoded key, timeslot, date and offset.
    /// </summary>
    public class TimeHelper
    {
        private readonly List<Period> rootPeriods;
        private readonly List<Period> allPeriods;
        private readonly List<Period> leafPeriods;
        private readonly Stratum highestStratum;

        public TimeHelper(Stratum stratum, IEnumerable<Period> periods, Stratum highestStratum)
        {
            this.Stratum = stratum;
            this.highestStratum = highestStratum;
            this.rootPeriods = (periods ?? Enumerable.Empty<Period>()).OrderBy(p => p.StartDate).ToList();
            this.allPeriods = Flatten(this.rootPeriods).ToList();
            this.leafPeriods = this.allPeriods.Where(p => p.Periods.Count == 0).OrderBy(p => p.StartDate).ToList();
        }

        /// <summary>
        /// The stratum of the root periods.
        /// </summary>
        public Stratum Stratum { get; }

        /// <summary>
        /// The name of the highest stratum the user may pick, shown beside the leaf lists.
        /// </summary>
        public string HighestStratumLabel => this.highestStratum?.Name ?? string.Empty;

        public IEnumerable<Period> RootPeriods => this.rootPeriods;

        public IEnumerable<Period> LeafPeriods => this.leafPeriods;

        /// <summary>
        /// The last leaf period, or null for an empty calendar.
        /// </summary>
        public Period LastPeriod => this.leafPeriods.LastOrDefault();

        public Period GetPeriodWithCode(string code)
        {
            return string.IsNullOrEmpty(code) ? null : this.allPeriods.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public Period GetPeriodByEncodedKey(string encodedKey)
        {
            return string.IsNullOrEmpty(encodedKey) ? null : this.allPeriods.FirstOrDefault(p => string.Equals(p.EncodedTimePeriod, encodedKey, StringComparison.Ordinal));
        }

        public Period GetLeafPeriodForTimeslot(int timeslot)
        {
            return this.leafPeriods.FirstOrDefault(p => p.Timeslot == timeslot);
        }

        /// <summary>
        /// Returns the leaf that lies the offset number of leaves after (or, for a negative offset,
        /// before) the leaf holding the date; null when the date or the result is outside the
        /// calendar.
        /// </summary>
        public Period GetLeafWithOffset(DateTime date, int offset)
        {
            int index = this.leafPeriods.FindIndex(p => p.StartDate <= date && date < p.EndDate);
            if (index < 0)
            {
                return null;
            }

            index += offset;
            return index >= 0 && index < this.leafPeriods.Count ? this.leafPeriods[index] : null;
        }

        /// <summary>
        /// Finds the period of the stratum that holds today, and returns its first leaf for a start
        /// period or its last leaf for an end period; null when no period of the stratum holds today.
        /// </summary>
        public Period GetLeafPeriodForCurrentStratum(string stratumId, bool isStartPeriod)
        {
            DateTime today = DateTime.Today;
            Period current = this.allPeriods.FirstOrDefault(p => p.StratumId == stratumId && p.StartDate <= today && today < p.EndDate);
            if (current == null)
            {
                return null;
            }

            var leaves = this.leafPeriods.Where(p => current.StartDate <= p.StartDate && p.StartDate < current.EndDate).ToList();
            if (leaves.Count == 0)
            {
                return current;
            }

            return isStartPeriod ? leaves.First() : leaves.Last();
        }

        private static IEnumerable<Period> Flatten(IEnumerable<Period> periods)
        {
            foreach (var period in periods)
            {
                yield return period;
                foreach (var child in Flatten(period.Periods))
                {
                    yield return child;
                }
            }
        }
    }
}
