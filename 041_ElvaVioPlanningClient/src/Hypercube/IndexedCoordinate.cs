using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// A coordinate given as one member index per dimension set, in dimension set order; -1 marks a
/// dimension the coordinate has no member of. It is written as a JSON array of numbers.
/// </summary>
public class IndexedCoordinate : Collection<int>
{
    public IndexedCoordinate()
    {
    }

    public IndexedCoordinate(IList<int> indexes)
        : base(indexes)
    {
    }
}
