/*
 * Periodically sends a keep-alive ("tickle") request to the planning server for each adaptive
 * worksheet. Start creates one shared instance and starts a System.Threading.Timer, and each tick
 * runs KeepAlive on a thread-pool thread. For each sheet, KeepAlive briefly takes the sheet's
 * gridLock to copy its identifiers into a TickleRequest. It then releases the lock and submits the
 * request outside it. Network failures are reported through the KeepAliveWebException event, and a
 * null credential stops the timer from within the tick.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Planning.Client.ExcelPlanning;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace ElvaVio.Planning.ExcelAddIn
{
    internal sealed class SheetKeepAliveManager : IDisposable
    {
        private readonly IHttpClientFactory httpClientFactory = new HttpClientFactory();
        /// <summary>
        /// 100 seconds in milliseconds (100000), passed as the per-request timeout to Submit.
        /// </summary>
        private readonly int tickleRequestTimeout = (int)TimeSpan.FromSeconds(100).TotalMilliseconds;

        /// <summary>
        /// Initialised with an empty delegate so the event can be raised without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler KeepAliveWebException = delegate { };

        private bool isRunning;
        private readonly ThisAddIn thisAddIn;
        /// <summary>
        /// Set by the first Start call and kept after Stop, so a later Start restarts the same
        /// instance with the same ThisAddIn.
        /// </summary>
        private static SheetKeepAliveManager instance;
        private Timer timer;

        public static SheetKeepAliveManager Instance => instance;

        /// <summary>
        /// The thisAddin argument is used only on the first call; later calls reuse the existing
        /// instance and only start its timer if it is not already running.
        /// </summary>
        public static void Start(ThisAddIn thisAddin)
        {
            if (instance == null)
            {
                instance = new SheetKeepAliveManager(thisAddin);
            }

            instance.StartTimer();
        }

        public static void Stop()
        {
            instance?.StopTimer();
        }

        /// <summary>
        /// Releases the timer without clearing isRunning or the shared instance.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private SheetKeepAliveManager(ThisAddIn thisAddIn)
        {
            this.thisAddIn = thisAddIn;
        }

        private void StartTimer()
        {
            if (isRunning)
            {
                return;
            }

            int interval;
            // The setting is in seconds; a missing or non-numeric value falls back to 175.
            if (!int.TryParse(ConfigurationManager.AppSettings["KeepAliveThreadIntervalSeconds"], out interval))
            {
                interval = 175;
                Logger.WriteVerbose("Cannot parse App.Config.KeepAliveThreadIntervalSeconds. Defaulting to {0}ms keep-alive/tickle interval", interval);
            }

            // A due time of 0 fires the first tick at once; the period is converted to
            // milliseconds, so the default 175 becomes 175000.
            timer = new Timer(KeepAlive, null, 000, interval * 1000);
            isRunning = true;
        }

        /// <summary>
        /// Called from Stop and from inside KeepAlive when the credential is gone; the isRunning
        /// check makes repeated calls do nothing.
        /// </summary>
        private void StopTimer()
        {
            if (!isRunning)
            {
                return;
            }

            // Disables further callbacks before disposing and dropping the timer, so StartTimer
            // can create a fresh one later.
            timer.Change(-1, -1);
            timer.Dispose();
            timer = null;
            isRunning = false;
        }

        private void KeepAlive(object state)
        {
            // Once the planning session is reported as timed out, no requests are sent, but the
            // timer keeps ticking.
            if (PlanningSessionData.Instance.HasSessionTimedOut())
            {
                return;
            }

            foreach (var sheetName in thisAddIn.WorksheetController.AdaptiveSheets)
            {
                var gridLocked = false;
                try
                {
                    // Sheets without account rows are skipped entirely.
                    if (sheetName.Value.accountRows != null)
                    {
                        TickleRequest request = null;
                        try
                        {
                            // If the grid is being resized during session timeout, our operation will noop and
                            // try at the next interval
                            if (Monitor.TryEnter(sheetName.Value.gridLock))
                            {                               
                                // Recorded so the finally blocks release the lock only when
                                // TryEnter succeeded; every continue below still passes through
                                // them.
                                gridLocked = true;

                                if (sheetName.Value.grid == null)
                                {
                                    // Grid not yet initialized; bail
                                    continue;
                                }

                                // Each identifier is parsed with -1 as the failure value. A -1
                                // result, like a missing grid or an empty version id, skips this
                                // sheet until the next tick.
                                var modelSerialId = ParsingHelper.Parse(sheetName.Value.SerialId, -1);
                                if (modelSerialId == -1)
                                {
                                    // Can't parse the current model serial
                                    continue;
                                }
                                // Get the version id to tickle
                                var selectedVersionId = thisAddIn.getVersionIdByName(sheetName.Value.theSelectedVersion);
                                if (string.IsNullOrEmpty(selectedVersionId))
                                {
                                    // Version selection not supported for sheet
                                    continue;
                                }
                                var selectedSheetId = ParsingHelper.Parse(sheetName.Value.theSelectedSheetId, -1);
                                if (selectedSheetId == -1)
                                {
                                    // Can't parse the selected sheet id
                                    continue;
                                }

                                var selectedLevelId = ParsingHelper.Parse(sheetName.Value.SelectedLevelId, -1);
                                if (selectedLevelId == -1)
                                {
                                    // Can't parse the current api log serial level id
                                    continue;
                                }
                               
                                // Built while the lock is held, so all four values come from the
                                // same state of the sheet.
                                request = new TickleRequest(selectedSheetId, selectedVersionId, selectedLevelId, modelSerialId);
                            }
                        }
                        finally
                        {
                            // Releases the lock as soon as the values are captured, so the network
                            // call below does not block grid updates. Resetting the flag keeps the
                            // outer finally from exiting the lock a second time.
                            if (gridLocked)
                            {
                                Monitor.Exit(sheetName.Value.gridLock);
                                gridLocked = false;
                            }
                        }

                        // A null request means the lock was busy or a value was missing, so
                        // nothing is sent for this sheet.
                        if (request != null)
                        {
                            var serverUri = new Uri(thisAddIn.serverURL);
                            var credential = thisAddIn.Credential;
                            // Stopping here also returns, leaving the remaining sheets unvisited
                            // on this tick.
                            if (credential == null)
                            {
                                // User ended their session, stop the last timer
                                Logger.WriteVerbose("Tried to submit a KeepAlive request with null credential, which caused the timer to stop.");
                                this.StopTimer();
                                return; // if creds are null, then we should not continue trying to tickle.
                            }
                            try
                            {
                                // Combines the add-in credential with this sheet's InstanceCode;
                                // the combined credential is disposed right after Submit, whether
                                // or not Submit throws.
                                var credentialWithModelInfo = new ElvaVio.Planning.Client.Credential(credential, new ElvaVio.Planning.Client.InstanceInfo(sheetName.Value.InstanceCode));
                                TickleResponse tickleResponse;
                                try
                                {
                                    tickleResponse = request.Submit(credentialWithModelInfo, false, serverUri, tickleRequestTimeout, httpClientFactory);
                                }
                                finally
                                {
                                    credentialWithModelInfo?.Dispose();
                                }
                                
                                // Check for valid session; Reconnect if the instance timed out
                                if (!tickleResponse.Result)
                                {
                                    // If the model serial has been invalidated because the sheet is from another model, 
                                    // make sure next refresh re-connects to model
                                    sheetName.Value.InvalidateModelSerialId();
                                }
                            }
                            catch (AggregateException ex) when (ex.InnerException is WebException)
                            {
                                // Both handlers raise the same event, covering a WebException
                                // thrown directly or wrapped as the inner exception of an
                                // AggregateException; other exception types are not caught here.
                                KeepAliveWebException(this, EventArgs.Empty);
                            }
                            catch (WebException)
                            {
                                KeepAliveWebException(this, EventArgs.Empty);
                            }
                        }
                    }
                }
                finally
                {
                    // Releases the lock if it is still marked as held when the iteration ends.
                    if (gridLocked) { Monitor.Exit(sheetName.Value.gridLock); }
                }
            }
        }
    }
}
