/*
 * Supplies the host-side services for a product update: it keeps the update payload in the
 * application registry, shows messages and yes/no prompts through the dialog client, and reports
 * admin rights, install scope, check interval and update location. Update drives the whole flow.
 * It passes itself to a new ProductUpdater, checks for an update, tries to install one if found,
 * and turns the outcome into an UpdateResult. Subclasses must supply CloseApplication and may
 * override the restart flag and the other virtual members.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using ElvaVio.Common;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
    using Windows;
    using Windows.Configuration;

    /// <summary>
    /// Abstract because closing the application depends on the host, so each subclass decides how
    /// CloseApplication works.
    /// </summary>
    public abstract class ApplicationUpdater : IUpdateClient
    {
        private const string ExpirationDatePropertyName = "ExpirationDate";

        private readonly IDialogClient dialogClient;

        private readonly ISettingsProvider settingsProvider;

        /// <summary>
        /// When true, Update passes the running executable's path to TryInstallUpdate. When false,
        /// it passes null.
        /// </summary>
        protected virtual bool RestartApplication { get; set; } = true;

        protected ApplicationUpdater(IDialogClient dialogClient, ISettingsProvider settingsProvider)
        {
            // Both dependencies are required, so a null argument fails here at construction rather
            // than later during an update.
            this.dialogClient = dialogClient ?? throw new ArgumentNullException("dialogClient");
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
        }

        public abstract void CloseApplication();

        public virtual void BeforeClose(SimpleCancellationToken cancellationToken)
        {
        }

        public void ClearUpdateData()
        {
            ClearUpdateData(ApplicationRegistry.Entry.UpdateData);
        }

        [ExcludeFromCodeCoverage]
        private static void ClearUpdateData(string registryName)
        {
            ApplicationRegistry.DeleteValue(registryName);
        }

        public byte[] GetUpdateData()
        {
            // Each read of the payload also deletes the stored UpdateCheckInfo value before
            // returning the UpdateData binary value.
            ClearUpdateData(ApplicationRegistry.Entry.UpdateCheckInfo);
            return ApplicationRegistry.GetBinaryValue(ApplicationRegistry.Entry.UpdateData);
        }

        public void SaveUpdateData(byte[] data)
        {
            ApplicationRegistry.SetBinaryValue(ApplicationRegistry.Entry.UpdateData, data);
        }

        /// <summary>
        /// A mandatory update skipped by the user returns SkippedMandatoryInstall. An optional one
        /// skipped by the user falls through to None.
        /// </summary>
        public virtual UpdateResult Update(bool forceUpdateCheck)
        {
            ProductUpdater productUpdater = new ProductUpdater(this);
            DetailedUpdateInfo detailedUpdateInfo = productUpdater.CheckForDetailedUpdate(forceUpdateCheck);
            if (detailedUpdateInfo.IsUpdateAvailable)
            {
                // The module path is looked up only when a restart is wanted.
                string fileName = RestartApplication ? Process.GetCurrentProcess().MainModule.FileName : null;
                ProductUpdateResult installResult = productUpdater.TryInstallUpdate(fileName, null);
                if (installResult == ProductUpdateResult.Initiated)
                {
                    return UpdateResult.IsUpdating;
                }
                if (detailedUpdateInfo.IsMandatory && installResult == ProductUpdateResult.SkippedByUser)
                {
                    return UpdateResult.SkippedMandatoryInstall;
                }
            }
            else if (detailedUpdateInfo.IsErrorResult)
            {
                dialogClient.ShowError(detailedUpdateInfo.ErrorMessage);
                // Every error is shown to the user, but only an IncorrectManifest result is
                // critical. Any other error returns None.
                if (detailedUpdateInfo.UpdateCheckResult == ProductUpdateCheckResult.IncorrectManifest)
                {
                    return UpdateResult.IsCriticalError;
                }
            }
            else
            {
                // A skipped product update counts as Skipped only for an automatic check. A forced
                // check never returns Skipped.
                if (!forceUpdateCheck && ProductUpdateCheckResult.ProductUpdateSkipped == detailedUpdateInfo.UpdateCheckResult)
                {
                    return UpdateResult.Skipped;
                }
                // For a forced check with no update and no error, the user is told there is
                // nothing to install, and None is returned.
                if (forceUpdateCheck)
                {
                    dialogClient.ShowMessage(Resources.ApplicationUpdaterNoUpdateAvailable);
                }
            }
            return UpdateResult.None;
        }

        public virtual bool IsVersionExpired()
        {
            // Production builds never expire, whatever the stored setting holds.
            BuildVariant buildVariant = ConfigurationInfo.Instance.BuildVariant;
            if (buildVariant == BuildVariant.Production)
            {
                return false;
            }
            string value = settingsProvider.GetValue(ExpirationDatePropertyName);
            DateTime result;
            // A missing, empty or unparsable setting returns false. A parsed value with no time
            // zone has an Unspecified kind, and ToLocalTime treats that as UTC before comparing it
            // with the local clock.
            return !String.IsNullOrEmpty(value) && DateTime.TryParse(value, out result) && result.ToLocalTime() < DateTime.Now;
        }

        public virtual void DisplayMessage(string message)
        {
            dialogClient.ShowMessage(message);
        }

        public virtual bool DisplayYesNoMessage(string message)
        {
            return dialogClient.GetYesNoInput(message);
        }

        public virtual bool IsUserAdmin()
        {
            return SecurityUtility.IsUserAdmin();
        }

        public string ApplicationName
        {
            [ExcludeFromCodeCoverage]
            get
            {
                return ProductInfo.ProductNameShort;
            }
        }

        public virtual string CustomUpdateMessageSegment => null;

        public bool IsMachineInstallation
        {
            [ExcludeFromCodeCoverage]
            get
            {
                return ConfigurationInfo.Instance.IsMachineInstallation;
            }
        }

        public virtual Int32? UpdateCheckInterval
        {
            get
            {
                // ReSharper disable once RedundantNameQualifier
                int intValue = ElvaVio.OfficeConnect.Windows.Configuration.ApplicationRegistry.GetIntValue(ElvaVio.OfficeConnect.Windows.Configuration.ApplicationRegistry.Entry.UpdateCheckInterval, -1);
                // The registry default of -1 marks an absent value. For example, a stored 0
                // returns 0, while -1 or any other negative value returns null.
                if (intValue >= 0)
                {
                    return intValue;
                }
                return null;
            }
        }

        public Uri UpdateLocation
        {
            get
            {
                // A new configuration provider is created on every read, so the URL is never
                // cached here.
                return ProductUpdateConfigurationProvider.Create().ProductUpdateUrl;
            }
        }
    }
}
