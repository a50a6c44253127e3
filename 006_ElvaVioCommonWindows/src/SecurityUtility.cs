using System.Security.Claims;
using System.Security.Principal;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides security support utility methods.
    /// </summary>
    public static class SecurityUtility
    {
        /// <summary>
        /// Determines whether the current user is a local administrator.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the current user is a local administrator; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsUserAdmin()
        {
            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
            // Checks the token's group claims for the built-in Administrators SID, so under UAC a
            // filtered token may not carry it and this can return false for an administrator. The
            // SID string is rebuilt for every claim that is compared.
            bool isAdmin = principal.HasClaim(c => c.Type == ClaimTypes.GroupSid && c.Value == new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).ToString());

            return isAdmin;
        }
    }
}
