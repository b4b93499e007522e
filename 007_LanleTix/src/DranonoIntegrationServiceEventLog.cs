/*
 * Wraps a Windows event log tied to a fixed source and custom log. The constructor creates the
 * source if it is missing and then tries to size the log. The WriteDebugEntry overloads write only
 * while the debugging flag is on; that flag is set in the constructor or through Debugging.
 */
using System.Diagnostics;

namespace LanleTix
{
    public class DranonoIntegrationServiceEventLog : EventLog
    {
        #region member-variables

        private bool _bDebugging;

        #endregion member-variables

        #region member-properties
        #endregion member-properties

        #region constructors

        public DranonoIntegrationServiceEventLog(bool debugging =  false)
        {
            _bDebugging = debugging;

            // The source is created before Source and Log are assigned, and the names must match
            // the installer's pair, because a Windows event source belongs to exactly one log.
            if (!EventLog.SourceExists("Transaction Manager Integration Services"))
            {
                EventLog.CreateEventSource("Transaction Manager Integration Services", "Transaction Manager On-Line Integration Services");
            }

            Source = "Transaction Manager Integration Services";
            Log = "Transaction Manager On-Line Integration Services";

            // Size and overflow settings are best effort: any exception is swallowed, so the log
            // keeps its current settings and the instance can still write.
            try
            {
                MaximumKilobytes = 65536;
                ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 14);
            }
            catch
            { 
            }
        }
        #endregion constructors

        #region properties

        public bool Debugging { get { return _bDebugging; } set { _bDebugging = value; } }

        #endregion properties

        #region methods

        public void WriteDebugEntry(string message)
        {
            if (_bDebugging)
            {
                WriteEntry(message);
            }
        }

        public void WriteDebugEntry(string message, EventLogEntryType type)
        {
            if (_bDebugging)
            {
                WriteEntry(message, type);
            }
        }

        /// <summary>
        /// Unlike the other overloads, this calls the static EventLog.WriteEntry with the caller's
        /// source, so the entry does not go through this instance's Source or Log.
        /// </summary>
        public void WriteDebugEntry(string source, string message)
        {
            if (_bDebugging)
            {
                EventLog.WriteEntry(source, message);
            }
        }

        public void WriteDebugEntry(string message, EventLogEntryType type, int eventID)
        {
            if (_bDebugging)
            {
                WriteEntry(message, type, eventID);
            }
        }
        #endregion methods
    }
}
