namespace ElvaVio.OfficeConnect.Windows.UpdateLauncher
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Windows.ProductUpdate;
    using System;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    /// Command window for office connect updates.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Type of the update manager.
        /// </summary>
        private static readonly Type updateManagerType = typeof(UpdateManager);

        /// <summary>
        /// Source for tracker
        /// </summary>
        private static readonly TraceSource source = new TraceSource("ProductTraceSource");

        /// <summary>
        /// Parsed update parameters.
        /// </summary>
        private static UpdateParameters parameters;

        /// <summary>
        /// The default event id.
        /// </summary>
        private const int DefaultEventId = 20;

        /// <summary>
        /// Main method for office connect update command window.
        /// </summary>
        /// <param name="args">Arguments of command window.</param>
        /// <returns>Result of the execution.</returns>
        public static int Main(string[] args)
        {
            try
            {
                try
                {
                    // Initialize parameters.
                    parameters = UpdateParameters.FromArray(args);
                }
                catch (UpdaterArgumentException ex)
                {
                    // We can't localize any exception messages because it may be caused by an invalid culture.
                    Console.WriteLine(ex.ToString());
                    // The parse failure is traced and printed unlocalized, then exit code 1
                    // reports invalid arguments to the caller.
                    LogException(ex);
                    return 1;
                }

                // A null result without an exception is also treated as invalid arguments.
                if (parameters == null)
                {
                    return 1;
                }

                // Stays null unless in quiet mode, so the manager is then constructed with the
                // parameters alone.
                ConsoleProgressReporter progressReporter = null;

                // Interactive runs hide the console; quiet runs keep it so an automated caller can
                // read progress text.
                if (!parameters.QuietMode)
                {
                    // hide the entire console window
                    IntPtr hWnd = NativeMethods.GetConsoleWindow();
                    // GetConsoleWindow returns zero when the process has no console, so there is
                    // nothing to hide.
                    if (hWnd != IntPtr.Zero)
                    {
                        NativeMethods.ShowWindow(hWnd, ShowWindow.Hide);
                    }
                }
                else
                {
                    // Enable in quiet mode so text can be read by automated process
                    progressReporter = new ConsoleProgressReporter();
                }

                // Application domain configuration.
                AppDomainSetup setup = new AppDomainSetup
                {
                    ShadowCopyFiles = "true",
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,

                    // Tell the app domain to run it's stuff in the correct folder that has all of
                    // the dependencies. 
                    ApplicationBase = parameters.AssemblyFolderPath
                };

                // Create the app domain.
                AppDomain domain = AppDomain.CreateDomain("UpdaterDomain", null, setup);

                // Create an instance of the update manager and begin the update process.
                using (var manager = domain.CreateInstanceAndUnwrap(updateManagerType.Assembly.FullName, updateManagerType.FullName, false, System.Reflection.BindingFlags.Default, null, progressReporter != null ? new object[] { parameters, progressReporter } : new object[] { parameters }, null, null) as UpdateManager)
                {
                    // The manager lives in the separate domain; this call runs there through a
                    // proxy, and disposing it at the end of the using block also crosses the
                    // domain boundary.
                    manager.StartUpdate();
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                Console.WriteLine(string.Format(CultureInfo.CurrentCulture, Strings.UnexpectedErrorOccurred, ex.Message));

                // Critical exceptions are rethrown so the process ends abnormally; all other
                // failures are traced and printed, and the method still returns 0.
                if (ex.IsCriticalException())
                {
                    throw;
                }
            }

            // Also reached after a non-critical exception, so 0 does not by itself mean the update
            // succeeded.
            return 0;
        }

        /// <summary>
        /// Logs the exception to the trace listeners.
        /// </summary>
        /// <param name="ex">Exception thrown during the update application.</param>
        private static void LogException(Exception ex)
        {
            // Uses the fixed event id for every logged exception, so entries are told apart only
            // by their text.
            source.TraceEvent(
                TraceEventType.Error,
                DefaultEventId,
                ex.ToString());
        }
    }
}
