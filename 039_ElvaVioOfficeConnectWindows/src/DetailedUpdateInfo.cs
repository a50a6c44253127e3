namespace ElvaVio.OfficeConnect.Windows
{
    using System;

    /// <summary>
    /// Result of an update check: whether an update is available for this installation, and how
    /// it is to be offered.
    /// </summary>
    public class DetailedUpdateInfo
    {
        private DetailedUpdateInfo(ProductUpdateCheckResult updateCheckResult)
        {
            this.UpdateCheckResult = updateCheckResult;
        }

        /// <summary>
        /// Compares the published definition with the installed version and with the record of
        /// earlier checks.
        /// </summary>
        public DetailedUpdateInfo(ProductUpdateDefinition definition, UpdateCheckInfo checkData, bool isMachineInstallation)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            this.Version = definition.Version;
            this.ReleaseDate = definition.ReleaseDate;
            this.MayRequireRestart = definition.MayRequireRestart;
            this.MandatoryInstallationDate = definition.MandatoryInstallationDate ?? DateTime.MaxValue;
            this.IsMandatory = definition.MandatoryInstallationDate.HasValue && definition.MandatoryInstallationDate.Value.Date <= DateTime.Today;
            this.WillBeMandatorySoon = definition.MandatoryInstallationDate.HasValue && !this.IsMandatory;

            // An update is offered only when a package exists for this installation scope and
            // the published version is newer than the installed one.
            var packageLocation = isMachineInstallation ? definition.MachinePackageRelativeLocation : definition.UserPackageRelativeLocation;
            var installedVersion = typeof(DetailedUpdateInfo).Assembly.GetName().Version;
            this.UpdateCheckResult = !string.IsNullOrEmpty(packageLocation) && definition.Version > installedVersion
                ? ProductUpdateCheckResult.UpdateAvailable
                : ProductUpdateCheckResult.NoUpdate;

            // The record of earlier checks belongs to this update when it names the same version
            // and release date.
            this.IsFirstOffer = checkData.Version != definition.Version || checkData.AvailableUpdateReleaseDate != definition.ReleaseDate;
            this.HasBeenPostponed = !this.IsFirstOffer && checkData.HasBeenPostponed;
        }

        public static DetailedUpdateInfo UpdateCheckSkipped => new DetailedUpdateInfo(ProductUpdateCheckResult.UpdateCheckSkipped);

        public static DetailedUpdateInfo Error => new DetailedUpdateInfo(ProductUpdateCheckResult.Error);

        public static DetailedUpdateInfo CriticalError => new DetailedUpdateInfo(ProductUpdateCheckResult.CriticalError);

        public ProductUpdateCheckResult UpdateCheckResult { get; }

        public bool IsUpdateAvailable => this.UpdateCheckResult == ProductUpdateCheckResult.UpdateAvailable;

        public bool IsErrorResult => this.UpdateCheckResult == ProductUpdateCheckResult.Error || this.UpdateCheckResult == ProductUpdateCheckResult.CriticalError;

        public string ErrorMessage { get; set; }

        public Version Version { get; }

        public DateTime ReleaseDate { get; }

        public bool IsMandatory { get; }

        public bool WillBeMandatorySoon { get; }

        public DateTime MandatoryInstallationDate { get; }

        public bool MayRequireRestart { get; }

        public bool IsFirstOffer { get; }

        public bool HasBeenPostponed { get; }
    }
}
