/*
 * Exposes the current user name, read-only.
 */
namespace Jalvono.MAX.Crossfire.Managers {
    public interface ILocalCacheManager {
        string CurrentUserName { get; }
    }
}
