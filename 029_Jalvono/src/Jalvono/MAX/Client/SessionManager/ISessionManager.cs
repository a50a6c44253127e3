using Jalvono.MAX.Common.Data.Security;
using User = Jalvono.MAX.Common.Data.Security.User;

namespace Jalvono.MAX.Client.SessionManager
{
    /// <summary>
    /// Gives access to the user who owns the current session.
    /// </summary>
    public interface ISessionManager
    {
        #region Properties

        /// <summary>
        ///   The user that owns this session, null if not logged in.
        /// </summary>
        User CurrentUser { get; }
        #endregion
    }
}
