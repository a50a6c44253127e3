using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
    /// <summary>
    /// Base class for providing general application info
    /// </summary>
    public abstract class ApplicationInfoProvider : IApplicationInfoProvider
    {
        private readonly string applicationName;
        private readonly string applicationVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfoProvider"/> class for the given
        /// application name.
        /// </summary>
        /// <param name="applicationName">The name of the application.</param>
        protected ApplicationInfoProvider(string applicationName)
        {
            // An empty name is rejected here, so every ApplicationInfo produced later carries a
            // non-empty application name.
            this.applicationName = ElvaVio.Common.Throw.IfNullOrEmpty(applicationName, nameof(applicationName));
            // The version is read once at construction and reused for every GetApplicationInfo
            // call.
            applicationVersion = ElvaVio.Common.GeneralUtility.GetApplicationVersion(false);
        }

        /// <inheritdoc />
        public ApplicationInfo GetApplicationInfo() =>
            new ApplicationInfo
            {
                Version = applicationVersion,
                Platform = Platform,
                ApplicationName = applicationName,
                UserAgent = UserAgent
            };

        /// <inheritdoc />
        protected abstract string Platform { get; }

        /// <inheritdoc />
        protected abstract string UserAgent { get; }
    }
}
