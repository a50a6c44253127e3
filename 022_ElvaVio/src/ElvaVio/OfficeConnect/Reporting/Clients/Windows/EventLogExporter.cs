using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Exports the recent entries of the event logs that the specified sources write to into a text
    /// file, so that a user can hand them on. An entry is exported when it is not older than the
    /// time span, its type is one of the included types, and either its source is one of the
    /// sources and its category one of the categories, or its event id is one of the event ids.
    /// </summary>
    public sealed class EventLogExporter : IDisposable
    {
        private readonly string name;
        private readonly string[] sourceNames;
        private readonly int[] eventIds;
        private readonly int[] categories;
        private readonly TimeSpan timeSpan;
        private readonly bool includeErrors;
        private readonly bool includeWarnings;
        private readonly bool includeInformation;
        private readonly List<EventLog> eventLogs = new List<EventLog>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventLogExporter"/> class.
        /// </summary>
        /// <param name="name">The name the output file starts with.</param>
        /// <param name="sourceNames">The event sources whose entries are exported.</param>
        /// <param name="eventIds">Event ids exported from any source.</param>
        /// <param name="categories">The categories exported from the sources.</param>
        /// <param name="timeSpan">How far back entries are exported.</param>
        /// <param name="includeErrors">True to export errors.</param>
        /// <param name="includeWarnings">True to export warnings.</param>
        /// <param name="includeInformation">True to export information entries.</param>
        public EventLogExporter(string name, string[] sourceNames, int[] eventIds, int[] categories, TimeSpan timeSpan, bool includeErrors, bool includeWarnings, bool includeInformation)
        {
            this.name = Throw.IfNullOrEmpty(name, nameof(name));
            this.sourceNames = Throw.IfNull(sourceNames, nameof(sourceNames));
            this.eventIds = eventIds ?? new int[0];
            this.categories = categories ?? new int[0];
            this.timeSpan = timeSpan;
            this.includeErrors = includeErrors;
            this.includeWarnings = includeWarnings;
            this.includeInformation = includeInformation;
        }

        /// <summary>
        /// Gets the path of the file written by <see cref="Export"/>; null before the export.
        /// </summary>
        public string OutputFilePath { get; private set; }

        /// <summary>
        /// Writes the matching entries, oldest first, to a new file in the temporary folder.
        /// </summary>
        public void Export()
        {
            var since = DateTime.Now - this.timeSpan;
            var entries = new List<EventLogEntry>();
            foreach (var eventLog in this.GetEventLogs())
            {
                entries.AddRange(eventLog.Entries.Cast<EventLogEntry>().Where(e => e.TimeGenerated >= since && this.IsIncluded(e)));
            }

            var fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd_HHmmss}.log", this.name, DateTime.Now);
            this.OutputFilePath = Path.Combine(Path.GetTempPath(), fileName);
            using (var writer = new StreamWriter(this.OutputFilePath))
            {
                foreach (var entry in entries.OrderBy(e => e.TimeGenerated))
                {
                    writer.WriteLine(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}\t{5}",
                            entry.TimeGenerated,
                            entry.EntryType,
                            entry.Source,
                            entry.CategoryNumber,
                            entry.InstanceId & 0xFFFF,
                            entry.Message));
                }
            }
        }

        /// <summary>
        /// Closes the event logs that were opened for the export.
        /// </summary>
        public void Dispose()
        {
            foreach (var eventLog in this.eventLogs)
            {
                eventLog.Dispose();
            }

            this.eventLogs.Clear();
        }

        private IEnumerable<EventLog> GetEventLogs()
        {
            // Each log that one of the sources writes to is read once.
            var logNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sourceName in this.sourceNames)
            {
                try
                {
                    if (EventLog.SourceExists(sourceName))
                    {
                        logNames.Add(EventLog.LogNameFromSourceName(sourceName, "."));
                    }
                }
                catch (Exception ex) when (!ex.IsCriticalException())
                {
                    Logger.LogException(ex, "The event log of a source could not be found.");
                }
            }

            foreach (var logName in logNames.Where(n => !string.IsNullOrEmpty(n)))
            {
                var eventLog = new EventLog(logName);
                this.eventLogs.Add(eventLog);
                yield return eventLog;
            }
        }

        private bool IsIncluded(EventLogEntry entry)
        {
            switch (entry.EntryType)
            {
                case EventLogEntryType.Error:
                    if (!this.includeErrors)
                    {
                        return false;
                    }

                    break;
                case EventLogEntryType.Warning:
                    if (!this.includeWarnings)
                    {
                        return false;
                    }

                    break;
                case EventLogEntryType.Information:
                    if (!this.includeInformation)
                    {
                        return false;
                    }

                    break;
            }

            var isFromSource = this.sourceNames.Contains(entry.Source, StringComparer.OrdinalIgnoreCase) && this.categories.Contains(entry.CategoryNumber);
            return isFromSource || this.eventIds.Contains((int)(entry.InstanceId & 0xFFFF));
        }
    }
}
