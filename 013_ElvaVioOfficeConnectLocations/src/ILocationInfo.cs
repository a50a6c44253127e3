/*
 * Describes a location by its own identity, the identity of its target, and a category.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations
{
    public interface ILocationInfo
    {
        LocationInfoIdentity Identity { get; }
        LocationInfoIdentity TargetIdentity { get; }
        LocationCategory Category { get; }
    }
}
