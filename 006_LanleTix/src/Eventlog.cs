/*
 * Registers and writes to a dedicated Windows event log for the integration service. The installer
 * class creates the source and log at install time. The EventLog subclass repeats that
 * registration when the source is missing, then binds itself to the same source and log and sizes
 * the log. Its WriteDebugEntry overloads write only while the debugging flag is on; the flag can
 * be set in the constructor or changed later through Debugging.
 */
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;

namespace LanleTix
{
    #region - Event log -
        /// <summary>
        /// Install tooling picks this class up through the attribute and runs the event log
        /// installer it holds, registering the source under the custom log.
        /// </summary>
        [RunInstaller(true)]
        public class DranonoEventLogInstaller : Installer
        {
            private EventLogInstaller myEventLogInstaller;

            public DranonoEventLogInstaller()
            {
                myEventLogInstaller = new EventLogInstaller();
                myEventLogInstaller.Source = "Transaction Manager Integration Services";
                myEventLogInstaller.Log = "Transaction Manager On-Line Integration Services";
                Installers.Add(myEventLogInstaller);
            }
        }

        public class DranonoIntegrationServiceEventLog : EventLog
        {
            private bool _bDebugging = false;

            public DranonoIntegrationServiceEventLog(bool debugging = false) : base()
            {
                _bDebugging = debugging;

                // Fallback for when the installer did not run. Creating a source needs admin
                // rights. The names must match the ones in DranonoEventLogInstaller.
                if (!EventLog.SourceExists("Transaction Manager Integration Services"))
                {
                    EventLog.CreateEventSource("Transaction Manager Integration Services", "Transaction Manager On-Line Integration Services");
                }
                Source = "Transaction Manager Integration Services";
                Log = "Transaction Manager On-Line Integration Services";

                try
                {
                    // 65536 KB caps the log at 64 MB, and the oldest entries are overwritten once
                    // it is full. Either call can throw, and the failure is ignored, so the log
                    // keeps its earlier settings.
                    MaximumKilobytes = 65536;
                    ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 14);
                }
                catch { }
            }
            
            public bool Debugging 
            { 
                get { return _bDebugging; }
                set { _bDebugging = value; }
            }

            public void WriteDebugEntry(string message)
            {
                // When debugging is off, the entry is dropped without notice.
                if (_bDebugging) 
                    this.WriteEntry(message);
            }

            public void WriteDebugEntry(string message, EventLogEntryType type)
            {
                if (_bDebugging)
                    this.WriteEntry(message,type);
            }

            /// <summary>
            /// Unlike the other overloads, this one writes through the static EventLog.WriteEntry
            /// under the caller's source. The entry goes to whatever log that source is registered
            /// to, not necessarily this instance's log.
            /// </summary>
            public void WriteDebugEntry(string source, string message)
            {
                if (_bDebugging)
                    EventLog.WriteEntry(source, message);
            }

            public void WriteDebugEntry(string message, EventLogEntryType type, int eventID)
            {
                if (_bDebugging)
                    this.WriteEntry(message, type, eventID);
            }
        }
    #endregion
}
