using System.ComponentModel;

namespace ElvaVio.Common
{
    /// <summary>
    /// Categorizes what process is being timed in each event flow.
    /// IMPORTANT: Once a value shows up in a released log, do not modify or change the value. Doing so will break
    /// query configurations that use the value, and prevent us from doing historical metric comparisons. This applies even if the associated item is no longer used
    /// by the Application.
    /// Applications that have a long-lived process (e.g. with a "Start" and "Stop") should make sure to create a new CorrelationId for each process so that flows are not created
    /// between processes.
    /// </summary>
    public enum TimingEventType
    {
        /// <summary>
        /// The number is what lands in logs; the Description text is a readable label for the same
        /// operation.
        /// </summary>
        [Description("Search tree")]
        SearchTree = 0,

        [Description("Build Tree")]
        BuildTree = 1,

        [Description("Get Elements From Cache")]
        GetElementsFromCache = 2,

        /// <summary>
        /// New operations take the next unused number; never reuse or renumber a value once it has
        /// appeared in a released log, even if it is no longer used.
        /// </summary>
        [Description("Get Elements From API")]
        GetElementsFromApi = 3,

        [Description("Planning Instance Cached Report Elements Capture")]
        PlanningInstanceCachedReportElementsCapture = 4,

        [Description("Planning Instance Report Elements Refreshing")]
        PlanningInstanceReportElementsRefreshing = 5
    }
}
