/*
 * Holds the outcome of a report request: values keyed by the element identities of each cell,
 * per-axis coordinate results keyed by axis id, and optional default data, together with the
 * RequestProperties it answers. A builder fills it through the internal methods. Callers read it
 * through GetResult, HasCoordinate and the defaults getters, which return empty or default values
 * instead of throwing when nothing was recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;


namespace ElvaVio.Reporting.DataAdapter
{
    public class ReportResult<TResult> : Result
    {
        private readonly Dictionary<Int32, AxisCoordinateResult> axisCoordinates = new Dictionary<int, AxisCoordinateResult>();
        private IResultDefaultsData defaults;

        internal ReportResult(RequestProperties requestProperties, ReportValueCollection<TResult> results)
        {
            if (requestProperties == null) throw new ArgumentNullException("requestProperties");

            this.RequestProperties = requestProperties;
            this.Results = results ?? throw new ArgumentNullException(nameof(results));
        }

        public RequestProperties RequestProperties { get; }

        internal ReportValueCollection<TResult> Results { get; }

        public bool HasResults
        {
            get { return this.Results.Count > 0; }
        }

        public override Guid RequestId
        {
            get { return this.RequestProperties.RequestId; }
        }

        public bool HadNoValidRequests { get; set; }

        /// <summary>
        /// Both overloads end in the same collection lookup. When no value was stored for the
        /// identities the result is default(TResult), which is null for ReportValue?.
        /// </summary>
        public TResult GetResult(ReportElementCriteria criteria)
        {
            if (criteria == null) throw new ArgumentNullException("criteria");
            return GetResult(criteria.ElementIdentities);
        }

        public TResult GetResult(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "elementIdentities");

            TResult result;
            this.Results.TryGetValue(elementIdentities, out result);
            return result;
        }

        public bool HasCoordinate(int axisId, IEnumerable<ReportElementIdentity> elements)
        {
            Throw.IfNullOrEmpty(elements, "elements");

            AxisCoordinateResult result;
            // Returns false both when the axis has no recorded result and when the axis lacks the
            // coordinate.
            return this.axisCoordinates.TryGetValue(axisId, out result) && result.HasCoordinate(elements);
        }

        public IEnumerable<AxisCoordinate> GetAxisCoordinates(int axisId)
        {
            AxisCoordinateResult result;
            // AxisCoordinateResult is itself a sequence of AxisCoordinate, so it is returned as
            // is.
            return this.axisCoordinates.TryGetValue(axisId, out result) ? result : Enumerable.Empty<AxisCoordinate>();
        }

        public IEnumerable<ReportElementType> GetDefaultTypesUsedOnAxis(int axisId)
        {
            // defaults stays null until SetDefaults runs; until then both default getters yield an
            // empty sequence.
            return this.defaults?.GetTypesUsedOnAxis(axisId) ?? Enumerable.Empty<ReportElementType>();
        }

        public IEnumerable<ReportElementIdentity> GetDefaultElements(ReportElementType type)
        {
            return this.defaults?.GetDefaultsOfType(type) ?? Enumerable.Empty<ReportElementIdentity>();
        }

        internal void AddCoordinateResult(AxisCoordinateResult result)
        {
            Throw.IfNull(result, "result");

            // The indexer replaces any earlier result for the same AxisId, so the last one added
            // wins.
            this.axisCoordinates[result.AxisId] = result;
        }

        internal void SetDefaults(IResultDefaultsData defaultsData)
        {
            // Throw.IfNull hands back its argument here, and that returned value is what gets
            // stored.
            this.defaults = Throw.IfNull(defaultsData, "defaultsData");
        }
    }

    /// <summary>
    /// Validates identities before a value is added, while subclasses decide storage in
    /// AddValueCore and supply the Result. SetDefaults passes straight through to that Result.
    /// </summary>
    public abstract class ReportResultBuilder<TValue, TResult> : ResultBuilder<TResult> where TResult : ReportResult<TValue>
    {
        public void AddValue(TValue value, IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "elementIdentities");

            this.AddValueCore(value, elementIdentities);
        }

        protected abstract void AddValueCore(TValue value, IEnumerable<ReportElementIdentity> elementIdentities);

        public void SetDefaults(IResultDefaultsData defaultsData)
        {
            this.Result.SetDefaults(defaultsData);
        }
    }
}
