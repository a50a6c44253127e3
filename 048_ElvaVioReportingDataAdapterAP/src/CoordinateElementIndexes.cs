/*
 * Maps each element-type index to an element index for one coordinate of type T, built from
 * CoordinateElementIndexData pairs. ToDictionary throws if two pairs share a type index.
 * GetElementIndex returns -1 when there is no entry, which cannot clash with stored indexes
 * because CoordinateElementIndexData rejects negatives.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CoordinateElementIndexes<T>
    {
        private readonly Dictionary<int, int> elementIndexes;

        public int ElementCount => this.elementIndexes.Count;
        public T Coordinate { get; }

        public CoordinateElementIndexes(IEnumerable<CoordinateElementIndexData> coordinateIndexes, T coordinate)
        {
            Throw.IfNullOrEmpty(coordinateIndexes, nameof(coordinateIndexes));

            this.elementIndexes = coordinateIndexes.ToDictionary(x => x.ElementTypeIndex, x => x.ElementIndex);
            this.Coordinate = coordinate;
        }

        public int GetElementIndex(int elementTypeIndex)
        {
            if (!this.elementIndexes.TryGetValue(elementTypeIndex, out var elementIndex))
            {
                elementIndex = -1;
            }

            return elementIndex;
        }
    }
}
