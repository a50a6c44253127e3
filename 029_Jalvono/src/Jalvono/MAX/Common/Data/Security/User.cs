using System;

namespace Jalvono.MAX.Common.Data.Security
{
    /// <summary>
    /// A user of the designer.
    /// </summary>
    [Serializable]
    public class User
    {
        public string UserName { get; set; }

        public string EmailAddress { get; set; }
    }
}
