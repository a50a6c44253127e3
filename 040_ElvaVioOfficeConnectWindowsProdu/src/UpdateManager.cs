using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Downloads the product's installation package, installs it with the Windows Installer and starts the
    /// application again. Created by the update launcher in its own application domain.
    /// </summary>
    public class UpdateManager : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Windows Installer exit code for a successful installation that needs a restart.
        /// </summary>
        private const int SuccessRebootRequired = 3010;

        private readonly UpdateParameters parameters;
        private readonly IProgress<string> progressReporter;
        private string downloadFolderPath;

        /// <summary>
        /// Creates a new instance of the <see cref="UpdateManager"/> class that reports no progress.
        /// </summary>
        /// <param name="parameters">Parameters of the update.</param>
        public UpdateManager(UpdateParameters parameters)
            : this(parameters, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="UpdateManager"/> class.
        /// </summary>
        /// <param name="parameters">Parameters of the update.</param>
        /// <param name="progressReporter">Receives the progress of the update.</param>
        public UpdateManager(UpdateParameters parameters, ConsoleProgressReporter progressReporter)
        {
            this.parameters = parameters;
            this.progressReporter = progressReporter;
        }

        /// <summary>
        /// Downloads and installs the update, then starts the launch application, if any.
        /// </summary>
        public void StartUpdate()
        {
            downloadFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(downloadFolderPath);
            var packagePath = Path.Combine(downloadFolderPath, Path.GetFileName(parameters.InstallationUrl.LocalPath));

            Report(string.Format(CultureInfo.CurrentCulture, Strings.DownloadingUpdate, parameters.ApplicationName, parameters.InstallationUrl));
            using (var client = new WebClient())
            {
                client.DownloadFile(parameters.InstallationUrl, packagePath);
            }

            Report(string.Format(CultureInfo.CurrentCulture, Strings.InstallingUpdate, parameters.ApplicationName));
            var installerInfo = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = string.Format(CultureInfo.InvariantCulture, "/i {0} {1}", UpdateParameters.QuoteArgument(packagePath), parameters.QuietMode ? "/quiet" : "/passive"),
                UseShellExecute = false
            };

            int exitCode;
            using (var installer = Process.Start(installerInfo))
            {
                installer.WaitForExit();
                exitCode = installer.ExitCode;
            }

            if (exitCode == 0 || exitCode == SuccessRebootRequired)
            {
                Report(string.Format(CultureInfo.CurrentCulture, Strings.UpdateInstalled, parameters.ApplicationName));
            }
            else
            {
                Logger.WriteError("The update package {0} failed to install. Windows Installer exit code: {1}", parameters.InstallationUrl, exitCode);
                Report(string.Format(CultureInfo.CurrentCulture, Strings.UpdateInstallationFailed, parameters.ApplicationName, exitCode));
            }

            if (!string.IsNullOrEmpty(parameters.LaunchApplicationPath))
            {
                Report(string.Format(CultureInfo.CurrentCulture, Strings.StartingApplication, parameters.LaunchApplicationPath));
                var arguments = Array.ConvertAll(parameters.GetLaunchApplicationParameters(), UpdateParameters.QuoteArgument);
                using (Process.Start(new ProcessStartInfo(parameters.LaunchApplicationPath, string.Join(" ", arguments)) { UseShellExecute = false }))
                {
                }
            }
        }

        /// <summary>
        /// Deletes the downloaded installation package.
        /// </summary>
        public void Dispose()
        {
            if (downloadFolderPath != null && Directory.Exists(downloadFolderPath))
            {
                Directory.Delete(downloadFolderPath, true);
            }

            downloadFolderPath = null;
        }

        /// <summary>
        /// Keeps the manager reachable from the launcher's domain for as long as the update runs.
        /// </summary>
        /// <returns><c>null</c>, for an unlimited lifetime.</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Report(string message)
        {
            progressReporter?.Report(message);
        }
    }
}
