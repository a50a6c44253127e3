using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Planning.Client.Hypercube;
using ElvaVio.Planning.Client;

using Dimension = ElvaVio.Planning.Client.Hypercube.Dimension;
using DimensionMember = ElvaVio.Planning.Client.Hypercube.DimensionMember;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>Represents an LDX coordinate-set map optimized for import report server value coordinates.</summary>
    /// <typeparam name="T">Type of the object containing the coordinate and value.</typeparam>
    internal class CoordinateSetData<T>
    {
        /// <summary>
        /// Cached on first call to GetElementsMap; outer index is the dimension-set index and inner
        /// index the member index, so it stays valid only while no more elements are added.
        /// </summary>
        private ReportElementIdentity[][] elementsMap;
        private readonly Dictionary<ReportElementType, CoordinateSetElementType> typeElementSets = new Dictionary<ReportElementType, CoordinateSetElementType>();

        /// <summary>Creates a LDX hypercube coordinate-set data from a given set of coordinates without taking type defaults into account.</summary>
        /// <param name="coordinates">The set of coordinates to be analyzed and added to the generated hypercube.</param>
        public CoordinateSetData(IEnumerable<CoordinateElements<T>> coordinates) : this(coordinates, null)
        {
        }

        /// <summary>Gets the dimension sets that are part of the generated coordinate data.</summary>
        public Collection<DimensionSet> DimensionSets { get; } = new Collection<DimensionSet>();

        /// <summary>Gets the collection of coordinates added to the generated coordinate data.</summary>
        public Collection<CoordinateElementIndexes<T>> CoordinatesData { get; } = new Collection<CoordinateElementIndexes<T>>();

        /// <summary>Gets the collection of invalid coordinates left out of the generated coordinate data.</summary>
        public Collection<CoordinateElements<string>> InvalidCoordinates { get; } = new Collection<CoordinateElements<string>>();

        /// <summary>Creates a LDX hypercube coordinate from a set of given coordinates taking type defaults if relevant.</summary>
        /// <param name="coordinates">The set of coordinates to be analyzed and added to the generated hypercube.</param>
        /// <param name="coordinateDefaults">The set of default coordinates to considered when generating the coordinate space.</param>
        public CoordinateSetData(IEnumerable<CoordinateElements<T>> coordinates, IEnumerable<CoordinateTypeDefaults> coordinateDefaults)
        {
            // An empty coordinate set is rejected up front, so the generated data always started
            // from at least one input coordinate.
            Throw.IfNullOrEmpty(coordinates, "coordinates");

            foreach (CoordinateElements<T> ce in coordinates)
            {
                // Validation runs before AddElements, so an invalid coordinate never creates a
                // dimension set or member.
                CoordinateInfo info = AnalyzeCoordinate(ce.Elements, coordinateDefaults);
                if (!info.IsValid)
                {
                    // Invalid coordinates keep their added default elements too, so the reported
                    // coordinate matches what would have been written.
                    InvalidCoordinates.Add(new CoordinateElements<string>(ce.Elements.Concat(info.AdditionalElements), info.InvalidReason));
                    continue;
                }

                // Defaults are appended after the coordinate's own elements, so each index entry
                // lines up with the element it came from.
                CoordinatesData.Add(new CoordinateElementIndexes<T>(AddElements(ce.Elements.Concat(info.AdditionalElements)), ce.Coordinate));
            }
        }

        /// <summary>
        /// Gets an array containing the list of elements per type included in the coordinate data.
        /// </summary>
        /// <returns>An array of type element collections where the index in the main array corresponds with the element type.</returns>
        public ReportElementIdentity[][] GetElementsMap()
        {
            if (elementsMap != null)
            {
                return elementsMap;
            }

            // The dimension count equals the number of distinct element types, because every type
            // gets exactly one dimension set numbered 0, 1, 2 in order of first use.
            elementsMap = new ReportElementIdentity[typeElementSets.Count][];
            foreach (CoordinateSetElementType et in typeElementSets.Values)
            {
                int dimensionIndex = et.Index;
                elementsMap[dimensionIndex] = new ReportElementIdentity[et.ElementIndexes.Count];
                var elements = elementsMap[dimensionIndex];

                foreach (KeyValuePair<ReportElementIdentity, int> kvp in et.ElementIndexes)
                {
                    // Member index equals position in the dimension's member list, so the map
                    // mirrors DimensionSets; for example, members added as A then B give
                    // elements[0] = A and elements[1] = B.
                    elements[kvp.Value] = kvp.Key;
                }
            }

            return elementsMap;
        }

        private static CoordinateInfo AnalyzeCoordinate(IEnumerable<ReportElementIdentity> elements, IEnumerable<CoordinateTypeDefaults> coordinateTypeDefaults)
        {
            CoordinateInfo info = new CoordinateInfo();

            var types = new HashSet<ReportElementType>();
            var additionalElements = new List<ReportElementIdentity>();

            foreach (var currentElement in elements)
            {
                // A second element of the same type makes the coordinate a rollup; only the first
                // fault is recorded, but the loop keeps collecting types for the default check.
                if (!types.Add(currentElement.ElementType) && info.IsValid)
                {
                    info.IsValid = false;
                    info.InvalidReason = Strings.WriteRollupCoordinateInvalidReason;
                    continue;
                }

                // Period elements can't be written to, so any coordinate holding one is invalid.
                if (info.IsValid && currentElement.ElementType.KnownElementType == KnownElementType.Period)
                {
                    info.IsValid = false;
                    info.InvalidReason = Strings.WriteContextCoordinateInvalidReason;
                }
            }

            if (coordinateTypeDefaults != null)
            {
                foreach (CoordinateTypeDefaults defaults in coordinateTypeDefaults)
                {
                    // Defaults fill only types the coordinate leaves out; an explicit element
                    // always wins.
                    if (!types.Contains(defaults.ElementType))
                    {
                        // A type default with several elements would write across a rollup, so the
                        // coordinate is invalid, yet its first element is still added to keep the
                        // reported coordinate complete.
                        if (defaults.Elements.HasMoreThanOneItem())
                        {
                            info.IsValid = false;
                            info.InvalidReason = Strings.WriteRollupCoordinateInvalidReason;
                        }

                        additionalElements.Add(defaults.Elements.First());
                    }
                }
            }

            info.AdditionalElements = additionalElements;
            return info;
        }

        private Collection<CoordinateElementIndexData> AddElements(IEnumerable<ReportElementIdentity> elements)
        {
            var result = new Collection<CoordinateElementIndexData>();

            foreach (var currentElement in elements)
            {
                // The first element of a new type creates its dimension set, and the set's
                // position becomes the type's index.
                CoordinateSetElementType elementTypeInfo = typeElementSets.GetOrAdd(currentElement.ElementType, t =>
                {
                    var idType = t.Id as PlanningElementTypeIdentity;
                    if (idType == null)
                    {
                        // Only planning type identities can be mapped to a dimension; any other
                        // identity fails the whole build.
                        throw new InvalidOperationException("Type id is null or not of the expected type.");
                    }

                    DimensionSets.Add(new DimensionSet(new Dimension { Id = idType.EntityId, ElementType = idType.EntityType.GetElementType() }, new Collection<DimensionMember>()));
                    return new CoordinateSetElementType(DimensionSets.Count - 1);
                });

                int elementIndex = elementTypeInfo.GetOrAddElement(currentElement, ce =>
                {
                    var idElement = ce as IPlanningElementIdentity;
                    if (idElement == null)
                    {
                        throw new InvalidOperationException("Element id is null or not of the expected type.");
                    }

                    var members = DimensionSets[elementTypeInfo.Index].DimensionMembers;
                    // Uncategorized members are marked as non-rollup; all others leave IsRollUp
                    // unset.
                    members.Add(new DimensionMember { Id = idElement.Id, IsRollUp = idElement.IsUncategorized ? (bool?)false : null });
                    return members.Count - 1;
                });

                result.Add(new CoordinateElementIndexData(elementTypeInfo.Index, elementIndex));
            }

            return result;
        }

        private class CoordinateInfo
        {
            public string InvalidReason { get; set; }

            public IEnumerable<ReportElementIdentity> AdditionalElements { get; set; }

            public bool IsValid { get; set; } = true;
        }
    }
}
