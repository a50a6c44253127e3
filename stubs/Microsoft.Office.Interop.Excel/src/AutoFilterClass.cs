// Stand-in for the autofilter of an Excel worksheet (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this class keeps the filtered range and the criteria of its
// columns in memory. Rows are not hidden: the in-memory model shows nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="AutoFilter"/>.
    /// </summary>
    public class AutoFilterClass : AutoFilter, Filters
    {
        private readonly List<FilterClass> filters;

        internal AutoFilterClass(RangeClass range)
        {
            this.Range = range;
            this.filters = Enumerable.Range(0, range.Areas[0].ColumnCount).Select(_ => new FilterClass()).ToList();
        }

        /// <inheritdoc />
        public Filters Filters => this;

        /// <inheritdoc />
        public Range Range { get; }

        /// <inheritdoc />
        public int Count => this.filters.Count;

        /// <inheritdoc />
        public void ShowAllData()
        {
            foreach (FilterClass filter in this.filters)
            {
                filter.Set(false, null, XlAutoFilterOperator.xlAnd, null);
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.filters.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Sets the filter of a column (one-based) of the filtered range.
        /// </summary>
        internal void SetFilter(int field, object criteria1, XlAutoFilterOperator filterOperator, object criteria2)
        {
            this.filters[field - 1].Set(criteria1 != null, criteria1, filterOperator, criteria2);
        }
    }

    /// <summary>
    /// In-memory <see cref="Filter"/>.
    /// </summary>
    public class FilterClass : Filter
    {
        /// <inheritdoc />
        public bool On { get; private set; }

        /// <inheritdoc />
        public dynamic Criteria1 { get; private set; }

        /// <inheritdoc />
        public dynamic Criteria2 { get; private set; }

        /// <inheritdoc />
        public XlAutoFilterOperator Operator { get; private set; } = XlAutoFilterOperator.xlAnd;

        internal void Set(bool on, object criteria1, XlAutoFilterOperator filterOperator, object criteria2)
        {
            this.On = on;
            this.Criteria1 = criteria1;
            this.Operator = filterOperator;
            this.Criteria2 = criteria2;
        }
    }
}
