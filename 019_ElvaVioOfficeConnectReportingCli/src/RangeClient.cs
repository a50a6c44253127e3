/*
 * Reads changed values from one Excel range, either the whole range or only the part that overlaps
 * a set of locations. For the second case, each location becomes a cell address, and a RangeHelper
 * for the range's worksheet joins the addresses into one range. That range is intersected with the
 * wrapped range before GetChanges reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Clients.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class RangeClient : IRangeClient
    {
        readonly Range range;
        readonly RangeHelper rangeHelper;

        public RangeClient(Range range)
        {
            this.range = ElvaVio.Common.Throw.IfNull(range, nameof(range));

            rangeHelper = new RangeHelper(range.Worksheet);
        }

        public IEnumerable<RangeValue> GetValues()
        {
            return range.GetChanges();
        }

        public IEnumerable<RangeValue> GetValues(IEnumerable<Locations.Location> locations)
        {
            ElvaVio.Common.Throw.IfNullOrEmpty(locations, nameof(locations));

            var intersectedRange = GetIntersectedRange(locations);
            // Application.Intersect gives null when no location falls inside the wrapped range, so
            // having no overlap returns an empty sequence instead of failing.
            if (intersectedRange == null)
            {
                return Enumerable.Empty<RangeValue>();
            }
            return intersectedRange.GetChanges();
        }

        private Range GetIntersectedRange(IEnumerable<Locations.Location> locations)
        {
            var cells = rangeHelper.GetCellsRange(locations.Select(Locations.Spreadsheet.LocationHelper.GetCellAddress));
            // The null-conditional skips Intersect and returns null when no address range was
            // built.
            return cells?.Application.Intersect(range, cells);
        }
    }
}
