/*
 * Remembers, for each format property, the format every location had before it was first changed,
 * so that those changes can later be undone. SetFormat records the current format, read with
 * GetFormatting, and then applies the new one through the abstract SetFormatCore. The reset
 * methods group the stored originals by format, so each distinct format is restored in one
 * SetFormatCore call. Subclasses supply the actual cell-format reads and writes. Resetting leaves
 * the stored originals in place.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    public abstract class GridFormatter : IGridFormatter
    {
        /// <summary>
        /// Outer key is the format property; the inner map holds each location's format from before
        /// its first SetFormat for that property.
        /// </summary>
        private readonly Dictionary<FormatProperty, Dictionary<Location, RangeFormat>> formatLookup =
            new Dictionary<FormatProperty, Dictionary<Location, RangeFormat>>();

        protected abstract void SetFormatCore(
            IEnumerable<CellAddress> addresses, FormatProperty formatProperty, RangeFormat format);

        protected abstract RangeFormat GetFormatting(CellAddress cellAddress, FormatProperty formatProperty);

        /// <summary>
        /// Stored originals are grouped by format. For example, if A1 and B1 were originally X and
        /// C1 was Y, this makes two SetFormatCore calls: one for A1 and B1, and one for C1.
        /// </summary>
        public void ResetAll()
        {
            foreach (var formatLocations in this.formatLookup)
            {
                var formatProperty = formatLocations.Key;
                var locationsLookup = formatLocations.Value;
                var locationsGroupedByResetFormat = locationsLookup.GroupBy(
                    kvp => kvp.Value, kvp => kvp.Key);
                foreach (var formatLocationGrouping in locationsGroupedByResetFormat)
                {
                    this.SetFormatCore(formatLocationGrouping, formatProperty, formatLocationGrouping.Key);
                }
            }
        }

        public void ResetFormat(IEnumerable<Location> locations)
        {
            // Throws on a null or empty sequence, then restores every property that has ever been
            // set.
            Throw.IfNullOrEmpty(locations, nameof(locations));
            foreach (var formatProperty in this.formatLookup.Keys)
            {
                this.ResetFormat(locations, formatProperty);
            }
        }

        public void ResetFormat(IEnumerable<Location> locations, FormatProperty formatProperty)
        {
            Throw.IfNullOrEmpty(locations, nameof(locations));
            // A property that was never set has nothing to restore.
            if (!this.formatLookup.TryGetValue(formatProperty, out var locationLookup))
            {
                return;
            }

            var formatLocationLookup = new Dictionary<RangeFormat, List<Location>>();
            foreach (var location in locations)
            {
                // Locations never formatted for this property are skipped.
                if (locationLookup.TryGetValue(location, out var format))
                {
                    formatLocationLookup.GetOrAdd(format, _ => new List<Location>()).Add(location);
                }
            }

            foreach (var item in formatLocationLookup)
            {
                this.SetFormatCore(item.Value, formatProperty, item.Key);
            }
        }

        public void ResetFormat(Location location)
        {
            this.ResetFormat(new[] { location });
        }

        public void SetFormat(IEnumerable<Location> locations, FormatProperty formatProperty, RangeFormat format)
        {
            Throw.IfNullOrEmpty(locations, nameof(locations));
            Throw.IfNull(format, nameof(format));
            // The inner dictionary is created the first time a property is set.
            var formattedLocations = this.formatLookup.GetOrAdd(formatProperty, _ => new Dictionary<Location, RangeFormat>());
            var unformattedLocations = new List<CellAddress>();
            foreach (var location in locations)
            {
                var address = location.GetCellAddress();
                unformattedLocations.Add(address);
                // TryAdd keeps the first recorded format, so repeated SetFormat calls on a
                // location do not replace its original, and a reset returns to the state before
                // the first change. GetFormatting is still called for every location.
                formattedLocations.TryAdd(location, this.GetFormatting(address, formatProperty));
            }

            // Every given address gets the new format in one call, including locations that were
            // already recorded.
            this.SetFormatCore(unformattedLocations, formatProperty, format);
        }

        public void SetFormat(Location location, FormatProperty formatProperty, RangeFormat format)
        {
            this.SetFormat(new[] { location }, formatProperty, format);
        }

        /// <summary>
        /// Reached from ResetAll and ResetFormat, whose groups and lists hold Location rather than
        /// CellAddress.
        /// </summary>
        private void SetFormatCore(
            IEnumerable<Location> locations, FormatProperty formatProperty, RangeFormat format)
        {
            this.SetFormatCore(locations.Select(l => l.GetCellAddress()), formatProperty, format);
        }
    }
}
