using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ixmebex.Helpers;
using Xunit;

// The timer tests count ticks and every test reads the one event log back: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixmebex.Tests
{
    /// <summary>
    /// Reads back what the library wrote to the event log (here Mono's local one, in the folder
    /// that MONO_EVENTLOG_TYPE names).
    /// </summary>
    internal static class LoggedEntries
    {
        public static List<EventLogEntry> Containing(string sText)
        {
            // The log is made by its first entry; before that there is nothing to read.
            if (!EventLog.Exists("Application"))
            {
                return new List<EventLogEntry>();
            }

            using (EventLog log = new EventLog("Application"))
            {
                return log.Entries.Cast<EventLogEntry>()
                    .Where(e => e.Source == WindowsEvent.Source && e.Message.Contains(sText))
                    .ToList();
            }
        }
    }
}
