/*
 * Runs a caller-supplied asynchronous action against a data adapter, first obtaining and
 * validating credentials when they are needed, and retrying after authentication, authorization,
 * connection and session-timeout failures. All Execute overloads lead into one retry loop. On each
 * pass the loop rereads the connection info and adapter and, while holding the lock for the
 * operation token, prompts for and validates credentials. After every pass
 * CheckOnAfterAuthentication stores, clears or announces the credential. A shared
 * RequiresValidation flag starts true and is set true again on logout, so the next call
 * revalidates even for an adapter that reports it needs no credentials. The logout handler is
 * attached on the first Execute and detached by CleanUp.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    using DataAdapterType = ElvaVio.Reporting.DataAdapter.DataAdapter;

    /// <summary>
    /// Callers can share one DataAdapterOperationToken across several Execute calls so that they
    /// coordinate credential prompting and learn of each other's cancellation or failure.
    /// </summary>
    public class DataAdapterActionExecuter : IDataAdapterActionExecuter
    {
        /// <summary>
        /// Caps the passes of the retry loop. The counter is compared before it is incremented, so
        /// passes one to fifty run and the fifty-first breaks out, returning default(TResult).
        /// </summary>
        private const int CredentialValidationRetryLimit = 50;

        /// <summary>
        /// Looked up by operation token around credential acquisition in Execute, and released in
        /// its finally block whenever lockObtained was set.
        /// </summary>
        private readonly KeyedAsyncLock<DataAdapterOperationToken> operationLocks =
            new KeyedAsyncLock<DataAdapterOperationToken>();

        private readonly ICredentialProvider credentialProvider;

        private readonly IAuthenticationStatusProvider authenticationStatusProvider;

        /// <summary>
        /// When false, each handled authorization, authentication, connection and session-timeout
        /// exception is rethrown instead of being retried.
        /// </summary>
        private readonly bool retryAfterCredentialValidationError;

        private readonly IPersistedCredentialStore credentialStore;

        private readonly IDataAdapterMessageClient messageClient;

        /// <summary>
        /// Serializes SubscribeToEvents so that concurrent first calls attach the logout handler
        /// only once.
        /// </summary>
        private readonly AsyncLock eventLock = new AsyncLock();

        private bool eventsHooked;

        /// <summary>
        /// Backed by an int so Interlocked can read and write it atomically from concurrent calls.
        /// CompareExchange with 1 and 1 only replaces 1 by 1, so it reads the value without
        /// changing it.
        /// </summary>
        private bool RequiresValidation
        {
            get
            {
                return Interlocked.CompareExchange(ref requiresValidation, 1, 1) == 1;
            }

            set
            {
                Interlocked.Exchange(ref requiresValidation, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Starts at 1 so the first Execute validates credentials even when the adapter reports
        /// that it needs none.
        /// </summary>
        private int requiresValidation = 1;

        /// <summary>
        /// Raised with false when the credential prompt is cancelled or when an authentication or
        /// authorization failure is rethrown. Raised with the validation outcome after a newly
        /// obtained credential is validated, unless the same user was simply revalidated.
        /// </summary>
        public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        /// <summary>
        /// Retries after credential and connection errors by default.
        /// </summary>
        public DataAdapterActionExecuter(
            ICredentialProvider credentialProvider,
            IPersistedCredentialStore credentialStore,
            IDataAdapterMessageClient messageClient,
            IAuthenticationStatusProvider authenticationStatusProvider)
            : this(credentialProvider, credentialStore, messageClient, authenticationStatusProvider, true)
        {
        }

        public DataAdapterActionExecuter(
            ICredentialProvider credentialProvider,
            IPersistedCredentialStore credentialStore,
            IDataAdapterMessageClient messageClient,
            IAuthenticationStatusProvider authenticationStatusProvider,
            bool retryAfterCredentialValidationError)
        {
            this.credentialProvider = Throw.IfNull(credentialProvider, "credentialProvider");
            this.credentialStore = Throw.IfNull(credentialStore, "credentialStore");
            this.messageClient = Throw.IfNull(messageClient, "messageClient");
            this.authenticationStatusProvider = Throw.IfNull(authenticationStatusProvider, "authenticationStatusProvider");
            this.retryAfterCredentialValidationError = retryAfterCredentialValidationError;
        }

        public async Task<TResult> Execute<TResult>(
            Func<DataAdapterActionArguments, Task<TResult>> action,
            IDataAdapterAccessor adapterAccessor,
            int adapterId,
            ConnectionInfo connectionInfo)
        {
            return await Execute(action, adapterAccessor, adapterId, connectionInfo, false).ConfigureAwait(false);
        }

        public async Task<TResult> Execute<TResult>(
            Func<DataAdapterActionArguments, Task<TResult>> action,
            IDataAdapterAccessor adapterAccessor,
            int adapterId,
            ConnectionInfo connectionInfo,
            bool onlyHandleLoginExceptions)
        {
            return await Execute(action, adapterAccessor, adapterId, connectionInfo, onlyHandleLoginExceptions, null)
                               .ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the fixed connection info in a provider that always returns it, so the reread
        /// after the credential prompt never sees a change.
        /// </summary>
        public async Task<TResult> Execute<TResult>(
            Func<DataAdapterActionArguments, Task<TResult>> action,
            IDataAdapterAccessor adapterAccessor,
            int adapterId,
            ConnectionInfo connectionInfo,
            bool onlyHandleLoginExceptions,
            DataAdapterOperationToken operationToken)
        {
            return
                await
                Execute(action, adapterAccessor, adapterId, new ConnectionInfoProvider(connectionInfo), onlyHandleLoginExceptions, operationToken)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the action's result on success. It returns default(TResult) when the credential
        /// prompt is cancelled, the token was already cancelled or flagged, the retry limit is hit,
        /// the operation is cancelled, a connection error is not retryable, or a non-login
        /// DataAdapterException is reported to the user.
        /// </summary>
        public async Task<TResult> Execute<TResult>(
            Func<DataAdapterActionArguments, Task<TResult>> action,
            IDataAdapterAccessor adapterAccessor,
            int adapterId,
            IConnectionInfoProvider connectionInfoProvider,
            bool onlyHandleLoginExceptions,
            DataAdapterOperationToken operationToken)
        {
            Throw.IfNull(action, "action");
            Throw.IfNull(adapterAccessor, "adapterAccessor");
            // Zero is accepted; only negative ids are rejected.
            Throw.IfNegative(adapterId, "adapterId");
            Throw.IfNull(connectionInfoProvider, "connectionInfoProvider");

            // Called on every Execute, but only the first call attaches the handler.
            await SubscribeToEvents().ConfigureAwait(false);

            // A token created here is referenced by no other call, so no other caller shares its
            // lock or flags.
            if (operationToken == null)
            {
                operationToken = new DataAdapterOperationToken();
            }

            var stopRetry = false;
            var authenticationException = false;
            var credentialValidationRetryCount = 0;
            // Set after a failed validation or an authentication or authorization failure, so the
            // next prompt asks for new credentials.
            var requireNewCredentials = false;
            // Holds the adapter's credential after an authentication or authorization failure.
            // While it is non-null, the prompt is told to prevent a login change, and a credential
            // for a different user is refused.
            ICredential existingCredential = null;

            while (!stopRetry)
            {
                // Reread on every pass so that any change to the connection is picked up before
                // the adapter is fetched.
                var connectionInfo = connectionInfoProvider.GetConnectionInfo();

                var dataAdapter = adapterAccessor.GetAdapter(adapterId, connectionInfo, false);

                CredentialResult credentialResult = null;

                // Fast path: if the adapter needs no credentials and nothing has forced
                // validation, no lock is taken and no prompt is shown.
                var validCredential = !dataAdapter.RequiresCredentials() && !RequiresValidation;

                // These three flags feed the finally block, which decides from them whether to
                // store, clear or announce credentials and whether to release the lock.
                bool credentialValidated = false;
                bool credentialsRevalidated = false;
                bool lockObtained = false;

                try
                {
                    // Limit the number of attempts as an extra safeguard.
                    if (credentialValidationRetryCount++ == CredentialValidationRetryLimit)
                    {
                        break;
                    }

                    if (!validCredential)
                    {
                        // lockObtained is set straight after ObtainLock, so the finally block
                        // releases the lock even if LockAsync or a later step throws.
                        var asyncLock = operationLocks.ObtainLock(operationToken);
                        lockObtained = true;

                        using (
                            await
                            asyncLock.LockAsync().ConfigureAwait(false))
                        {
                            // Checked again after waiting, because a caller that held the lock may
                            // have cleared RequiresValidation in the meantime.
                            validCredential = !dataAdapter.RequiresCredentials() && !RequiresValidation;

                            if (!validCredential)
                            {
                                // Once a caller sharing this token has cancelled the prompt or hit
                                // a rethrown data adapter exception, callers still waiting give up
                                // quietly instead of prompting again.
                                if (operationToken.Canceled || operationToken.ExceptionThrown)
                                {
                                    return default(TResult);
                                }

                                // preventLoginChange is true once an earlier pass saved the
                                // adapter's credential after a failure; requireNewCredentials is
                                // true after a failed validation or an authentication or
                                // authorization failure.
                                credentialResult = await GetClientCredential(adapterId, connectionInfo, operationToken, existingCredential != null, requireNewCredentials)
                                    .ConfigureAwait(false);

                                // In case the connection was changed in a dialog, update the connection info
                                connectionInfo = connectionInfoProvider.GetConnectionInfo();

                                // in case the dataAdapter changed after we got credentials
                                if (!dataAdapter.IsConnectionCompatible(connectionInfo))
                                {
                                    // Falls back to the original adapter id when the connection
                                    // info names none.
                                    dataAdapter = adapterAccessor
                                        .GetAdapter(connectionInfo.DataAdapterId ?? adapterId, connectionInfo, false);
                                }

                                // GetClientCredential sets Canceled when the provider returns no
                                // credential. The break still runs the finally block, which clears
                                // the stored and adapter credentials because nothing was
                                // validated, and Execute then returns default.
                                if (operationToken.Canceled)
                                {
                                    validCredential = false;
                                    credentialResult = null;
                                    CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
                                    break;
                                }

                                // After a failure, a credential for another user is refused with a
                                // message, and the loop prompts again with the login change still
                                // prevented. Each refusal counts toward the retry limit.
                                if (existingCredential != null && !credentialResult.Credential.UserEquals(existingCredential))
                                {
                                    validCredential = false;
                                    credentialResult = null;
                                    await
                                        messageClient.HandleMessage(Strings.DataAdapterPreventUserSwitchingMessage).ConfigureAwait(false);
                                    continue;
                                }

                                // If validation fails, credentialResult is nulled before continue,
                                // so the finally block clears the stored credentials instead of
                                // saving the rejected one.
                                validCredential = await ValidateCredential(dataAdapter, credentialResult)
                                    .ConfigureAwait(false);
                                credentialValidated = true;

                                if (!validCredential)
                                {
                                    requireNewCredentials = true;
                                    credentialResult = null;
                                    continue;
                                }

                                // Cleared for every caller, so later calls whose adapters need no
                                // credentials take the fast path.
                                RequiresValidation = false;

                                // Same user as before the failure: the credential is still stored,
                                // but CredentialsUpdated is not raised again.
                                if (existingCredential != null && credentialResult.Credential.UserEquals(existingCredential))
                                {
                                    credentialsRevalidated = true;
                                }
                            }
                        }
                    }

                    var result =
                        await action.Invoke(new DataAdapterActionArguments(dataAdapter, dataAdapter.Credential))
                            .ConfigureAwait(false);

                    // A success clears the flag, so callers waiting on the same token are not
                    // turned away.
                    operationToken.ExceptionThrown = false;
                    stopRetry = true;
                    return result;
                }
                catch (AuthorizationException e)
                {
                    // Reports the error, forces revalidation for all callers, and keeps the
                    // current credential so that the next prompt stays on the same user.
                    Logger.LogException(e);
                    await messageClient.HandleErrorMessage(e.Message).ConfigureAwait(false);
                    validCredential = false;
                    RequiresValidation = true;
                    requireNewCredentials = true;
                    if (!retryAfterCredentialValidationError)
                    {
                        authenticationException = true;
                        throw;
                    }
                    existingCredential = dataAdapter.Credential;
                }
                catch (ConnectionException e)
                {
                    // Retries only when the exception says so; otherwise the loop ends and default
                    // is returned. The credential state is left untouched.
                    Logger.LogException(e);
                    await messageClient.HandleErrorMessage(e.Message).ConfigureAwait(false);
                    stopRetry = !e.ShouldRetry;
                    if (!retryAfterCredentialValidationError)
                    {
                        throw;
                    }
                }
                catch (AuthenticationException)
                {
                    // Handled like an authorization failure, except that no message is shown to
                    // the user.
                    Logger.WriteVerbose("An authentication exception has occurred.");
                    validCredential = false;
                    RequiresValidation = true;
                    requireNewCredentials = true;
                    if (!retryAfterCredentialValidationError)
                    {
                        authenticationException = true;
                        throw;
                    }
                    existingCredential = dataAdapter.Credential;
                }
                catch (SessionTimeoutException)
                {
                    // Retried as is, without forcing new credentials.
                    Logger.WriteVerbose("A session timeout exception has occurred.");
                    if (!retryAfterCredentialValidationError)
                    {
                        throw;
                    }
                }
                catch (DataAdapterException e) when (e.InnerException is OperationCanceledException)
                {
                    // Must come before the general DataAdapterException catch, because catch
                    // clauses are tried in order; a cancellation wrapped in a data adapter
                    // exception ends the loop quietly.
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (DataAdapterException e)
                {
                    // Logged and rethrown whatever the value of onlyHandleLoginExceptions.
                    if (e is ElementsVersionException)
                    {
                        Logger.LogException(e);
                        throw;
                    }

                    // Other data adapter errors are shown to the user and end the loop with
                    // default, unless the caller only wants login errors handled.
                    if (!onlyHandleLoginExceptions)
                    {
                        Logger.LogException(e);
                        await messageClient.HandleErrorMessage(e.Message).ConfigureAwait(false);
                        break;
                    }

                    // Flags the token so that callers waiting on it return default instead of
                    // prompting.
                    operationToken.ExceptionThrown = true;
                    throw;
                }
                finally
                {
                    if (lockObtained)
                    {
                        operationLocks.ReleaseLock(operationToken);
                    }

                    // Runs on every exit from a pass (success, continue, break or throw), so
                    // credential bookkeeping always matches what happened in that pass.
                    CheckOnAfterAuthentication(
                        dataAdapter,
                        credentialValidated,
                        credentialResult,
                        validCredential,
                        authenticationException,
                        credentialsRevalidated);
                }
                credentialResult = null;
            }
            // Reached after a break or when a connection error stops retrying.
            return default(TResult);
        }

        /// <summary>
        /// Detaches the logout handler; the next Execute attaches it again.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeFromEvents();
        }

        private async Task SubscribeToEvents()
        {
            using (await eventLock.LockAsync().ConfigureAwait(false))
            {
                if (eventsHooked)
                {
                    return;
                }

                authenticationStatusProvider.AuthenticationStatusChanged += AuthenticationStatusChanged;
                eventsHooked = true;
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (!eventsHooked)
            {
                return;
            }

            authenticationStatusProvider.AuthenticationStatusChanged -= AuthenticationStatusChanged;
            eventsHooked = false;
        }

        /// <summary>
        /// Only a logout forces revalidation; a login leaves the flag alone, so the next call still
        /// validates.
        /// </summary>
        private void AuthenticationStatusChanged(object sender, AuthenticationStatusChangedEventArgs e)
        {
            if (!e.IsLoggedIn)
            {
                RequiresValidation = true;
            }
        }

        /// <summary>
        /// Stores a freshly validated credential, or on failure clears both the store and the
        /// adapter. For example, if the action throws after validation succeeded, credentialResult
        /// is still set, so the credential is stored. If validation failed, credentialResult is
        /// null and validCredential is false, so the credentials are cleared. On the fast path
        /// (valid and not validated) nothing happens.
        /// </summary>
        private void CheckOnAfterAuthentication(
            DataAdapterType dataAdapter,
            bool credentialValidated,
            CredentialResult credentialResult,
            bool validCredential,
            bool authenticationException,
            bool credentialsRevalidated)
        {
            // If the credential was validated and it's a fresh credential (prompt or cached),
            // then store it now that we know it works.
            if (credentialValidated && credentialResult != null)
            {
                credentialStore.SetCredential(credentialResult.Credential);
                if (!credentialsRevalidated)
                {
                    CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(validCredential));
                }
            }
            else if (!validCredential)
            {
                credentialStore.Clear();
                dataAdapter.ClearCredentials();
                if (authenticationException)
                {
                    CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
                }
            }
        }

        /// <summary>
        /// Returns false without a message when the adapter or the credential result is null.
        /// </summary>
        private async Task<bool> ValidateCredential(DataAdapterType dataAdapter, CredentialResult credentialResult)
        {
            if (dataAdapter == null)
            {
                return false;
            }

            if (credentialResult == null)
            {
                return false;
            }

            var isValid = await dataAdapter.ValidateCredentialAsync(credentialResult.Credential).ConfigureAwait(false);

            // Only credentials that did not come from the persistent store trigger the failure
            // message, so a stale saved credential fails without one.
            if (!isValid && !credentialResult.FromPersistentStore)
            {
                await
                    messageClient.HandleErrorMessage(
                        string.Format(CultureInfo.CurrentCulture, Strings.AuthenticationFailedError))
                        .ConfigureAwait(false);
            }

            return isValid;
        }

        /// <summary>
        /// A null result or a null credential marks the token cancelled and returns null; Execute
        /// sees the flag and stops.
        /// </summary>
        private async Task<CredentialResult> GetClientCredential(
            int adapterId, ConnectionInfo connectionInfo, DataAdapterOperationToken operationToken, bool preventLoginChange, bool requireNewCredentials)
        {
            var result = await credentialProvider.GetCredentialAsync(adapterId, connectionInfo, preventLoginChange, requireNewCredentials).ConfigureAwait(false);
            if (result?.Credential == null)
            {
                operationToken.Canceled = true;
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns the same connection info on every call.
        /// </summary>
        private class ConnectionInfoProvider : IConnectionInfoProvider
        {
            private readonly ConnectionInfo connectionInfo;

            public ConnectionInfoProvider(ConnectionInfo connectionInfo)
            {
                this.connectionInfo = Throw.IfNull(connectionInfo, "connectionInfo");
            }

            public ConnectionInfo GetConnectionInfo()
            {
                return connectionInfo;
            }
        }
    }
}
