/*
 * Bit flags for features an instance supports, combined with bitwise OR; RestrictedTypeRollups is
 * an alias sharing bit 1.
 */
using System;

namespace ElvaVio.Reporting.Common
{
    [Flags]
    public enum InstanceProductFeatures
    {
        None = 0,
        SetValues = (1 << 0),
        RestrictedTypeRollup = (1 << 1),
        RestrictedTypeRollups = RestrictedTypeRollup,
        CalendarDimension = (1 << 2),
        PerformantRollups = (1 << 3),
        PlanningHierarchiesFromArtifacts = (1 << 4)
    }
}
