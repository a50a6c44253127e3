using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// All ReportSettings are ultimately converted into a QuerySettings collection, which is part of the QueryContext.
    /// The QueryContext is then passed to the data source only when executing a query. 
    /// 
    /// Settings in ReportSettings objects bear significance only for Reports (in THIS report pane)
    /// </summary>
    public interface IReportSettings : IXmlSerializable, IDeepCloneable<IReportSettings>
    {
        /// <summary>
        /// If true, the default currency for all entities loaded from the service will be based on the levels of all elements
        /// that are to be reported. If false, there should be only one (1) currency in use at a time.
        /// </summary>
        bool UseLevelCurrency { get; set; }
        /// <summary>
        /// The inclusiveness of the starting and ending values of date(time) ranges.
        /// </summary>
        bool AreDatesRelativeDefault { get; }
        /// <summary>
        /// The default rounding property for dimensions associated with Reports.
        /// </summary>
        int RoundingDefault { get; }
        /// <summary>
        /// When editing from Reports, if any calculated cells are affected, they are redefined as a constant value.
        /// </summary>
        bool ClearDataOnSaveDefault { get; }
        /// <summary>
        /// Gets or sets a value indicating whether or not to include or exclude zero filtered rows in
        /// the final query that removes or includes the rows.
        /// <remarks>This setting actually has no impact on the final query.</remarks>
        /// </summary>
        bool EnableUnknownFilters { get; set; }
    }
}
