using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// A credential factory for Planning tokens.
    /// </summary>
    public class PlanningWebCredentialFactory : WebCredentialFactory
    {
        private const string TokenGroup = "ticket";
        private const string UserNameGroup = "user";
        private const string TimeoutGroup = "timeout";

        /// <summary>
        /// Each alternative fills only one named group per match, so every match is probed for both
        /// token and user. The captured value is the div text up to the next '&lt;'.
        /// </summary>
        private const string Pattern =
            "<div*.+?id=\\\"ticket\\\"*.+?>(?<" + TokenGroup + ">[^<]*)<\\/div>" +
            "|" +
            "<div*.+?id=\\\"user_email\\\"*.+?>(?<" + UserNameGroup + ">[^<]*)<\\/div>" +
            "|" +
            "<div*.+?id=\\\"session_timeout_secs\\\"*.+?>(?<" + TimeoutGroup + ">[^<]*)<\\/div>";

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningWebCredentialFactory"/> class.
        /// </summary>
        /// <param name="loginUrl">The login url used to launch authentication in a web control.</param>
        public PlanningWebCredentialFactory(Uri loginUrl)
        {
            if (loginUrl == null)
            {
                throw new ArgumentNullException(nameof(loginUrl));
            }

            var builder = new UriBuilder(loginUrl);
            var queryParameters = System.Web.HttpUtility.ParseQueryString(builder.Query);
            builder.Path = "app";
            queryParameters["ra"] = "true";
            queryParameters["ra_no_logo"] = "true";
            builder.Query = queryParameters.ToString();
            this.LoginUrl = builder.Uri;
        }

        /// <summary>
        /// Asynchronously derive the appropriate <see cref="ICredential"/> type from the source and
        /// return an instance of this type.
        /// </summary>
        /// <param name="credentialSource">A <see cref="ICredentialSource"/> instance.</param>
        /// <returns>A <see cref="Task"/> representing this concurrent operation that contains a
        /// <see cref="ICredential"/> instance.</returns>
        public override Task<ICredential> CreateCredentialAsync(ICredentialSource credentialSource)
        {
            Throw.IfNull(credentialSource, nameof(credentialSource));

            var webCredential = Throw.IfNotOfType<WebCredentialSource>(credentialSource, nameof(credentialSource));
            // Parsing is synchronous and the task is already complete. Its result is null when the
            // page lacks a token or a user.
            return Task.FromResult<ICredential>(GetCredentialFromSource(webCredential));
        }

        /// <summary>
        /// Create a credential directly from the provided content.
        /// </summary>
        /// <param name="credentialContent">Content for credential to create.</param>
        /// <returns>New credential instance.</returns>
        public override ICredential CreateCredential(string credentialContent)
        {
            if (string.IsNullOrEmpty(credentialContent))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent));
            }

            var credential = new PlanningTokenCredential();
            // The content may be JSON or XML. Empty content is rejected above, before FromString
            // would silently ignore it.
            credential.FromString(credentialContent);
            return credential;
        }

        /// <summary>
        /// Create a credential directly from the provided content. This additional flavor can help out
        /// certain <see cref="ConnectionInfo"/>-specific scenarios.
        /// </summary>
        /// <param name="credentialContent">Content for credential to create.</param>
        /// <param name="info">Connection info instance for the credential.</param>
        /// <returns>New credential instance.</returns>
        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            if (string.IsNullOrEmpty(credentialContent))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent));
            }

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // info is only null-checked; the content is parsed exactly as in the single-argument
            // overload.
            return this.CreateCredential(credentialContent);
        }

        /// <summary>
        /// Gets the Queryable credential associated with web credential.
        /// </summary>
        /// <param name="webCredential">The web credential to parse for credential information.</param>
        /// <returns>A Queryable credential or null if nothing found.</returns>
        private static PlanningTokenCredential GetCredentialFromSource(WebCredentialSource webCredential)
        {
            // A null source or body yields a null credential rather than an exception.
            if (webCredential?.PageBody == null)
            {
                return null;
            }

            string token = null;
            string userName = null;

            // Parse out the meta tasks needed to start an Adaptive Planning session.
            foreach (Match match in Regex.Matches(
                webCredential.PageBody,
                Pattern,
                RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                (var success, var value) = GetValueFromGroup(match, TokenGroup);
                // Later matches overwrite earlier ones, so the last ticket and the last user_email
                // on the page win.
                if (success)
                {
                    token = value.Trim();
                }

                (var emailSuccess, var userValue) = GetValueFromGroup(match, UserNameGroup);
                if (emailSuccess)
                {
                    userName = userValue.Trim();
                }
            }

            // If we found a token and user name, create the Planning credential.
            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(userName))
            {
                return new PlanningTokenCredential(token, userName);
            }

            return null;
        }

        internal static (bool, string) GetValueFromGroup(Match match, string name)
        {
            if (match.Success)
            {
                var group = match.Groups[name];
                if (group != null)
                {
                    return (group.Success, group.Value);
                }
            }

            // A failed match reports (false, null), and the caller then leaves its current value
            // in place.
            return (false, default);
        }
    }
}
