using System;
using System.Diagnostics;

namespace Ixmebex.Helpers
{
    /// <summary>
    /// Writes the library's errors and warnings to the "Application" event log under a source of
    /// its own, made when missing. Its callers call it from their catch blocks, so it never
    /// throws: a failure to write goes to Trace instead.
    /// </summary>
    public static class WindowsEvent
    {
        #region Constants
        public const string Source = "Ixmebex";
        private const string LogName = "Application";
        #endregion

        #region Methods
        /// <summary>
        /// An Error entry holding the exception.
        /// </summary>
        public static void Log(Exception ex)
        {
            Write(Convert.ToString(ex), EventLogEntryType.Error, 0);
        }

        /// <summary>
        /// An Error entry holding the message, then the exception.
        /// </summary>
        public static void Log(Exception ex, string sMessage)
        {
            Write(sMessage + "\r\n\r\n" + ex, EventLogEntryType.Error, 0);
        }

        /// <summary>
        /// A Warning entry with the given event id.
        /// </summary>
        public static void Log(string sMessage, int nEventId)
        {
            Write(sMessage, EventLogEntryType.Warning, nEventId);
        }

        /// <summary>
        /// A Warning entry whose text starts with the given time.
        /// </summary>
        public static void Log(DateTime timeStamp, string sMessage)
        {
            Write(timeStamp.ToString("o") + "\r\n" + sMessage, EventLogEntryType.Warning, 0);
        }

        private static void Write(string sText, EventLogEntryType entryType, int nEventId)
        {
            try
            {
                if (!EventLog.SourceExists(Source))
                {
                    EventLog.CreateEventSource(Source, LogName);
                }
                EventLog.WriteEntry(Source, sText, entryType, nEventId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("WindowsEvent.Log failed to write \"" + sText + "\"\r\n" + ex);
            }
        }
        #endregion
    }
}
