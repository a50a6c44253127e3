using System;
using User = Jalvono.MAX.Common.Data.Security.User;

namespace Jalvono.MAX.Client.SessionManager
{
    /// <summary>
    /// The session of the designer. The designer works on local documents, so the session belongs
    /// to the user signed in to Windows.
    /// </summary>
    public class SessionMgr : ISessionManager
    {
        private SessionMgr()
        {
        }

        /// <summary>
        /// Reference to this object's single instance.
        /// </summary>
        public static SessionMgr TheMgr { get; } = new SessionMgr();

        public User CurrentUser { get; } = new User { UserName = Environment.UserName };
    }
}
