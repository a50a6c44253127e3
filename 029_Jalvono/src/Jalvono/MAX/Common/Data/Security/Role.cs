/*
 * Gathers the server's role names as compile-time string constants. Because they are const, their
 * values are copied into every assembly that uses them, so changing one requires rebuilding those
 * assemblies.
 */
using System;
using Jalvono.MAX.Common.Data.Security;

namespace Jalvono.MAX.Common.Data.Security
{
    // The role table on the server.
    [Serializable]
    public static class Role
    {
        #region Public Members

        public const string ADMINISTRATOR_ROLE_NAME = "Administrator";
        public const string CROSSTAG_DESIGNER_ROLE_NAME = "CrossTag Designer";
        public const string CROSSFIRE_DESIGNER_ROLE_NAME = "Adaptive Builder";
        public const string CONTENT_AUTHOR_ROLE_NAME = "Content Author";
        public const string BRITEREL_EDITOR_ROLE_NAME = "Editor";

        #endregion Public Members
    }
}
