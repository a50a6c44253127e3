using System.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// This interface is used by objects *within* a saved <see cref="IObjectSettingsProvider"/> or <see cref="IObjectSettingsWriter"/> that *must* be tagged. Because these types must be serialized
    /// as objects, all of their member types must remain the same in the event that they are changed. Consequently, to allow for an automatic scheme to invalidate settings and/or
    /// to combine settings from older version of the app, <see cref="IObjectTag"/> will be used on one or more fields within the object being both written and read from the provider.
    /// </summary>
    public interface IObjectTag
    {
        /// <summary>
        /// If true, the object is combined with another object during reading operations through the use of <see cref="Combine"/>.
        /// </summary>
        bool CanBeCombined { get; }

        /// <summary>
        /// Returns a new object that represents the two combined tags. The object whose tag is used is the one whose fields will be overridden (if necessary)
        /// </summary>
        IObjectTag Combine(IObjectTag tag);
    }
}
