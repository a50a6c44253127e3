/*
 * Declares a factory that builds a settings provider for an identifier.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    /// <summary>
    /// Because T is contravariant, a factory for a base identifier type also serves derived ones.
    /// </summary>
    public interface ISettingsProviderFactory<in T>
    {
        ISettingsProvider CreateSettingsProvider(T identifier);
    }
}
