/*
 * Checks planning login token data. A successful response passes. A failed one is logged and
 * turned into a LoginException whose message depends on the status code, with the code attached as
 * text. Only the permission-denied message is overridden here.
 */
using System;
using ElvaVio.Common;

using ElvaVio.Connection;
using System.Globalization;

namespace ElvaVio.Planning.Common
{
    internal class PlanningAuthorizationApiResponseValidator : NorlelixAuthorizationApiResponseValidator
    {
        protected override string PermissionDeniedErrorMessage
        {
            get { return Resources.NorlelixLoginAuthenticationError; }
        }

        protected override void ValidateData(NorlelixTokenApiData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Returning early on success means the status code is looked at only for failures.
            if (data.Success) 
                return;

            // Formatting with the invariant culture keeps the code as plain digits, so 1005
            // becomes "1005" in both the log and the exception.
            string errorCode = data.StatusCode.ToString(CultureInfo.InvariantCulture);
            switch (data.StatusCode)
            {
                case 1001:
                    Logger.WriteError("The Norlelix token API returned a timeout error. Error code: " + errorCode);
                    throw new LoginException(Resources.NorlelixLoginTimeoutError, errorCode);
                case 1005:
                    Logger.WriteError("The Norlelix token API returned an authentication error. The user may not be synced with Adaptive (there was no user with a matching WID). Error code: " + errorCode);
                    // Going through the overridable property means a subclass that changes
                    // PermissionDeniedErrorMessage also changes this case.
                    throw new LoginException(this.PermissionDeniedErrorMessage, errorCode);
                case 1010:
                    Logger.WriteError("The user does not have a permission assigned in Adaptive Planning. Error code: " + errorCode);
                    throw new LoginException(Resources.NorlelixLoginUnassignedRoleError, errorCode);
                default:
                    Logger.WriteError("An unexpected error occurred. Error code: " + errorCode);
                    // Any other code, such as 2000, is inserted into the generic message using the
                    // current culture for display.
                    throw new LoginException(string.Format(CultureInfo.CurrentCulture, Resources.NorlelixLoginUnexpectedErrorWithCode, data.StatusCode), errorCode);
            }
        }
    }
}
