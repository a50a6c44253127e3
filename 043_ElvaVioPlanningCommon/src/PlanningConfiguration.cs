using ElvaVio.Common;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Planning configuration
    /// </summary>
    public sealed class PlanningConfiguration
    {
        /// <summary>
        /// Matches a path that already ends in "v" plus digits, with or without a trailing slash,
        /// such as "/api/v2", so GetRelativeApiUrl does not append a second version.
        /// </summary>
        private static readonly Regex versionCheck = new Regex(@"v[\d]+/?$");
        /// <summary>
        /// The pattern is not anchored, so "/api" anywhere in the path counts and "/x/api/y" gets
        /// no extra "api" segment.
        /// </summary>
        private static readonly Regex apiPathCheck = new Regex(@"/api/?");
        private const string ApiPathPart = "api";
        private readonly ISettingsProvider settingsProvider;
        private Uri planningApiUrl;
        private Uri planningLoginUrl;
        private bool isOverrideApiUrl;

        /// <summary>
        /// Planning URL setting key for AppSettings section
        /// </summary>
        public const string PlanningApiUrlSettingKey = "AdaptivePlanningUrl";

        /// <summary>
        /// Planning Base URL setting key for AppSettings section
        /// </summary>
        public const string PlanningApiBaseUrlSettingKey = "PlanningApiBaseUrl";

        /// <summary>
        /// Planning login URL setting key for AppSettings section
        /// </summary>
        public const string PlanningLoginUrlSettingKey = "AdaptivePlanningLoginUrl";

        /// <summary>
        /// Planning login URL config setting key for AppSettings section.
        /// </summary>
        public const string PlanningLoginUrlConfigSettingKey = "PlanningLoginUrl";

        /// <summary>
        /// Version setting key for AppSetting section
        /// </summary>
        public const string PlanningApiVersionSettingKey = "ApiVersion";

        /// <summary>
        /// Bypass URL check setting from app config.
        /// </summary>
        public const string BypassUrlValidationConfigKey = "BypassUrlValidation";

        ///<summary>
        /// List of allowed Webclient urls
        ///</summary>
        public static IEnumerable<string> ExpectedDomains { get; } = new string[]
        {
            "domain-one.example",
            "domain-two.example",
            "domain-three.example",
            "domain-four.example",
            "domain-five.example",
            "domain-six.example",
            "domain-seven.example",
            "domain-eight.example",
        };

        /// <summary>
        /// Gets the Planning API URL based on setting in the .config file
        /// </summary>
        /// <returns>Planning API URL</returns>
        /// <exception cref="PlanningConfigurationException">If PlanningApiUrl setting is null, empty, invalid</exception>
        public Uri PlanningBaseUrl
        {
            get
            {
                // Resolved on first read and then cached. If GetUrl throws, the field stays null
                // and the next read tries again.
                if (this.planningApiUrl == null)
                {
                    // This also sets isOverrideApiUrl, which LoginUrl depends on.
                    this.planningApiUrl = GetUrl(PlanningApiUrlSettingKey, PlanningApiBaseUrlSettingKey, out this.isOverrideApiUrl);
                }

                return this.planningApiUrl;
            }
        }

        /// <summary>
        /// Gets the login URL for user authentication to Planning based on setting in the .config file.
        /// </summary>
        /// <exception cref="PlanningConfigurationException">If PlanningLoginUrl setting is null, empty, invalid</exception>
        /// <remarks>
        /// If the API URL is overridden and the login URL is not, the root of the Planning API URL is used for the login URL.
        /// </remarks>
        public Uri LoginUrl
        {
            get
            {
                if (this.planningLoginUrl == null)
                {
                    // Throws when neither login setting holds an absolute URL, even in the case
                    // below where the result is then replaced.
                    Uri loginUrl = this.GetUrl(PlanningLoginUrlSettingKey, PlanningLoginUrlConfigSettingKey, out bool isOverrideLoginUrl);

                    // Reading PlanningBaseUrl first is what loads isOverrideApiUrl. On a fresh
                    // instance, checking the flag before it would see false.
                    if (this.PlanningBaseUrl != null && this.isOverrideApiUrl && !isOverrideLoginUrl)
                    {
                        // This is a Uri builder object that can be modified.
                        var uriBuilder = new UriBuilder(this.PlanningBaseUrl);
                        uriBuilder.Path = null;
                        loginUrl = uriBuilder.Uri;
                    }

                    this.planningLoginUrl = loginUrl;
                }

                return this.planningLoginUrl;
            }
        }

        ///<summary>
        /// Bypass URL check from app config
        ///</summary>
        public bool BypassUrlValidation => this.settingsProvider.GetValue<bool>(BypassUrlValidationConfigKey);

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningConfiguration"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        public PlanningConfiguration(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = Throw.IfNull(settingsProvider, nameof(settingsProvider));
        }

        /// <summary>
        /// Get the relative path to the API URL for the given API path using the latest version API.
        /// </summary>
        /// <param name="url">The base URL.</param>
        /// <returns>The API URL including the API path and version, or null if <paramref name="url"/> is null.</returns>
        public Uri GetRelativeApiUrl(Uri url)
        {
            if (url == null)
            {
                return null;
            }

            var relativeUrl = new UriBuilder(url);

            if (!apiPathCheck.IsMatch(relativeUrl.Path))
            {
                relativeUrl.Path += relativeUrl.Path.EndsWith('/') ? ApiPathPart : $"/{ApiPathPart}";
            }

            if (!versionCheck.IsMatch(relativeUrl.Path))
            {
                string apiVersion = this.settingsProvider.GetValue(PlanningApiVersionSettingKey);
                relativeUrl.Path += relativeUrl.Path.EndsWith('/') ? apiVersion : $"/{apiVersion}";
            }

            return relativeUrl.Uri;
        }

        /// <summary>
        /// The override key wins whenever it holds an absolute URL, and isOverride is true only
        /// then. An invalid override is ignored silently, but a missing or invalid fallback key
        /// throws.
        /// </summary>
        private Uri GetUrl(string overrideValueName, string valueName, out bool isOverride)
        {
            Uri urlValue = GetOverrideUrl(overrideValueName);

            if (urlValue != null)
            {
                isOverride = true;
                return urlValue;
            }

            urlValue = GetOverrideUrl(valueName);
            isOverride = false;

            if (urlValue == null)
            {
                throw new PlanningConfigurationException(String.Format(CultureInfo.CurrentCulture, "Application configuration URL {0} is missing or invalid.", valueName));
            }

            return urlValue;
        }

        private Uri GetOverrideUrl(string entryName)
        {
            // Missing, relative or unparsable values all come back as null.
            return Uri.TryCreate(this.settingsProvider.GetValue(entryName), UriKind.Absolute, out Uri overrideUrl) ? overrideUrl : null;
        }
    }
}
