/*
 * Turns a token API response into either an accepted token record or a LoginException. Validate
 * checks the response in a fixed order: a null response, then a non-empty Error text, then the
 * first item of Data. Each failure is logged before throwing. Only a response that passes every
 * check reaches the subclass's ValidateData. Subclasses must supply the permission-denied message
 * and may replace the not-found message.
 */
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Used to validate the response from a NorlelixAuthorizationWebApiDataProvider request.
    /// </summary>
    internal abstract class NorlelixAuthorizationApiResponseValidator
    {
        /// <summary>
        /// These texts are matched exactly and case-sensitively by the switch below, so any other
        /// wording falls to the default branch.
        /// </summary>
        internal const string PermissionDeniedError = "permission denied";
        internal const string InvalidAccessTokenError = "Invalid access token.";
        internal const string NotFoundError = "Not found";

        protected virtual string NotFoundErrorMessage => Resources.NorlelixLoginUnexpectedError;

        protected abstract string PermissionDeniedErrorMessage { get; }

        /// <summary>
        /// Used to validate the response from a NorlelixAuthorizationWebApiDataProvider request. Throws a LoginException for invalid responses as appropriate.
        /// </summary>
        /// <param name="response">The response to validate.</param>
        /// <exception cref="LoginException">Thrown when the response is invalid.</exception>
        public void Validate(NorlelixApiResponse<NorlelixTokenApiData> response)
        {
            // Check for errors

            if (response == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a null response.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            // An empty Error string is treated like no error, so the data check still runs.
            if (!string.IsNullOrEmpty(response.Error))
            {
                switch (response.Error)
                {
                    case PermissionDeniedError:
                        Logger.WriteError("User didn't have permission for the Norlelix token API.");
                        // The raw error text is passed as the second argument, next to the
                        // user-facing message.
                        throw new LoginException(PermissionDeniedErrorMessage, response.Error);
                    case InvalidAccessTokenError:
                        Logger.WriteError("The access token used to call the Norlelix token API wasn't valid.");
                        throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);
                    case NotFoundError:
                        Logger.WriteError("Not found: User doesn't have access or resource/API doesn't exist.");
                        throw new LoginException(NotFoundErrorMessage, response.Error);
                    default:
                        Logger.WriteError($"Unknown error response: {response.Error}");
                        throw new LoginException(Resources.NorlelixLoginUnexpectedError, response.Error);
                }
            }

            // Validate response data
            var data = response.Data?.FirstOrDefault();
            // Reached when Data is null, has no items, or its first item is null. Items after the
            // first are never looked at.
            if (data == null)
            {
                Logger.WriteError("The Norlelix token API call resulted in a non-null response, but there was no error and no token data was included.");
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            // Reached only when there is no error and a first data item exists.
            ValidateData(data);
        }

        protected abstract void ValidateData(NorlelixTokenApiData data);
    }
}
