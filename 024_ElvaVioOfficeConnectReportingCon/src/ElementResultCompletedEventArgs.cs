namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using System;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// This object is used to store event data for the <see cref="DataAdapterDataInstanceSync.DataAdapterDataInstanceElementResultCompleted"/> event. 
    /// This event is triggered when an InstanceResult signal returned by the ExecEngine has the IsIntermediate flag set to false,
    /// when the ExecEngine terminates early, or when the DataAdapter incurs queue congestion.
    /// This event is only triggered when either <see cref="DataInstance.MergeStrategy"/> or <see cref="DataInstance.AggregationStrategy"/> is set to
    /// <see cref="MergeAggregateStrategy.FIRST_COMPLETE_RESULT"/>
    /// </summary>
    public class ElementResultCompletedEventArgs : DataInstanceEventArgs
    {
        /// <summary>
        /// Indicates whether the InstanceResult was returned successfully by the ExecEngine.
        /// Is true when InstanceResult.ReturnCode is set to ReturnCode.SUCCESS, and false otherwise.
        /// </summary>
        public Boolean Success { get; }

        /// <summary>
        /// Indicates whether the signal returned from the ExecEngine was definitive. This property is set to true when 
        /// InstanceResult.IsIntermediate is set to false. This property is also set to true when a global expression has
        /// been defined in the style of:
        /// select first (
        ///     &lt;single-instance expression&gt; give me &lt;label&gt;, ...
        /// ); 
        /// derive label
        /// </summary>
        public Boolean IsDefinitiveResult { get; }

        /// <summary>
        /// Represents the data found from a single element.
        /// </summary>
        public ReportElementResult Result { get; }

        /// <summary>
        /// Corresponds to the <see cref="InstanceResult.Exception"/> returned by the execution engine. May equal null.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Argument order differs from property order: the definitive flag comes first and success
        /// fourth, so two Boolean arguments can be swapped without a compile error.
        /// </summary>
        public ElementResultCompletedEventArgs(Boolean isDefinitiveResult, DataInstance dataInstance, ReportElementResult result,
            Boolean success, Exception exception) :
            base(dataInstance)
        {
            // Definitive and success are independent: a result can be definitive yet failed, for
            // example after early termination.
            this.IsDefinitiveResult = isDefinitiveResult;
            // Stored as passed with no null check, so handlers should not assume a result exists
            // when Success is false.
            this.Result = result;
            this.Success = success;
            // Unlike the other properties, Exception has a public setter, so a handler may replace
            // or clear it after construction and later handlers see that change.
            this.Exception = exception;
        }
    }
}
