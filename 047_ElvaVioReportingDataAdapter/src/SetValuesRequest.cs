/*
 * Request carrying the values to store; it rejects a null or empty sequence and keeps the
 * reference as given.
 */
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public sealed class SetValuesRequest : Request
    {
        public IEnumerable<ValueCoordinate> Values { get; }

        public SetValuesRequest(IEnumerable<ValueCoordinate> values)
        {
            Throw.IfNullOrEmpty(values, "values");
            this.Values = values;
        }
    }
}
