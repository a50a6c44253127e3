/*
 * Wraps a planning column for the formatting pane, exposing its time-period labels and a ShowAll
 * switch alongside one visibility entry per stratum. The constructor walks the stratum chain from
 * the root through each ChildStratum, pairs every stratum with any stored visibility that has the
 * same Id, and subscribes to each entry so ShowAll stays in step with the individual strata.
 * FixOrderVisibility then reverses the list so the deepest stratum comes first and the root comes
 * last. Changes are written through to the wrapped column and announced with PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using CUserDimension = ElvaVio.Planning.Client.Stratum;
using CUserDimensionVisibilityInfo = ElvaVio.Planning.Client.ExcelPlanning.StratumVisibilityInfo;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class Column : INotifyPropertyChanged
    {
        [Browsable(false)]
        public ElvaVio.Planning.Client.ExcelPlanning.Column PlanningColumn
        {
            get;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Header TimePeriod cannot be edited in formatting pane.
        public string RootStratumLabel
        {
            get { return this.PlanningColumn.RootTimePeriodLabel; }
        }

        [Browsable(false)]
        public string EncodedTimePeriod
        {
            get { return this.PlanningColumn.EncodedTimePeriod; }
        }

        /// <summary>
        /// After construction this list runs from the deepest stratum to the root, not in chain
        /// order.
        /// </summary>
        [Browsable(false)]
        public Collection<StratumVisibilityInfo> StrataVisibilityInfo
        {
            get;
            private set;
        }
        [Browsable(false)]
        public bool IsRelativeRoot
        {
            get { return this.PlanningColumn.IsRelativeRoot; }
            set
            {
                this.PlanningColumn.IsRelativeRoot = value;
                this.OnPropertyChanged("IsRelativeRoot");
            }
        }

        public bool ShowAll
        {
            get { return this.PlanningColumn.ShowAll; }
            set
            {
                // Disabled strata keep their own visibility, matching the handler rule that
                // ignores them when deciding ShowAll.
                foreach (var stratumInfo in this.StrataVisibilityInfo.Where(s => s.Enabled))
                {
                    stratumInfo.Visible = value;
                }
                // Written after the loop so it overrides any ShowAll value the per-stratum
                // handlers set while the loop ran.
                this.PlanningColumn.ShowAll = value;
                this.OnPropertyChanged("ShowAll");
            }
        }

        /// <summary>
        /// Init the column with the stratum within that column
        /// </summary>
        /// <param name="column">column for strata visibility</param>
        /// <param name="rootStratum">rootStratum for the column</param>
        public Column(ElvaVio.Planning.Client.ExcelPlanning.Column column, CUserDimension rootStratum)
        {

            if (rootStratum == null)
            {
                throw new System.ArgumentNullException("rootStratum");
            }
            this.PlanningColumn = column ?? throw new System.ArgumentNullException("column");
            this.StrataVisibilityInfo = new Collection<StratumVisibilityInfo>();
            // ToDictionary throws if two stored entries share an Id.
            Dictionary<string, CUserDimensionVisibilityInfo> officeStrataVisibility =
                column.StrataVisibilityInfo.ToDictionary(s => s.Id);

            for (CUserDimension stratum = rootStratum; stratum != null; stratum = stratum.ChildStratum)
            {
                CUserDimensionVisibilityInfo officeVisibilityInfo = null;
                // When no stored entry matches this Id, officeVisibilityInfo stays null and is
                // passed to the constructor as is.
                officeStrataVisibility.TryGetValue(stratum.Id, out officeVisibilityInfo);

                StratumVisibilityInfo newInfo = new StratumVisibilityInfo(stratum, officeVisibilityInfo);

                newInfo.PropertyChanged += (sender, args) =>
                {
                    // Hiding an enabled stratum while ShowAll is on switches ShowAll off at once.
                    // Any other change recomputes it as true only when every enabled stratum is
                    // visible.
                    if (!newInfo.Visible && newInfo.Enabled && this.PlanningColumn.ShowAll)
                    {
                        this.PlanningColumn.ShowAll = false;
                    }
                    else
                    {
                        this.PlanningColumn.ShowAll = this.StrataVisibilityInfo.All(s => s.Visible || !s.Enabled);
                    }
                    this.OnPropertyChanged("ShowAll");
                };

                this.StrataVisibilityInfo.Add(newInfo);
            }
            // The chain is walked again here, so it must be the same chain used to build the list.
            this.FixOrderVisibility(rootStratum);
        }

        public void FixOrderVisibility(CUserDimension rootStratum)
        {
            var visibilityOrder = new StratumVisibilityInfo[this.StrataVisibilityInfo.Count];
            var hierarchyPosition = new Dictionary<string, int>();

            // Positions count down from the root. For root A with children B and C, A gets 2, B
            // gets 1 and C gets 0, giving [C, B, A].
            int i = this.StrataVisibilityInfo.Count - 1;
            for (var stratum = rootStratum; stratum != null; stratum = stratum.ChildStratum)
            {
                hierarchyPosition[stratum.Id] = i--;
            }

            foreach (var stratum in this.StrataVisibilityInfo)
            {
                // A stratum missing from this chain throws KeyNotFoundException.
                visibilityOrder[hierarchyPosition[stratum.Id]] = stratum;
            }
            // Replaces the collection instance without raising PropertyChanged, so holders of the
            // old list keep the old order.
            this.StrataVisibilityInfo = new Collection<StratumVisibilityInfo>(visibilityOrder);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
