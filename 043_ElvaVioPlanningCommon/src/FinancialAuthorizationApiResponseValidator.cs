/*
 * Checks the token data in a financial login response. The permission-denied and not-found cases
 * both use the same financial login message. ValidateData logs every problem it finds before
 * throwing, so a response missing both the data source URI and the user id records two errors and
 * then throws a single LoginException with the generic unexpected-error text.
 */
using System;
using ElvaVio.Common;

using ElvaVio.Connection;
using System.Globalization;

namespace ElvaVio.Planning.Common
{
    internal class FinancialAuthorizationApiResponseValidator : NorlelixAuthorizationApiResponseValidator
    {
        private const string VersionToken = "{version}";

        protected override string PermissionDeniedErrorMessage
        {
            get { return Resources.NorlelixFinanicalLoginAuthenticationError; }
        }

        protected override string NotFoundErrorMessage
        {
            get { return Resources.NorlelixFinanicalLoginAuthenticationError; }
        }

        protected override void ValidateData(NorlelixTokenApiData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            var valid = true;
            if (String.IsNullOrEmpty(data.DataSourceUri))
            {
                Logger.WriteError("Invalid response: Missing dataSourceUri");
                valid = false;
            }
            else if (!data.DataSourceUri.EndsWith(VersionToken, true, CultureInfo.InvariantCulture))
            {
                Logger.WriteError("Invalid response: Incorrect format for response parameter 'dataSourceUri'");
                valid = false;
            }

            if (String.IsNullOrEmpty(data.UserId))
            {
                Logger.WriteError("Invalid response: Missing user id");
                valid = false;
            }

            if (!valid)
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
        }
    }
}
