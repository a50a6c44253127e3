using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Identifies a user by name.
    /// </summary>
    [Serializable]
    public class UserKey
    {
        public UserKey()
        {
        }

        public UserKey(string userName)
        {
            this.UserName = userName;
        }

        public string UserName { get; set; }
    }
}
