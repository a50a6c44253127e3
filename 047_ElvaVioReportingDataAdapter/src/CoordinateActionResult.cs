using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Base for the results of coordinate actions. The success flag is fixed when the result is
    /// built, and each subclass supplies its own ResultType. AddResultMessage lets subclasses add
    /// messages through the inherited AddMessage. The generic form also carries a typed value.
    /// </summary>
    public abstract class CoordinateActionResult : Result
    {
        protected CoordinateActionResult(bool success)
        {
            Success = success;
        }

        public abstract CoordinateActionResultType ResultType { get; }

        protected void AddResultMessage(ResultMessage message)
        {
            AddMessage(message);
        }
    }

    public abstract class CoordinateActionResult<T> : CoordinateActionResult
    {
        protected CoordinateActionResult(T value, bool success) : base(success)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
