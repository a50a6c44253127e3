/*
 * Tracks one element type within a coordinate set: its position in the dimension set list, and a
 * map from each element identity to the member index that the caller's function assigns.
 * GetElementsMap uses both to place elements in the output.
 */
using System.Collections.Generic;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CoordinateSetElementType
    {
        private readonly Dictionary<ReportElementIdentity, int> elementIndexes = new Dictionary<ReportElementIdentity, int>();

        public CoordinateSetElementType(int index)
        { 
            // A negative position is rejected because GetElementsMap uses this value directly as
            // an array slot.
            Index = Throw.IfNegative(index, "index");
        }

        public int Index { get; }

        public ICollection<KeyValuePair<ReportElementIdentity, int>> ElementIndexes
        {
            get { return this.elementIndexes; }
        }

        public int GetOrAddElement(ReportElementIdentity elementIdentity, System.Func<ReportElementIdentity, int> indexFunc)
        {
            Throw.IfNull(elementIdentity, "elementIdentity");
            Throw.IfNull(indexFunc, "indexFunc");

            return this.elementIndexes.GetOrAdd(elementIdentity, indexFunc);
        }
    }
}
