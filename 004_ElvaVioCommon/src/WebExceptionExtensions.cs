using System;
using System.Net;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for <see cref="WebException"/>.
    /// </summary>
    public static class WebExceptionExtensions
    {
        /// <summary>
        /// Determines whether <paramref name="exception"/> has a status code of HTTP 401.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static bool IsHttpUnauthorised(this WebException exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // A null exception is rejected before the status check rather than reported as false.
            return CheckStatusCode(exception, HttpStatusCode.Unauthorized);
        }

        /// <summary>
        /// Determines whether <paramref name="exception"/> has a status code of HTTP 403.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static bool IsHttpForbidden(this WebException exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            return CheckStatusCode(exception, HttpStatusCode.Forbidden);
        }

        private static bool CheckStatusCode(this WebException exception, HttpStatusCode statusCode)
        {
            // False when there is no response or it is not HTTP, e.g. a timeout or name-resolution
            // failure, so callers never see a null status.
            return exception.Response is HttpWebResponse httpResponse &&
                httpResponse.StatusCode == statusCode;
        }
    }
}
