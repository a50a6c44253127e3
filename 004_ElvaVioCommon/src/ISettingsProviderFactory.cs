/*
 * Builds an ISettingsProvider for an identifier; contravariant in T.
 */
namespace ElvaVio.Common
{
    public interface ISettingsProviderFactory<in T>
    {
        ISettingsProvider CreateSettingsProvider(T identifier);
    }
}
