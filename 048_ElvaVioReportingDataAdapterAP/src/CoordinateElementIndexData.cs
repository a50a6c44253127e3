/*
 * Pairs an element-type index with an element index and rejects negative values.
 * CoordinateElementIndexes stores these pairs keyed by the type index.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CoordinateElementIndexData
    {
        public int ElementTypeIndex { get; }
        public int ElementIndex { get; }

        public CoordinateElementIndexData(int elementTypeIndex, int elementIndex)
        {
            this.ElementTypeIndex = Throw.IfNegative(elementTypeIndex, nameof(elementTypeIndex));
            this.ElementIndex = Throw.IfNegative(elementIndex, nameof(elementIndex));
        }
    }
}
