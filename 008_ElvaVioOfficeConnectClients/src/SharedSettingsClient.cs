using System;
using System.IO;


using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;


namespace ElvaVio.OfficeConnect.Clients
{
    /// <summary>
    /// Client that provides application level settings
    /// </summary>
    public sealed class SharedSettingsClient : SettingsClient, ISharedSettingsClient, IDisposable
    {
        /// <summary>
        /// The default xml root name
        /// </summary>
        public const string DefaultXmlRootName = "settings";
        /// <summary>
        /// The default shared settings file name
        /// </summary>
        public const string DefaultSharedXmlFileName = "shared.config";

        private const string BrowserSizesKey = "BrowserSizes";
        private const string LastConnectionIdKey = "LastConnectionId";
        private const string LastLoginProviderIdKey = "LastLoginProviderId";
        private const string AllowTenantSelectionAtLoginKey = "AllowTenantSelectionAtLogin";

        private readonly XmlFileSettingsProvider settingsProvider;

        /// <inheritdoc/>
        protected override IPersistedSettingsProvider SettingsProvider => settingsProvider;

        /// <inheritdoc/>
        protected override IPersistedSettingsWriter SettingsWriter { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedSettingsClient"/>
        /// using xml provider and writer configured with default file path and root name.
        /// </summary>
        public SharedSettingsClient()
            : this(Path.Combine(ProductInfo.SharedDataFolder, DefaultSharedXmlFileName), DefaultXmlRootName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedSettingsClient"/>
        /// using xml provider and writer configured using given xml file path and xml root name.
        /// </summary>
        /// <param name="xmlFilePath">The xml file path.</param>
        /// <param name="xmlRootName">Name of the XML root.</param>
        public SharedSettingsClient(string xmlFilePath, string xmlRootName)
        {
            settingsProvider = new XmlFileSettingsProvider(xmlFilePath, xmlRootName);
            // Changes made to the file elsewhere reload these values, unless this instance is
            // saving itself.
            settingsProvider.SettingsUpdated += OnSettingsUpdated;
            SettingsWriter = new XmlFileSettingsWriter(xmlFilePath, xmlRootName);
            // Loads values after the provider and writer exist, since Initialize reads through the
            // provider.
            Initialize();
        }

        /// <summary>
        /// Gets or sets the browser.
        /// </summary>
        /// <value>The browser.</value>
        public WebBrowserSizeCollection BrowserSizes { get; set; }

        /// <summary>
        /// Gets or sets the connection information identifier.
        /// </summary>
        /// <value>The connection information identifier.</value>
        public Guid LastConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the last login provider Id.
        /// </summary>
        /// <value>The last login provider identifier.</value>
        public string LastLoginProviderId { get; set; }

        /// <summary>
        /// Gets or sets whether or not the user is allowed to switch tenants during login.
        /// </summary>
        public bool AllowTenantSelectionAtLogin { get; set; }

        /// <inheritdoc/>
        public override void Save()
        {
            // Properties are copied into the store only here, so changes made to them are lost
            // unless Save is called.
            SetValue(AllowTenantSelectionAtLoginKey, AllowTenantSelectionAtLogin);
            SetValue(LastConnectionIdKey, LastConnectionId);
            SetValue(LastLoginProviderIdKey, LastLoginProviderId);
            SetObjectValue(BrowserSizesKey, BrowserSizes);

            base.Save();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            settingsProvider.SettingsUpdated -= OnSettingsUpdated;
            settingsProvider.Dispose();
        }

        private void OnSettingsUpdated(object sender, EventArgs e)
        {
            // Skipping the reload during our own save stops it from overwriting properties with
            // values being written.
            if (!IsSaving)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            AllowTenantSelectionAtLogin = GetValue(AllowTenantSelectionAtLoginKey, false);
            // Guid.Empty means no last connection, which makes ConnectionInfoClient fall back to
            // the first stored connection.
            LastConnectionId = GetValue(LastConnectionIdKey, Guid.Empty);
            LastLoginProviderId = GetValue(LastLoginProviderIdKey, (string)null);
            // Defaults to an empty collection, so BrowserSizes starts as non-null.
            BrowserSizes = GetObjectValue(BrowserSizesKey, new WebBrowserSizeCollection());
        }
    }
}
