/*
 * Queues log messages and writes them to System.Diagnostics Trace from a background thread-pool
 * loop. The public write methods drop any message whose level is above AppTraceLevel. AddToLogInfo
 * stamps each remaining message and appends it to the shared logInfoList under its lock, pulsing
 * the monitor. LoggingThreadCallback, queued by the static constructor, wakes on that pulse or
 * every five seconds, takes out the pending batch and writes it outside the lock. The static
 * constructor reads the app settings once and, when the event source already exists, adds an
 * event-log listener to Trace.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Configuration;
using System.Threading;
using Jalvono.MAX.Common.Resources;


namespace Jalvono.MAX.Common.Utilities
{
	/// <summary>
	/// Displays the value, as well as, human readable exceptions
	/// messages.
	/// </summary>
	public sealed class TraceUtility
	{
        /// <summary>
        /// Pending entries shared between every writer and the logging loop. It is also the monitor
        /// for Wait and PulseAll, so every access must hold its lock.
        /// </summary>
        private static readonly ArrayList logInfoList = new ArrayList();

        /// <summary>
        /// One queued message. IsKey marks Msg as a resource key with format arguments rather than
        /// finished text.
        /// </summary>
        private class LogInfo
        {
            public TraceLevel Level { get; set; }
            public string Msg { get; set; }
            public object[] FormatParams { get; set; }
            public bool IsKey { get; set; }
            /// <summary>
            /// Captured on the caller's thread when the message is queued, so the logged IDs are
            /// the writer's, not the logging loop's.
            /// </summary>
            public int ThreadId { get; set; }
            public int ProcessId { get; set; }
        
            public LogInfo()
            {
                FormatParams = null;
                Level = TraceLevel.Info;
                IsKey = true;
            }
        }
		private TraceUtility()
		{
		}

        const string EventLogSource = "Adaptive Logs";
        /// <summary>
        /// Runs once before first use: it resolves names and settings, then tries to attach an
        /// event-log listener. Any exception is swallowed after removing a listener that was
        /// already added, so logging still reaches any other Trace listeners.
        /// </summary>
        static TraceUtility()
        {
            // Both the event source and the log name fall back to EventLogSource when the app
            // setting is missing or empty.
            string sourceName = GetName("SourceName");
            string logName = GetName("LogName");
            IncludeProcessInfo = GetIncludeProcessInfo();
            AssemblyName = GetAssemblyName("AssemblyName");
            AppTraceLevel = AppConfigReader.GetDefaultTraceLevel();

            EventLogTraceListener eventLogTraceListener = null;
            try
            {
                if (!EventLog.SourceExists(sourceName))
                {
                    // After creating a new source the logging thread is queued and the constructor
                    // returns: no event log listener is added during this run.
                    EventLog.CreateEventSource(sourceName, logName);
                    Console.WriteLine("CreatedEventSource");
                    Console.WriteLine("Exiting, execute the application a second time to use the source.");
                    // The source is created.  Exit the application to allow it to be registered.
                    ThreadPool.QueueUserWorkItem(LoggingThreadCallback);
                    return;
                }

                EventLog appLog = new EventLog(logName, Environment.MachineName, sourceName);
                eventLogTraceListener = new EventLogTraceListener(appLog);
                Trace.Listeners.Add(eventLogTraceListener);

                // Reached only when the source already existed. A missing log gets a first entry;
                // an existing one may have its overflow policy changed.
                if (!EventLog.Exists(logName))
                {
                    Trace.WriteLine("Application Started");
                }
                else
                {
                    // Make sure that the event log can overwrite the events so we don't get an exception from event tracing.
                    if (appLog.OverflowAction != OverflowAction.OverwriteAsNeeded)
                    {
                        appLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                    }
                }
            }
            catch
            {
                if (eventLogTraceListener != null)
                {
                    Trace.Listeners.Remove(eventLogTraceListener);
                }
            }

            // Start Log Thread
            ThreadPool.QueueUserWorkItem(LoggingThreadCallback);
        }

        #region Public Methods

        /// <summary>
        /// Write to log the error message at the default
        /// trace level
        /// </summary>
        /// <param name="message"></param>
		public static void WriteLineError(string message)
		{
            // Plain text, not a resource key: it goes through the three-argument WriteLineIf, so
            // IsKey is false and no lookup or formatting is done.
            WriteLineIf(AppTraceLevel, TraceLevel.Error, message);
		}

        /// <summary>
        /// Write to log the warning message at the default
        /// trace level
        /// </summary>
        /// <param name="message"></param>
        /// <param name="formatParams"></param>
        public static void WriteLineWarning(string message, params object[] formatParams)
        {
            // Treats message as a resource key; the arguments are applied later, when the logging
            // loop calls FormatStringResource.
            WriteLineIf(AppTraceLevel, TraceLevel.Warning, message,
                        formatParams);
        }

        public static void WriteLineWarning(string message)
        {
            WriteLineIf(AppTraceLevel, TraceLevel.Warning, message);
        }

        /// <summary>
        /// Write to log the information message in default
        /// trace level
        /// </summary>
        /// <param name="message"></param>
        public static void WriteLineInfo(string message)
        {
            WriteLineIf(AppTraceLevel, TraceLevel.Info, message);
        }

        /// <summary>
        /// TraceLevel values rise with verbosity (Off 0, Error 1, Warning 2, Info 3, Verbose 4), so
        /// a message passes when its level is at or below serverLevel. Example: a serverLevel of
        /// Warning (2) keeps Error (1) and Warning (2) but drops Info (3).
        /// </summary>
        public static void WriteLineIf(TraceLevel serverLevel, TraceLevel msgLevel, string key, params object[] formatParams)
        {
            if (serverLevel >= msgLevel)
            {
                AddToLogInfo(key, formatParams, true, msgLevel);
            }
        }

        public static void WriteLineIf(TraceLevel serverLevel, TraceLevel msgLevel, string msg)
        {
            if(serverLevel >= msgLevel)
            {
                AddToLogInfo(msg, null, false, msgLevel);
            }
        }

        /// <summary>
        /// Looks the key up in the string resources; if that yields nothing, the key itself is used
        /// as the format string. Example: key "Saved {0}" with no resource entry and argument
        /// "a.xml" gives "Saved a.xml".
        /// </summary>
        public static string FormatStringResource(string key, params object[] formatParams)
        {
            try
            {
                string str = StringResourceUtility.GetString(key);
                if (string.IsNullOrEmpty(str))
                {
                    return formatParams != null ? string.Format(key, formatParams) : key;
                }
                return formatParams != null ? string.Format(str, formatParams) : str;
            }
            catch(Exception)
            {
                // Reached when the lookup or string.Format throws, for example on a format string
                // with more placeholders than arguments. The fallback is the key followed by each
                // argument after a space, so key "K" with "a" and "b" gives "K a b".
                if(formatParams != null && formatParams.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(key);
                    try
                    {
                        // Each argument is read as a string; if that throws, the exception is
                        // logged and the text built so far is still returned.
                        foreach(string pms in formatParams)
                        {
                            sb.Append(' ');
                            sb.Append(pms);
                        }
                    }
                    catch(Exception xx)
                    {
                        ElvaVio.Common.Logger.LogException(xx);
                    }
                    return sb.ToString();
                }
                return key;
            }
        }

        #endregion Public Methods
        #region Private Methods

 	    private static bool IncludeProcessInfo { get; set; }
 	    private static String AssemblyName { get; set; }
 	    /// <summary>
 	    /// Public and settable, so callers can change filtering at run time. The check happens when
 	    /// a message is queued, so entries already queued are still written.
 	    /// </summary>
 	    public static TraceLevel AppTraceLevel { get; set; }

	    /// <summary>
	    /// Builds one entry: an optional assembly, thread and process prefix, then the message and
	    /// a newline. Error and Warning map to their own Trace methods; every other level, Verbose
	    /// included, is written as information. Only Win32Exception is caught here; other failures
	    /// reach the catch in LoggingThreadCallback.
	    /// </summary>
	    private static void WriteIt(String msg, LogInfo logInfo)
		{
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (IncludeProcessInfo)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "Assembly Name: {0}, ", AssemblyName);
                sb.AppendFormat(CultureInfo.InvariantCulture, "Thread ID: {0}, ", logInfo.ThreadId);
                sb.AppendFormat(CultureInfo.InvariantCulture, "Process ID: {0}, ", logInfo.ProcessId);
            }

            if(null != msg && msg.Length > 0)
                sb.Append(msg).Append(Environment.NewLine);

            try
            {
                switch (logInfo.Level)
                {
                    case TraceLevel.Error:
                        Trace.TraceError(sb.ToString());
                        break;
                    case TraceLevel.Warning:
                        Trace.TraceWarning(sb.ToString());
                        break;
                    default:
                        Trace.TraceInformation(sb.ToString());
                        break;
                }
                Trace.Flush();
            }
            catch(Win32Exception ee)
            {
                Console.WriteLine("Check the  event viewer, as logging events has raised an exception {0}, with message {1}", "System.ComponentModel.Win32Exception",ee.Message);
            }
        }

        private static string GetName(string _key)
        {
            var setting = ConfigurationManager.AppSettings.Get(_key);
            if (!String.IsNullOrEmpty(setting))
                return setting;
            else
                return EventLogSource;
        }

        /// <summary>
        /// A missing setting means true. A present value that TryParse rejects, such as "yes", sets
        /// the result to false, so only text accepted as true, like "True", keeps the process info.
        /// </summary>
        private static bool GetIncludeProcessInfo()
        {
          const bool DEFAULT_INCLUDE_PROCESS_INFO = true;
          bool includeProcessInfo = DEFAULT_INCLUDE_PROCESS_INFO;

          var setting = ConfigurationManager.AppSettings["IncludeProcessInfo"];
          
          // If no configuration then default to including process info
          if (setting == null)
          {
            includeProcessInfo = true;
          }
          else
          {
            bool.TryParse(setting, out includeProcessInfo);
          }

          return includeProcessInfo;
        }

        /// <summary>
        /// Without the setting, the name is that of the assembly containing TraceUtility, not the
        /// calling application.
        /// </summary>
        private static String GetAssemblyName(string _key)
        {
            var setting = ConfigurationManager.AppSettings.Get(_key);
            return string.IsNullOrEmpty(setting) ? Assembly.GetExecutingAssembly().GetName().Name : setting;
        }

        public static void LoggingThreadCallback(Object state)
        {
            while (true)
            {
                ArrayList localList = null;
                lock (logInfoList)
                {
                    // Wait releases the lock and returns on a pulse or after five seconds. The
                    // timeout also catches entries whose pulse arrived while the loop was busy
                    // writing.
                    Monitor.Wait(logInfoList, 5000);
                    if (logInfoList.Count == 0)
                        continue;

                    // Copying and clearing under the lock keeps writers blocked only briefly, and
                    // the slower Trace writes run unlocked.
                    localList = new ArrayList(logInfoList);
                    logInfoList.Clear();
                }

                // DO THE LOGGING
                foreach (LogInfo info in localList)
                {
                    // Key entries are formatted here on the logging thread, so the stored argument
                    // objects are read at write time.
                    if (info.IsKey)
                    {
                        try
                        {
                            WriteIt(FormatStringResource(info.Msg, info.FormatParams), info);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Failed to write to trace log: msg = {0} and exp = {1} ", info.Msg, ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            WriteIt(info.Msg, info);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Failed to write to trace log: msg = {0} and exp = {1} ", info.Msg, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point that skips the level filter; every write method reaches the queue
        /// through it.
        /// </summary>
        public static void AddToLogInfo(string msg, object[] formatParams, bool isKey, TraceLevel lvl)
        {
            LogInfo info = new LogInfo()
            {
                Level = lvl,
                Msg = msg,
                IsKey = isKey,
                FormatParams = formatParams,
                ThreadId = Environment.CurrentManagedThreadId,
                ProcessId = Process.GetCurrentProcess().Id
            };
            AddToLogInfoList(info);
        }

        private static void AddToLogInfoList(LogInfo info)
        {
            lock (logInfoList)
            {
                logInfoList.Add(info);
                // Wakes the logging loop so it does not wait out the five-second timeout.
                Monitor.PulseAll(logInfoList);
            }
        }
        #endregion Private Methods
    }
}
