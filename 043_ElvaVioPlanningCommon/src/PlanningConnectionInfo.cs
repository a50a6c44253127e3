using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This object contains all the information required to establish a connection with the Planning API. It extends the ConnectionInfo type.
    /// </summary>
    public class PlanningConnectionInfo : ConnectionInfo
    {
        /// <summary>
        /// AssignProperties matches property keys against these exact strings.
        /// </summary>
        internal const string ApiUrlPropertyName = "PlanningApiUrl";
        internal const string AuthorizationUrlPropertyName = "PlanningAuthorizationUrl";
        internal const string NorlelixUsePkcePropertyName = "NorlelixUsePkce";
        public const int PkceConnectionVersion = 1;
        private readonly ISettingsProvider settingsProvider;

        /// <summary>
        /// Gets a value indicating whether the current Planning Connection instance has the default API URI.
        /// </summary>
        public bool IsDefaultApiUri => this.IsPropertyDefault(ApiUrlPropertyName) ?? true;

        /// <summary>
        /// Gets the login URL for user authentication.
        /// </summary>
        public Uri LoginUrl { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current Planning Connection instance has the default authorization URL.
        /// </summary>
        public bool IsDefaultAuthUrl => this.IsPropertyDefault(AuthorizationUrlPropertyName) ?? true;

        /// <summary>
        /// Gets a value indicating whether a data source URI has been resolved.
        /// </summary>
        public bool IsDataSourceUriValid { get; private set; } = true;

        /// <summary>
        /// Gets a value indicating whether the connection uses PKCE.
        /// </summary>
        public bool IsPkceConnection { get; private set; } = true;

        /// <summary>
        /// Gets the OAuth authorization endpoint used to redirect users for consent.
        /// </summary>
        public Uri NorlelixAuthorizationUrl { get; private set; }

        /// <summary>
        /// Gets the token exchange endpoint used to swap authorization codes for tokens.
        /// </summary>
        public Uri NorlelixTokenUrl { get; private set; }

        /// <summary>
        /// Gets the base Norlelix REST API URL associated with the connection.
        /// </summary>
        public Uri NorlelixRestApiUrl { get; private set; }

        /// <summary>
        /// Gets the client_id registered for this Norlelix connection.
        /// </summary>
        public string NorlelixClientId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        public PlanningConnectionInfo(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider;
            // AssignProperties builds a PlanningConfiguration from this provider. When no API or
            // login URL property is present it reads the configured defaults, which throws
            // PlanningConfigurationException if they are missing.
            this.AssignProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="adapterId">The data adapter identifier.</param>
        public PlanningConnectionInfo(ISettingsProvider settingsProvider, int adapterId) : this(settingsProvider)
        {
            // Assigned after AssignProperties, so it wins over any DataAdapterId property read
            // there.
            this.DataAdapterId = Throw.IfNegative(adapterId, nameof(adapterId));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo"/> class.
        /// </summary>
        /// <param name="planningUrl">Uri of the planning REST API.</param>
        public PlanningConnectionInfo(Uri planningUrl) : base(planningUrl, ApiUrlPropertyName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo" /> class.
        /// </summary>
        /// <param name="planningUrl">Uri of the planning REST API.</param>
        /// <param name="authUrl">
        /// Absolute HTTP or HTTPS authorization endpoint used as the login URL.
        /// </param>
        public PlanningConnectionInfo(Uri planningUrl, Uri authUrl) : this(planningUrl)
        {
            if (authUrl == null)
            {
                throw new ArgumentNullException(nameof(authUrl));
            }

            // Checked before AbsoluteUri is read below, since AbsoluteUri throws for a relative
            // URI.
            if (!authUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("Value must be an absolute URI.", nameof(authUrl));
            }

            if (authUrl.Scheme != Uri.UriSchemeHttp && authUrl.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException("The URI scheme must be HTTP or HTTPS.", nameof(authUrl));
            }

            this.LoginUrl = authUrl;
            // Also stored as a property, so AssignProperties reads it back as LoginUrl instead of
            // applying the configured default.
            this.AddProperty(AuthorizationUrlPropertyName, authUrl.AbsoluteUri);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo"/> class.
        /// </summary>
        /// <param name="properties">The connection properties.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        public PlanningConnectionInfo(ConnectionPropertyCollection properties, ISettingsProvider settingsProvider) : base(properties)
        {
            this.settingsProvider = settingsProvider;
            this.AssignProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo"/> class.
        /// </summary>
        /// <param name="info">The connection info to copy.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="adapterId">The data adapter identifier.</param>
        public PlanningConnectionInfo(ConnectionInfo info, ISettingsProvider settingsProvider, int adapterId) : base(info, adapterId)
        {
            this.settingsProvider = settingsProvider;
            this.AssignProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConnectionInfo" /> class.
        /// </summary>
        /// <param name="info">The connection info to copy.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        public PlanningConnectionInfo(ConnectionInfo info, ISettingsProvider settingsProvider) : base(info)
        {
            this.settingsProvider = settingsProvider;
            this.AssignProperties();
        }

        /// <summary>
        /// Each incoming property replaces any existing one with the same key, and removing first
        /// keeps keys unique. A null or empty sequence changes nothing and leaves HasBeenModified
        /// as it was.
        /// </summary>
        internal void UpdateProperties(IEnumerable<ConnectionProperty> connectionProperties)
        {
            if (connectionProperties.IsNullOrEmpty())
            {
                return;
            }

            foreach (var property in connectionProperties)
            {
                this.RemoveProperty(property.Key);
                this.AddProperty(property);
            }

            // Re-derives the typed values from the updated collection. The instance is marked
            // modified even if every value was unchanged.
            this.SyncProperties();
            this.HasBeenModified = true;
        }

        /// <summary>
        /// Synchronizes the connection properties and reassigns the Planning connection settings from them.
        /// </summary>
        protected override void SyncProperties()
        {
            base.SyncProperties();
            this.AssignProperties();
        }

        /// <summary>
        /// Reads the typed values from the property collection and migrates the legacy keys
        /// "LoginUrl", "DataSourceUri" and "Version". URLs that are not given fall back to
        /// configured defaults.
        /// </summary>
        private void AssignProperties()
        {
            void addNewProperty(Uri value, string key)
            {
                if (value != null && !this.HasProperty(key))
                {
                    var property = new ConnectionProperty(key, value.AbsoluteUri);
                    this.AddProperty(property);
                    this.HasBeenModified = true;
                }
            }

            PlanningConfiguration config = new PlanningConfiguration(this.settingsProvider);
            // Keys are removed after the loop so this.Properties is not changed while it is being
            // enumerated.
            List<string> propertiesToremove = new List<string>();
            Uri dataSourceUri = null;
            Uri authUrl = null;
            // These stay true unless a non-empty URL property is seen. When both a legacy and a
            // current key are present, the one enumerated last decides.
            bool restoreDefaultApiConnection = true;
            bool restoreDefaultLoginUrl = true;
            foreach (var conn in this.Properties)
            {
                switch (conn.Key)
                {
                    case "LoginUrl":
                        {
                            propertiesToremove.Add("LoginUrl");
                            restoreDefaultLoginUrl = string.IsNullOrEmpty(conn.Value);
                            // Only the legacy key sets authUrl, so its value is re-added under
                            // AuthorizationUrlPropertyName at the end.
                            this.LoginUrl = authUrl = GetUri(conn.Value);
                        }

                        break;

                    case AuthorizationUrlPropertyName:
                        restoreDefaultLoginUrl = string.IsNullOrEmpty(conn.Value);
                        this.LoginUrl = GetUri(conn.Value);

                        break;

                    case "DataSourceUri":
                        {
                            propertiesToremove.Add("DataSourceUri");
                            restoreDefaultApiConnection = string.IsNullOrEmpty(conn.Value);
                            // Kept for the same reason, so it is re-added under
                            // ApiUrlPropertyName.
                            dataSourceUri = GetUri(conn.Value);
                            this.DataSourceUri = config.GetRelativeApiUrl(dataSourceUri);
                        }

                        break;

                    case ApiUrlPropertyName:
                        restoreDefaultApiConnection = string.IsNullOrEmpty(conn.Value);
                        this.DataSourceUri = config.GetRelativeApiUrl(GetUri(conn.Value));
                        break;

                    // Dropped outright, because the API version always comes from the ApiVersion
                    // setting.
                    case "Version":
                        propertiesToremove.Add("Version");
                        break;

                    case "DataAdapterId":
                        // A non-numeric value is ignored and the current DataAdapterId stays.
                        if (!int.TryParse(conn.Value, out var result))
                        {
                            break;
                        }

                        this.DataAdapterId = result;
                        break;

                    case "NorlelixClientId":
                        this.NorlelixClientId = conn.Value;
                        break;

                    case "NorlelixAuthorizationUrl":
                        this.NorlelixAuthorizationUrl = GetUri(conn.Value);
                        break;

                    case "NorlelixRestApiUrl":
                        this.NorlelixRestApiUrl = GetUri(conn.Value);
                        break;

                    case NorlelixUsePkcePropertyName:
                        // An unparsable value counts as PKCE. Only a false value is kept; a true
                        // one is removed because PKCE is the default.
                        if (!bool.TryParse(conn.Value, out var usePkce))
                        {
                            usePkce = true;
                        }

                        this.IsPkceConnection = usePkce;

                        if (usePkce)
                        {
                            propertiesToremove.Add(NorlelixUsePkcePropertyName);
                        }

                        break;
                }
            }

            // Built after the loop because it needs both IsPkceConnection and NorlelixRestApiUrl,
            // which may arrive in either order.
            if (this.HasProperty("NorlelixRestApiUrl"))
            {
                this.NorlelixTokenUrl = this.BuildTokenUrl();
            }
            
            // Remove uri key if it isn't there, due to initially configuring planning with PlanningApiUri, but there is no PlanningAuthorizationUri key.
            if (this.HasProperty(ApiUrlPropertyName) && !this.HasProperty(AuthorizationUrlPropertyName))
            {
                // This also sends DataSourceUri back to the configured default, replacing the
                // value read from this key.
                propertiesToremove.Add(ApiUrlPropertyName);
                restoreDefaultApiConnection = true;
            }

            foreach (var prop in propertiesToremove)
            {
                // The connection is flagged modified only when a key was actually present.
                if (this.RemoveProperty(prop))
                {
                    this.HasBeenModified = true;
                }
            }

            if (restoreDefaultApiConnection)
            {
                // Throws PlanningConfigurationException when neither API URL setting holds an
                // absolute URL.
                this.DataSourceUri = config.GetRelativeApiUrl(config.PlanningBaseUrl);
            }

            this.IsDataSourceUriValid = this.DataSourceUri != null;
            if (restoreDefaultLoginUrl)
            {
                this.LoginUrl = config.LoginUrl;
            }

            // Writes legacy values under the current keys unless those keys already exist, and
            // marks the connection modified.
            addNewProperty(dataSourceUri, ApiUrlPropertyName); // Backward compatibility
            addNewProperty(authUrl, AuthorizationUrlPropertyName);
        }

        /// <summary>
        /// The first "ccx" segment (case-insensitive) that is followed by another segment splits
        /// the path, and tenant is the last non-empty segment after it. Example:
        /// "/base/ccx/rest/v1/t1" gives preCcx "/base" and tenant "t1", hence
        /// "/base/ccx/oauth2/t1/token".
        /// </summary>
        private static readonly Regex norlelixTokenUrlRegex = new  Regex(
            @"^(?<preCcx>(?:/[^/]+)*?)/ccx(?:/[^/]+)*/(?<tenant>[^/]+)(?:/|$)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private Uri BuildTokenUrl()
        {
            // Returns null when PKCE is off, no REST URL is set, or the path has no ccx tenant.
            if (!this.IsPkceConnection || this.NorlelixRestApiUrl == null)
            {
                return null;
            }

            var path = this.NorlelixRestApiUrl.AbsolutePath;
            Match match = norlelixTokenUrlRegex.Match(path);
            if (!match.Success)
            {
                return null;
            }

            string preCcx = match.Groups["preCcx"].Value;
            string tenant = match.Groups["tenant"].Value;
            if (string.IsNullOrWhiteSpace(tenant))
            {
                return null;
            }

            // Path.Combine joins with the platform separator, and the UriBuilder Path setter turns
            // backslashes into forward slashes.
            var tokenPath = Path.Combine(preCcx, "ccx", "oauth2", tenant, "token");
            // Only scheme and host carry over; the port, query and fragment of the REST URL are
            // not used.
            var uriBuilder = new UriBuilder
            {
                Scheme = this.NorlelixRestApiUrl.Scheme,
                Host = this.NorlelixRestApiUrl.Host,
                Path = tokenPath,
            };

            return uriBuilder.Uri;
        }
    }
}
