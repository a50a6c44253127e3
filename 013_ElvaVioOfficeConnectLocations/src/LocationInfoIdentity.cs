using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Identifies a kind of location info. Locations of one kind share the same identity, so it
    /// serves as the key that groups and matches them.
    /// </summary>
    public abstract class LocationInfoIdentity : Identity
    {
        public const string XmlElementName = "locationInfoIdentity";
    }
}
