using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A generic axis.  It contains segments, which are populated in the same
/// cell location.
/// </summary>
public sealed class Axis
{
    /// <summary>
    /// Gets or sets the axis type.
    /// </summary>
    [XmlAttribute("type")]
    public AxisType AxisType { get; set; }

    /// <summary>
    /// Gets or sets the segments.
    /// </summary>
    [XmlElement("segment")]
    public Collection<Segment> Segments { get; private set; }

    /// <summary>
    /// Initializes a new instance of the Axis class.
    /// </summary>
    public Axis()
    {
        this.Segments = new Collection<Segment>();
    }

    /// <summary>
    /// Adds a segment to the axis.  You may use the return value of this
    /// method to populate the segment as desired.
    /// </summary>
    /// <exception cref="ValidationException">
    /// Thrown if attempting to add more than 1 segment to the filter axis.
    /// </exception>
    /// <returns>
    /// The newly created and added segment.
    /// </returns>
    public Segment AddSegment()
    {
        var result = new Segment();
        AddSegment(result);
        return result;
    }

    /// <summary>
    /// Adds an existing segment to the axis.
    /// </summary>
    /// <param name="segment">
    /// The segment to add.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if <paramref name="segment"/> is null.
    /// </exception>
    /// <exception cref="ValidationException">
    /// Thrown if attempting to add more than 1 segment to the filter axis.
    /// </exception>
    public void AddSegment(Segment segment)
    {
        if (segment == null)
        {
            throw new ArgumentNullException("segment");
        }

        // A filter axis holds at most one segment; any other axis type takes any number.
        if (this.AxisType == AxisType.Filter
            && this.Segments.Count > 0)
        {
            throw new ValidationException(
                "The filter axis can have only one segment.");
        }

        this.Segments.Add(segment);
    }

    /// <summary>
    /// Creates a segment to add to this axis.  Doesn't actually add
    /// the segment to the axis.
    /// </summary>
    /// <returns>
    /// A newly created segment.
    /// </returns>
    public static Segment CreateSegment()
    {
        return new Segment();
    }

    /// <summary>
    /// Merges segments until a pass removes nothing or one segment is left. Each pass can create
    /// new matches, so one pass is not enough; for example 4 segments may become 3 and then 2.
    /// </summary>
    public void ConsolidateSegments()
    {
        int segmentCount = this.Segments.Count;

        // Zero or one segment gives nothing to merge.
        if (segmentCount <= 1)
        {
            return;
        }

        do
        {
            segmentCount = this.Segments.Count;
            ConsolidateSegmentsInternal();
        } while (this.Segments.Count < segmentCount && this.Segments.Count > 1);
    }

    /// <summary>
    /// Does basic validation on the axis.
    /// </summary>
    public void Validate()
    {
        ValidateAtLeastOneSegment();
        foreach (Segment segment in this.Segments)
        {
            segment.Validate();
        }
    }

    /// <summary>
    /// One merge pass. Single-tier segments with the same content key fold into the first one seen.
    /// Multi-tier segments with the same key and tier count are dropped when all tiers match, or
    /// merged when exactly one tier differs and both tiers share an element type. Removal waits
    /// until after the loop because the collection is being enumerated.
    /// </summary>
    private void ConsolidateSegmentsInternal()
    {
        var consolidatedSegments = new Dictionary<int, Collection<Segment>>();
        var removedSegments = new List<Segment>();
        var singleTierSegments = new Dictionary<int, Segment>();

        foreach (Segment currentSegment in this.Segments)
        {
            Collection<Segment>? matchingSegments;

            if (currentSegment.Tiers.Count == 1)
            {
                // this section handles the case of consolidating two segments
                // which consist of only a single tier
                Segment matchingSegment;

                if (singleTierSegments.TryGetValue(currentSegment.ContentKey,
                        out matchingSegment))
                {
                    // The first segment seen absorbs the later one, so earlier segments survive.
                    matchingSegment.Tiers[0].Combine(currentSegment.Tiers[0]);
                    removedSegments.Add(currentSegment);
                }
                else
                {
                    singleTierSegments.Add(currentSegment.ContentKey, currentSegment);
                }
            }
            else
            {
                // This section handles the cases of consolidating segments of more than one tier
                currentSegment.SortTiers();

                if (!consolidatedSegments.TryGetValue(currentSegment.ContentKey,
                        out matchingSegments))
                {
                    matchingSegments = new Collection<Segment>();
                    matchingSegments.Add(currentSegment);
                    consolidatedSegments.Add(currentSegment.ContentKey, matchingSegments);
                }
                else
                {
                    bool remove = false;

                    foreach (Segment segment in matchingSegments)
                    {
                        int totalIncompatibleTierCount = 0;
                        int currentElementIterator = 0;

                        if (segment.Tiers.Count == currentSegment.Tiers.Count)
                        {
                            // iterate over both lists of elements and check that they are the same.
                            for (int currentContentKey = 0;
                                    currentContentKey < segment.Tiers.Count;
                                    currentContentKey++)
                            {
                                if (segment.Tiers[currentContentKey].ContentKey
                                        != currentSegment.Tiers[currentContentKey].ContentKey)
                                {
                                    totalIncompatibleTierCount++;
                                    currentElementIterator = currentContentKey;
                                    if (totalIncompatibleTierCount > 1)
                                    {
                                        // Two differences already rule out a merge, so the rest of
                                        // the compare is skipped.
                                        break;
                                    }
                                }
                            }

                            if (totalIncompatibleTierCount == 0)
                            {
                                remove = true;
                                removedSegments.Add(currentSegment);
                                break;
                            }
                            else if (totalIncompatibleTierCount == 1)
                            {
                                // A single differing tier merges only when both tiers have the
                                // same element type; otherwise both segments are kept. The merge
                                // does not break the loop, so later candidates may also absorb the
                                // same segment.
                                if (segment.Tiers[currentElementIterator].ElementType.Equals(
                                        currentSegment.Tiers[currentElementIterator].ElementType))
                                {
                                    remove = true;
                                    segment.Tiers[currentElementIterator].Combine(
                                        currentSegment.Tiers[currentElementIterator]);
                                    removedSegments.Add(currentSegment);
                                }
                            }
                        }
                    }

                    // A segment that matched nothing becomes a candidate for later segments with
                    // the same key.
                    if (!remove)
                    {
                        matchingSegments.Add(currentSegment);
                    }
                }
            }
        }

        foreach (var removedSegment in removedSegments)
        {
            this.Segments.Remove(removedSegment);
        }
    }

    private void ValidateAtLeastOneSegment()
    {
        // An empty axis is invalid whatever its type.
        if (this.Segments.Count == 0)
        {
            throw new ValidationException(
                "There must be at least one segment per axis.");
        }
    }
}
