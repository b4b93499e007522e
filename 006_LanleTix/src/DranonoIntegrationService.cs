/*
 * Starts one DranonoIntSvcs per user from three places: OnStart for active sessions and scheduler
 * users without one, and OnSessionChange on each logon. Every start funnels through
 * StartDranonoIntSvcs. Each successful start adds the user to both _processCache and
 * _startedProcesses under _oLock. The entry leaves both when that process exits or when OnStop
 * ends it. OnStart must create _processCache before any start, because the start and stop paths
 * dereference it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;

namespace LanleTix
{
    /// <summary>
    /// The Windows service "Transaction Manager Integration Service" (LocalSystem). For every user
    /// session, at start and at each logon, it gives the user a port pair (UserPortFileManager) and
    /// starts the user's DranonoIntSvcs unless one already runs for that user (ProcessCache). Scheduler
    /// users with no session get their DranonoIntSvcs too. Stop ends the programs it started.
    /// </summary>
    public class DranonoIntegrationService : ServiceBase
    {
        #region Private Members
        private const string SERVICE_NAME = "Transaction Manager Integration Service";
        private const string CFG_DEBUG_LOGGING = "DebugLogging";
        private const string CFG_DRANONO_INT_SVCS_PATH = "DranonoIntSvcsPath";
        private const string DRANONO_INT_SVCS_EXE = "DranonoIntSvcs.exe";

        private ProcessCache _processCache;
        /// <summary>
        /// Keyed case-insensitively, so "DOMAIN\Bob" and "domain\bob" share one entry. Holds only
        /// processes this service started that have not yet exited.
        /// </summary>
        private readonly Dictionary<string, Process> _startedProcesses = new Dictionary<string, Process>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Guards _startedProcesses and _processCache across OnStart, session-change calls and the
        /// Exited handlers.
        /// </summary>
        private readonly object _oLock = new object();
        #endregion

        #region Properties
        public static bool DebugLogging { get; private set; }
        public static DranonoIntegrationServiceEventLog ServiceLog { get; private set; }
        #endregion

        /// <summary>
        /// Runs once, before first use. A missing or unparsable DebugLogging gives false, for
        /// example "True" gives true and "yes" gives false. An empty path setting gives
        /// BaseDirectory\DranonoIntSvcs.exe. A rooted setting is kept as is, because Path.Combine
        /// returns a rooted second argument unchanged.
        /// </summary>
        static DranonoIntegrationService()
        {
            bool bDebug;
            DebugLogging = bool.TryParse(ConfigurationManager.AppSettings[CFG_DEBUG_LOGGING], out bDebug) && bDebug;
            ServiceLog = new DranonoIntegrationServiceEventLog(DebugLogging);
            string sPath = ConfigurationManager.AppSettings[CFG_DRANONO_INT_SVCS_PATH];
            DranonoIntSvcsPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                string.IsNullOrEmpty(sPath) ? DRANONO_INT_SVCS_EXE : sPath));
        }

        public DranonoIntegrationService()
        {
            ServiceName = SERVICE_NAME;
            CanStop = true;
            // Without this flag OnSessionChange is never called.
            CanHandleSessionChangeEvent = true;
        }

        /// <summary>
        /// The per-user program: the DranonoIntSvcsPath setting (relative to the service's folder),
        /// else DranonoIntSvcs.exe beside the service.
        /// </summary>
        public static string DranonoIntSvcsPath { get; set; }

        #region Service
        protected override void OnStart(string[] args)
        {
            // Runs before any session is handled.
            UserPortFileManager.CreateSystemSettingsXmlDoc();
            _processCache = new ProcessCache(DebugLogging);

            List<UserSessionObject> sessions = ProcessAsUser.GetActiveSessions();
            foreach (UserSessionObject session in sessions)
                StartUserSession(session.SessionId);

            // The token lambda runs only if StartDranonoIntSvcs finds no process for the user.
            foreach (string sUser in UserPortFileManager.GetSchedulerUsersWithNoSession(sessions))
                StartDranonoIntSvcs(sUser, () => ProcessAsUser.GetUserToken(sUser));
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // Every other reason, such as logoff or lock, is ignored, so a user's program keeps
            // running after logoff.
            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
                StartUserSession((uint)changeDescription.SessionId);
        }

        protected override void OnStop()
        {
            lock (_oLock)
            {
                // Copied and cleared first: a process's Exited handler may run inside WaitForExit.
                List<KeyValuePair<string, Process>> lStarted = new List<KeyValuePair<string, Process>>(_startedProcesses);
                _startedProcesses.Clear();
                foreach (KeyValuePair<string, Process> started in lStarted)
                {
                    try
                    {
                        // The HasExited check avoids Kill on a process that already ended. The
                        // wait is capped at 10 seconds.
                        if (!started.Value.HasExited)
                            started.Value.Kill();
                        started.Value.WaitForExit(10000);
                    }
                    catch (Exception exc)
                    {
                        // A failure is logged and the loop goes on with the remaining processes.
                        ServiceLog.WriteEntry(exc.ToString(), EventLogEntryType.Error);
                    }
                    // The user leaves the cache even when killing failed.
                    _processCache.Remove(started.Key);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gives the session's user a port pair and starts its DranonoIntSvcs if it should start on
        /// login.
        /// </summary>
        private void StartUserSession(uint iSessionId)
        {
            string sUser;
            int iPort;
            // If no port is found for the session's user, nothing is started.
            if (UserPortFileManager.GetPortForCurrentUser(iSessionId, out sUser, out iPort))
            {
                StartDranonoIntSvcs(sUser, () =>
                {
                    IntPtr token = ProcessAsUser.GetUserOfSession(iSessionId);
                    // When the session has no user, the service's own token is used.
                    return token != IntPtr.Zero ? token : WindowsIdentity.GetCurrent().Token;
                });
            }
        }

        private void StartDranonoIntSvcs(string sUser, Func<IntPtr> getUserToken)
        {
            // The whole check-and-start runs under the lock, so two concurrent calls for one user
            // start at most one process.
            lock (_oLock)
            {
                if (_processCache.ProcessExists(sUser))
                    return;
                try
                {
                    Process process = ProcessAsUser.StartProcess(getUserToken(), DranonoIntSvcsPath);
                    // The user is recorded only after a successful start. After a failure the user
                    // stays uncached, so a later logon tries again.
                    _processCache.Add(sUser);
                    _startedProcesses[sUser] = process;
                    ServiceLog.WriteDebugEntry(string.Format("Started {0} (process {1}) for {2}.", DranonoIntSvcsPath, process.Id, sUser));

                    process.EnableRaisingEvents = true;
                    process.Exited += (sender, e) =>
                    {
                        lock (_oLock)
                        {
                            Process p;
                            // The handler removes the entry only if it is still this process. An
                            // old process therefore cannot drop a newer one started for the same
                            // user.
                            if (_startedProcesses.TryGetValue(sUser, out p) && p == process)
                            {
                                _startedProcesses.Remove(sUser);
                                _processCache.Remove(sUser);
                            }
                        }
                    };
                }
                catch (Exception exc)
                {
                    ServiceLog.WriteEntry(string.Format("Could not start {0} for {1}: {2}", DranonoIntSvcsPath, sUser, exc), EventLogEntryType.Error);
                }
            }
        }
    }
}
