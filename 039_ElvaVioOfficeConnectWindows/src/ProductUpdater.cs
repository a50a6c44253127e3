using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.ProductUpdate;
using Logger = ElvaVio.Common.Logger;

namespace ElvaVio.OfficeConnect.Windows
{
    /// <summary>
    /// Check for and perform updates of the product.
    /// </summary>
    public class ProductUpdater
    {
        // If updateInfo.xml isn't available at one of these host names, the update won't work.
        // To prevent an attacker from taking over the update domain, the update URL can only point to a location at
        // one of the public update domains or at a machine-level update site on the internal artifact repository.
        private static readonly string[] expectedUrlHostDomains = {"planning-updates.example", "insights-updates.example"};
        /// <summary>
        /// Hosts in this list are the only ones for which credentials embedded in the update URL
        /// are attached to the request.
        /// </summary>
        private static readonly string[] expectedUrlHostDomainsInternal = {"artifacts-mirror.example", "artifact-repo.example"};

        private readonly IUpdateClient updateClient;
        private readonly Uri updateLocation;

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "It's only a null check to confirm the initial check has been done.")]
        private ProductUpdateDefinition updateDefinition;
        private DetailedUpdateInfo updateDetail;
        private UpdateCheckInfo checkData;

        private bool isInternalUpdateDomain;

        /// <summary>
        /// Creates a new instance of the <see cref="ProductUpdater"/> class with the specified parameters.
        /// </summary>
        /// <param name="updateClient">Communication client for use during update process.</param>
        public ProductUpdater(IUpdateClient updateClient)
        {
            if (updateClient == null)
            {
                throw new ArgumentNullException("updateClient");
            }

            this.updateClient = updateClient;
            this.updateLocation = updateClient.UpdateLocation;
            this.checkData = this.GetCheckData();
        }

        /* Check for Update workflow:
         * ---
         * Check for Detailed Update
         *      Check if we need to make a new check, based on the last check and the check interval time; skip if not necessary
         *      Build URI of update file on server, based on the update dashboard path
         *      Make a web request to get the server update definition file
         *          Mark the date of the last update check
         *      Attempt to read the server update definition;
         *          Check the version info in update file against the local product and determine if update is mandatory,
         *          optional, or not available
         *      (If any errors occur during the check, report this via DetailedUpdateInfo)
         *      Save the update check data to the client's specified update data storage
         *      Return DetailedUpdateInfo
         * ---
         * Attempt to Install Update (given the DetailedUpdateInfo object returned from one of the prior update check methods)
         *      Prompt the user to try to install the update now or postpone it
         *      If an update is available and the user chooses to postpone, save the current date as the postponement date
         *      Save the update check data to the client's update data storage
         *      If the user chooses to install the update now, copy the update launcher to a temporary directory
         *          and start the update launcher; close the product app
         * ---
         */

        /// <summary>
        /// Checks if an update may be available for the product.
        /// </summary>
        /// <returns>A result description indicating the result of the update check.</returns>
        public bool CheckForUpdate()
        {
            return this.CheckForDetailedUpdate().IsUpdateAvailable;
        }

        /// <summary>
        /// Performs a detailed check for update on the product, checking an update server if necessary.
        /// </summary>
        /// <returns>Detailed information about the available update, if any.</returns>
        public DetailedUpdateInfo CheckForDetailedUpdate()
        {
            return this.CheckForDetailedUpdate(false);
        }

        /// <summary>
        /// Performs a detailed check for update on the product, checking an update server if necessary.
        /// </summary>
        /// <param name="forceCheck">If <c>true</c>, check for update immediately; if <c>false</c>, check with
        /// specified <see cref="IUpdateClient.UpdateCheckInterval"/>.</param>
        /// <returns>Detailed information about the available update, if any.</returns>
        public DetailedUpdateInfo CheckForDetailedUpdate(bool forceCheck)
        {
            Logger.WriteVerbose("Checking for product update...");
            // A negative or missing interval falls back to one day; for example, an interval of 0
            // hours makes every call check the server.
            TimeSpan updateCheckFrequency = this.updateClient.UpdateCheckInterval.HasValue && this.updateClient.UpdateCheckInterval.Value >= 0
                ? TimeSpan.FromHours(this.updateClient.UpdateCheckInterval.Value)
                : TimeSpan.FromDays(1); // Default to one day if the client either can't provide the interval hours or provides an unexpected value
            // A recorded failure date means the last check failed, so the check interval is
            // ignored and the server is asked again on every call until a check succeeds.
            bool previousCheckFailed = this.checkData.FailedCheckDate > DateTime.MinValue;
            if (!forceCheck && !previousCheckFailed && DateTime.Now < (this.checkData.LastCheckDate + updateCheckFrequency))
            {
                // We don't need to check for an update, since we've checked recently enough
                return DetailedUpdateInfo.UpdateCheckSkipped;
            }

            // Add the update info relative path to the end of the specified Web URI.
            var updateInfoFilename = this.updateLocation.AbsolutePath.EndsWith("/", StringComparison.Ordinal) ? "updateInfo.xml" : "./" + this.updateLocation.Segments[this.updateLocation.Segments.Length - 1] + "/updateInfo.xml";
            var updateInfoUri = new Uri(this.updateLocation, new Uri(updateInfoFilename, UriKind.Relative));

            ProductUpdateDefinition updateDefinition = null;
            if (updateInfoUri.Scheme == Uri.UriSchemeHttp || updateInfoUri.Scheme == Uri.UriSchemeHttps)
            {
                // Only http and https locations are host-checked; file locations skip this and are
                // read from disk.
                if (!this.ValidateHttpUri(updateInfoUri))
                {
                    var invalidUpdateUrlResult = DetailedUpdateInfo.CriticalError;
                    invalidUpdateUrlResult.ErrorMessage = Strings.UpdateUrlHostNameInvalid;
                    Logger.WriteError("The update URL's host name doesn't contain any expected domain names. Update URL: {0}", this.updateLocation);
                    return invalidUpdateUrlResult;
                }

                try
                {
                    var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(updateInfoUri);
                    request.Method = "GET";
                    // This flag is set by ValidateHttpUri, which must run first; it stays set on
                    // this instance once an internal host has been seen.
                    if (this.isInternalUpdateDomain && !String.IsNullOrEmpty(updateInfoUri.UserInfo))
                    {
                        request.Credentials = Utility.GetCredentialFromUri(updateInfoUri);
                    }

                    using (var response = request.GetResponse())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            updateDefinition = ProductUpdateDefinition.Create(stream);
                        }
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // Network and XML errors become an error result instead of propagating; other
                    // exception types from the request still escape.
                    return this.HandleOpenUpdateInfoException(previousCheckFailed, updateInfoUri, ex);
                }
                catch (XmlFormatException ex)
                {
                    return this.HandleOpenUpdateInfoException(previousCheckFailed, updateInfoUri, ex);
                }
            }
            else if (updateInfoUri.Scheme == Uri.UriSchemeFile)
            {
                // For file update location
                try
                {
                    using (var stream = File.OpenRead(updateInfoUri.LocalPath))
                    {
                        updateDefinition = ProductUpdateDefinition.Create(stream);
                    }
                }
                catch (IOException ex)
                {
                    // Missing files, directories and other I/O errors on the file location
                    // become an error result.
                    return this.HandleOpenUpdateInfoException(previousCheckFailed, updateInfoUri, ex);
                }
                catch (XmlFormatException ex)
                {
                    return this.HandleOpenUpdateInfoException(previousCheckFailed, updateInfoUri, ex);
                }
            }
            else
            {
                var result = DetailedUpdateInfo.CriticalError;
                result.ErrorMessage = Strings.UpdateUrlSchemeInvalid;
                Logger.WriteError("Unexpected URI scheme '{0}' for update URL.", updateInfoUri.Scheme);
                return result;
            }

            // A null definition returns an error without touching the last or failed check dates,
            // so the next call checks again.
            if (updateDefinition == null)
            {
                var notValid = DetailedUpdateInfo.Error;
                notValid.ErrorMessage = String.Format(CultureInfo.CurrentCulture, Strings.UpdateErrorUpdateDefinitionNotValid, this.updateClient.ApplicationName);
                return notValid;
            }

            // Take note of this successful check.
            this.checkData.LastCheckDate = DateTime.Now;
            // Clearing the failure date restarts the failure message sequence if a later check
            // fails.
            this.checkData.FailedCheckDate = DateTime.MinValue;

            // Check data is persisted before the definition and detail are cached, so saved state
            // reflects a successful check even if the caller stops here.
            this.updateClient.SaveUpdateData(this.checkData.ToByteArray());

            // TryInstallUpdate uses this field to tell whether a successful check has already
            // happened on this instance.
            this.updateDefinition = updateDefinition;
            this.updateDetail = new DetailedUpdateInfo(updateDefinition, this.checkData, this.updateClient.IsMachineInstallation);
            return this.updateDetail;
        }

        /// <summary>
        /// The failure date is written only on the first failure, so later failures keep the
        /// original date and the message escalates by days since it.
        /// </summary>
        private DetailedUpdateInfo HandleOpenUpdateInfoException(bool previousCheckFailed, Uri infoFileUri, Exception ex)
        {
            Logger.LogException(ex);

            // Check to see if this is the first check to fail
            if (!previousCheckFailed)
            {
                // Record the failure date in the data store so that we may avoid seeing that message more than once.
                this.checkData.FailedCheckDate = DateTime.Now;
                this.updateClient.SaveUpdateData(this.checkData.ToByteArray());
            }

            // The result is built from the stored failure date, not the current time; a first
            // failure yields the same-day message.
            DetailedUpdateInfo result = GetErrorResult(this.checkData.FailedCheckDate, infoFileUri, this.updateClient.ApplicationName);
            Logger.WriteError(result.ErrorMessage);
            return result;
        }

        /// <summary>
        /// Message grows by age of the first failure: same day gives the first message, 1 to 9 days
        /// the in-between message, 10 or more days the final, critical one. For example, failing
        /// since the 1st, on the 11th the final message applies.
        /// </summary>
        private static DetailedUpdateInfo GetErrorResult(DateTime failedCheckDate, Uri updateUri, string applicationName)
        {
            // If there was no previous failed check date, don't show a message
            if (failedCheckDate == DateTime.MinValue)
            {
                // DateTime.MinValue means no failure was recorded, so a plain error without text
                // is returned.
                return DetailedUpdateInfo.Error;
            }

            // Otherwise, show a message about the failure
            string message = null;
            // Only scheme and host are shown to the user, so paths and any embedded credentials
            // stay out of the message.
            var baseUri = new UriBuilder(updateUri.Scheme, updateUri.Host).Uri;
            var isMaxFailures = false;
            if (failedCheckDate.Date == DateTime.Today)
            {
                // First message
                message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateCheckErrorFirstDay, applicationName, baseUri);
            }
            else if (failedCheckDate.Date.AddDays(10D) <= DateTime.Today)
            {
                // Last message
                isMaxFailures = true;
                message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateCheckErrorFinal, applicationName, failedCheckDate.ToShortDateString(), baseUri);
            }
            else
            {
                // In-between messages
                message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateCheckErrorSubsequentDays, applicationName, failedCheckDate.ToShortDateString(), baseUri, failedCheckDate.AddDays(10D).ToShortDateString());
            }

            // If this is the final days of error messages, return a critical error type
            var result = isMaxFailures ? DetailedUpdateInfo.CriticalError : DetailedUpdateInfo.Error;
            result.ErrorMessage = message;
            return result;
        }

        private bool ValidateHttpUri(Uri uri)
        {
            // The update url's host name must be within certain approved domains.
            foreach (string expectedDomain in expectedUrlHostDomains)
            {
                // The dot prefix means "evilplanning-updates.example" does not match, while
                // "eu.planning-updates.example" does.
                if (uri.Host.Equals(expectedDomain, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + expectedDomain, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            foreach (string expectedDomain in expectedUrlHostDomainsInternal)
            {
                if (uri.Host.Equals(expectedDomain, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + expectedDomain, StringComparison.OrdinalIgnoreCase))
                {
                    // Only an internal host sets this flag, which allows URL credentials to be
                    // sent.
                    this.isInternalUpdateDomain = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if user wants to apply an update now, postpones the update, or cancels the update. If the user
        /// chooses to update now, the install process is started, but the actual install process will not be complete until
        /// the product application closes, causing the client to call <see cref="IUpdateClient.CloseApplication"/>.
        /// </summary>
        /// <param name="startApplicationPath">The path to the executable to be restarted after installing the update, if any.</param>
        /// <param name="startApplicationParameters">The parameters to take when restarting the restart application, if any.</param>
        /// <param name="suppressPrompts">If <c>true</c>, update without any prompts.</param>
        /// <returns>A result indicating whether an update was installed, the update was postponed, or the update was
        /// canceled.</returns>
        public ProductUpdateResult TryInstallUpdate(string startApplicationPath, string[] startApplicationParameters, bool suppressPrompts)
        {
            // Execute check for update if necessary
            if (this.updateDefinition == null)
            {
                // The skipped-check result does not assign updateDetail, so it can still be null
                // after this call when no earlier check succeeded here.
                this.CheckForDetailedUpdate();
            }

            // Handle the result of the check for update
            if (this.updateDetail == null || this.updateDetail.UpdateCheckResult != ProductUpdateCheckResult.UpdateAvailable)
            {
                return ProductUpdateResult.None;
            }

            // Let the user know an update is available

            // If this is the first offer, clear out any check data
            if (this.updateDetail.IsFirstOffer)
            {
                // On a first offer earlier postponement data is discarded, so postponement state
                // from an older version does not carry over.
                this.checkData = UpdateCheckInfo.Empty;
            }

            this.checkData.Version = this.updateDetail.Version;
            this.checkData.AvailableUpdateReleaseDate = this.updateDetail.ReleaseDate;

            // Suppressed prompts always install, even when the user could not otherwise continue.
            UpdateMessageResult userResult = suppressPrompts ? UpdateMessageResult.InstallNow : this.ShowUpdateMessage(this.updateDetail);

            // Check if this is a postponement and we haven't cached the check date yet
            if (userResult == UpdateMessageResult.Postpone && !this.updateDetail.HasBeenPostponed)
            {
                this.checkData.DatePostponed = DateTime.Now;
                this.checkData.HasBeenPostponed = true;
                this.checkData.LastCheckDate = DateTime.Now;
            }

            ProductUpdateResult result = ProductUpdateResult.None;
            switch (userResult)
            {
                case UpdateMessageResult.Postpone:
                    result = ProductUpdateResult.Postponed;
                    break;

                case UpdateMessageResult.CancelUpdate:
                    result = ProductUpdateResult.Canceled;
                    break;

                case UpdateMessageResult.InstallNow:
                    var cancelToken = new SimpleCancellationToken();
                    this.updateClient.BeforeClose(cancelToken);

                    // A minimum last check date forces a new check after restart, whether the
                    // install proceeds or the client cancels it.
                    this.checkData.LastCheckDate = DateTime.MinValue; // We need to recheck after the next restart
                    // The client's BeforeClose can veto the install through the token; a
                    // non-mandatory update is then treated as postponed.
                    if (cancelToken.IsCanceled)
                    {
                        // The client application cancelled the update for some reason.
                        result = ProductUpdateResult.Canceled;

                        // If it wasn't mandatory, then mark it as postponed so this message doesn't show again.
                        if (!this.updateDetail.IsMandatory && !this.checkData.HasBeenPostponed)
                        {
                            this.checkData.DatePostponed = DateTime.Now;
                            this.checkData.HasBeenPostponed = true;
                        }
                    }
                    break;
            }

            // Check data is saved before the updater starts, because the application closes right
            // after.
            this.updateClient.SaveUpdateData(this.checkData.ToByteArray());

            // Only an InstallNow that was not cancelled reaches StartUpdater.
            if (result != ProductUpdateResult.None)
            {
                return result;
            }

            // The app is about to close, so copy the updater to a temp directory
            // and kick off the updater!
            this.StartUpdater(this.CreateParameters(startApplicationPath, startApplicationParameters));

            // We can't return anything from this point on, because this app
            // should be shutting down any execution and handing off control to the updater.
            return ProductUpdateResult.Updating;
        }

        /// <summary>
        /// Determines if user wants to apply an update now, postpones the update, or cancels the update. If the user
        /// chooses to update now, the install process is started, but the actual install process will not be complete until
        /// the product application closes, causing the client to call <see cref="IUpdateClient.CloseApplication"/>.
        /// </summary>
        /// <returns>A result indicating whether an update was installed, the update was postponed, or the update was
        /// canceled.</returns>
        public ProductUpdateResult TryInstallUpdate()
        {
            return this.TryInstallUpdate(null, null, false);
        }

        /// <summary>
        /// Determines if user wants to apply an update now, postpones the update, or cancels the update. If the user
        /// chooses to update now, the install process is started, but the actual install process will not be complete until
        /// the product application closes, causing the client to call <see cref="IUpdateClient.CloseApplication"/>.
        /// </summary>
        /// <param name="startApplicationPath">The path to the executable to be restarted after installing the update, if any.</param>
        /// <param name="startApplicationParameters">The parameters to take when restarting the restart application, if any.</param>
        /// <returns>A result indicating whether an update was installed, the update was postponed, or the update was
        /// canceled.</returns>
        public ProductUpdateResult TryInstallUpdate(string startApplicationPath, string[] startApplicationParameters)
        {
            return this.TryInstallUpdate(startApplicationPath, startApplicationParameters, false);
        }

        // Show the message related to the result of the update check
        private UpdateMessageResult ShowUpdateMessage(DetailedUpdateInfo updateDetail)
        {
            string message = null;
            var overrideMessageSegment = this.updateClient.CustomUpdateMessageSegment ?? string.Empty;

            // The user can perform updates unless this is a machine installation and the user isn't an admin
            bool canContinue = !this.updateClient.IsMachineInstallation
                || (this.updateClient.IsMachineInstallation && this.updateClient.IsUserAdmin());

            // If the user is not in the role that can perform updates...
            if (canContinue == false)
            {
                if (updateDetail.IsMandatory)
                {
                    message = string.Format(CultureInfo.CurrentCulture, Strings.MachineUpdateAvailableNonAdminMandatoryInstall, this.updateClient.ApplicationName);
                }
                else if (updateDetail.WillBeMandatorySoon)
                {
                    message = string.Format(CultureInfo.CurrentCulture, Strings.MachineUpdateAvailableNonAdminMandatoryInstallSoon, updateDetail.MandatoryInstallationDate.ToShortDateString(), this.updateClient.ApplicationName);
                }
                else
                {
                    // Not mandatory, so allow a quiet postponement, so a machine admin can then install the update
                    return UpdateMessageResult.Postpone;
                }
            }
            else if (updateDetail.IsFirstOffer)
            {
                if (updateDetail.IsMandatory)
                {
                    // First offer has been encountered, but install is mandatory, so show mandatory install message.
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOfferMandatoryInstall, overrideMessageSegment);
                }
                else if (updateDetail.WillBeMandatorySoon)
                {
                    // First offer has been encountered, but install will soon be mandatory, so show message about that.
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOfferMandatoryInstallSoon, updateDetail.MandatoryInstallationDate.ToShortDateString(),overrideMessageSegment);
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOffer, overrideMessageSegment);
                }
            }
            // Handle messages for users that have postponed AND users that aren't first-time-offer users
            else if (updateDetail.HasBeenPostponed
                || (!updateDetail.IsFirstOffer && !updateDetail.HasBeenPostponed))
            {
                if (updateDetail.IsMandatory)
                {
                    // Update has been postponed, but is mandatory, so show mandatory install message stating that update has been delayed.
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableMandatoryInstallPreviousPostponement, overrideMessageSegment);
                }
                else if (updateDetail.WillBeMandatorySoon)
                {
                    // Update is not yet mandatory, but will be mandatory on a certain date, so
                    // post a message about the upcoming install date.
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableMandatoryInstallSoon, updateDetail.MandatoryInstallationDate.ToShortDateString(), overrideMessageSegment);
                }
                else
                {
                    // This is a subsequent reminder about available update.
                    message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableSubsequentOffer, this.updateClient.CustomUpdateMessageSegment);
                }
            }
            else if (updateDetail.IsMandatory)
            {
                message = string.Format(CultureInfo.CurrentCulture, Strings.UpdateAvailableFirstOfferMandatoryInstall, overrideMessageSegment);
            }

            UpdateMessageResult userResult = UpdateMessageResult.Postpone;
            // Mandatory updates and blocked users only see a message; there is no choice to
            // postpone.
            if (canContinue && !updateDetail.IsMandatory)
            {
                // Ask the user if they want to install now or postpone
                userResult = this.updateClient.DisplayYesNoMessage(message)
                                 ? UpdateMessageResult.InstallNow
                                 : UpdateMessageResult.Postpone;

                // If there's an installation choice and the update may require restart, ask if still want to continue...
                if (updateDetail.MayRequireRestart && userResult == UpdateMessageResult.InstallNow)
                {
                    // A No on the restart confirmation turns the install into a postponement, not
                    // a cancellation.
                    userResult = this.updateClient.DisplayYesNoMessage(Strings.UpdateMayRequireRestartConfirmation)
                                 ? UpdateMessageResult.InstallNow
                                 : UpdateMessageResult.Postpone;
                }
            }
            else
            {
                this.updateClient.DisplayMessage(message);
                // A non-admin on a machine installation gets CancelUpdate, so no install is
                // attempted.
                userResult = canContinue ? UpdateMessageResult.InstallNow : UpdateMessageResult.CancelUpdate; // Always InstallNow for mandatory update when the user can update
            }

            return userResult;
        }

        private UpdateCheckInfo GetCheckData()
        {
            UpdateCheckInfo result;
            var checkData = this.updateClient.GetUpdateData();
            // A null store value means no prior checks, so an empty record is used.
            if (checkData != null)
            {
                try
                {
                    result = UpdateCheckInfo.FromByteArray(checkData);
                }
                catch (Exception ex) when (!ex.IsCriticalException())
                {
                    Logger.WriteInformation("An error occurred reading {0}. A new copy will be used. Details: {1}", "UpdateCheckInfo", ex.ToString());

                    // This is expected behavior due to prior serialization issues if the input buffer was bad.
                    if (ex is InvalidDataException)
                    {
                        // Only InvalidDataException clears the stored bytes; other read errors
                        // keep the stored data and use an empty record for this session.
                        this.updateClient.ClearUpdateData();
                    }

                    result = UpdateCheckInfo.Empty;
                }
            }
            else
            {
                return UpdateCheckInfo.Empty;
            }

            return result;
        }

        private UpdateParameters CreateParameters(string startApplicationPath, string[] startApplicationParameters)
        {
            var parameters = new UpdateParameters();
            parameters.ApplicationName = this.updateClient.ApplicationName;

            // Package path is relative to the update location, chosen by installation scope.
            var relativeUriPath = this.updateClient.IsMachineInstallation ? this.updateDefinition.MachinePackageRelativeLocation : this.updateDefinition.UserPackageRelativeLocation;
            parameters.InstallationUrl = new Uri(this.updateLocation, new Uri(relativeUriPath, UriKind.Relative));
            parameters.AssemblyFolderPath = Path.GetDirectoryName(new Uri(this.GetType().Assembly.CodeBase).LocalPath);
            if (!String.IsNullOrEmpty(startApplicationPath))
            {
                parameters.LaunchApplicationPath = startApplicationPath;
                if (startApplicationParameters != null && startApplicationParameters.Length > 0)
                {
                    parameters.SetLaunchApplicationParameters(startApplicationParameters);
                }
            }

            return parameters;
        }

        private void StartUpdater(UpdateParameters parameters)
        {
            var updateLauncherExePath = new Uri(typeof(UpdateLauncher.Program).Assembly.CodeBase).LocalPath;

            // A fresh GUID folder per run keeps the launcher outside the install folder, which the
            // update may overwrite while it runs.
            var updaterTempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(updaterTempDirectory);

            // The temp directory has just these files:
            // The update launcher executable
            // The configuration for that exe
            // The update library's file, since it contains the type defining the update parameters
            // The logger's library so we can log an error there if the launcher fails in the new directory for some reason
            foreach (var filename in new[]
            {
                updateLauncherExePath,
                updateLauncherExePath + ".config",
                new Uri(typeof(UpdateParameters).Assembly.CodeBase).LocalPath,
                new Uri(typeof(Logger).Assembly.CodeBase).LocalPath
            })
            {
                // These four files are all the launcher needs to run on its own from the temp
                // folder.
                File.Copy(filename, Path.Combine(updaterTempDirectory, Path.GetFileName(filename)), overwrite: true);
            }

            // Split up all of the command line params and hand them as the arguments
            var updateParametersText = String.Join(" ", parameters.ToArray());

            // Start the update launcher without showing a console window.
            var updaterProcessInfo = new System.Diagnostics.ProcessStartInfo
            {
                Arguments = updateParametersText,
                FileName = Path.Combine(updaterTempDirectory, Path.GetFileName(updateLauncherExePath)),
                UseShellExecute = false,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };

            // Only the process handle is disposed; the launcher keeps running.
            using (var updateProcess = System.Diagnostics.Process.Start(updaterProcessInfo))
            {
                // Nothing to do -- okay to dispose the process object
            }

            // Now that the update processes are all initialized, ask the client app to close gracefully
            this.updateClient.CloseApplication();
        }

        private enum UpdateMessageResult
        {
            InstallNow,
            Postpone,
            CancelUpdate,
        }
    }
}
