/*
 * Reads service settings from appSettings and from environment variables prefixed DranonoIntSvcs.
 * Each static property computes its value on first access and caches it in a nullable field for
 * the life of the process. Boolean flags treat a true appSetting as final; otherwise the
 * environment variable can still turn them on. Some integers use only appSettings with a TryParse
 * default, while others fall back to the environment and then to a fixed default.
 * ActiveRequestCacheMode falls back on IsServiceRunning when neither source gives a mode, and
 * TransportConnectionMode and HostedUrl read only the environment.
 */
using System;
using System.Configuration;
using System.ServiceProcess;


namespace LanleTix
{
    public static class TcIntegrationConfiguration
    {
        #region variables

        /// <summary>
        /// Each nullable field stays null until its property first computes it. After that, changes
        /// to the config file or the environment are not seen until the process restarts.
        /// </summary>
        private static bool? bDebug;
        private static bool? bDebugLogRequest;
        private static bool? bDebugLogResponse;
        private static int? _maxCachedRequests;
        private static bool? _isServiceRunning;
        private static ActiveRequestCacheMode? _activeRequestCacheMode;
        private static int? _activeRequestCacheTimeout;
        
        private static bool? _bDebugLogSignalR;
        private static bool? _bDebugEnvInfo;
        private static bool? _bAsyncExportStatusUpdate;

        private static int? _iTransportConnectTimeout;
        private static int? _iTransportReconnectInterval;
        private static int? _iAuthenticationRetryInterval;
        private static int? _iDeadlockErrorTimeout;
        private static int? _iOrphanPollingInterval;
        private static int? _iAsyncHeartbeatInterval;

        /// <summary>
        /// Null means not yet read; once set, it holds one of the four uppercase mode names
        /// accepted by TransportConnectionMode.
        /// </summary>
        private static string _sTransportConnectionMode;

        #endregion variables

        #region properties

        public static bool Debug
        {
            get
            {
                // Resolution order: an appSetting of "true" in any letter case sets true and
                // stops. "false", any other text or a missing key fall through to the environment
                // variable. Example: Debug="False" with DranonoIntSvcsDebug="TRUE" gives true,
                // while Debug="yes" with no variable gives false.
                if (!bDebug.HasValue)
                {
                    if (ConfigurationManager.AppSettings["Debug"] != null)
                    {
                        bDebug = (ConfigurationManager.AppSettings["Debug"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!bDebug.GetValueOrDefault())
                    {
                        try
                        {
                            // An unset variable makes GetEnvironmentVariable return null, so
                            // ToUpper throws and the catch stores false. Either way the field ends
                            // up with a value here, so this path runs only once.
                            bDebug = (Environment.GetEnvironmentVariable("DranonoIntSvcsDebug").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            bDebug = false;
                        }
                    }
                }
                return bDebug.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Follows the Debug pattern: a true appSetting wins, and otherwise the
        /// DranonoIntSvcsDebugLogRequest variable can still switch it on.
        /// </summary>
        public static bool DebugLogRequest
        {
            get
            {
                if (!bDebugLogRequest.HasValue)
                {
                    if (ConfigurationManager.AppSettings["DebugLogRequest"] != null)
                    {
                        bDebugLogRequest = (ConfigurationManager.AppSettings["DebugLogRequest"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!bDebugLogRequest.GetValueOrDefault())
                    {
                        try
                        {
                            bDebugLogRequest = (Environment.GetEnvironmentVariable("DranonoIntSvcsDebugLogRequest").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            bDebugLogRequest = false;
                        }
                    }
                }
                return bDebugLogRequest.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Same two-source flag pattern as Debug, for the DebugLogResponse key and its environment
        /// variable.
        /// </summary>
        public static bool DebugLogResponse
        {
            get
            {
                if (!bDebugLogResponse.HasValue)
                {
                    if (ConfigurationManager.AppSettings["DebugLogResponse"] != null)
                    {
                        bDebugLogResponse = (ConfigurationManager.AppSettings["DebugLogResponse"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!bDebugLogResponse.GetValueOrDefault())
                    {
                        try
                        {
                            bDebugLogResponse = (Environment.GetEnvironmentVariable("DranonoIntSvcsDebugLogResponse").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            bDebugLogResponse = false;
                        }
                    }
                }
                return bDebugLogResponse.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Same two-source flag pattern as Debug, for DebugLogSignalR.
        /// </summary>
        public static bool DebugLogSignalR
        {
            get
            {
                if (!_bDebugLogSignalR.HasValue)
                {
                    if (ConfigurationManager.AppSettings["DebugLogSignalR"] != null)
                    {
                        _bDebugLogSignalR = (ConfigurationManager.AppSettings["DebugLogSignalR"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!_bDebugLogSignalR.GetValueOrDefault())
                    {
                        try
                        {
                            _bDebugLogSignalR = (Environment.GetEnvironmentVariable("DranonoIntSvcsDebugLogSignalR").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            _bDebugLogSignalR = false;
                        }
                    }
                }
                return _bDebugLogSignalR.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Same two-source flag pattern as Debug, for DebugEnvInfo.
        /// </summary>
        public static bool DebugEnvInfo
        {
            get
            {
                if (!_bDebugEnvInfo.HasValue)
                {
                    if (ConfigurationManager.AppSettings["DebugEnvInfo"] != null)
                    {
                        _bDebugEnvInfo = (ConfigurationManager.AppSettings["DebugEnvInfo"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!_bDebugEnvInfo.GetValueOrDefault())
                    {
                        try
                        {
                            _bDebugEnvInfo = (Environment.GetEnvironmentVariable("DranonoIntSvcsDebugEnvInfo").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            _bDebugEnvInfo = false;
                        }
                    }
                }
                return _bDebugEnvInfo.GetValueOrDefault();
            }
        }

        public static int TransportConnectTimeout
        {
            get
            {
                // 30 survives only when the key is absent. This local is also the TryParse target,
                // so the default has to be assigned before the call.
                int timeout = 30;

                if (!_iTransportConnectTimeout.HasValue)
                {
                    if (ConfigurationManager.AppSettings["TransportConnectTimeout"] != null)
                    {
                        // A failed parse sets the out argument to 0, so "30s" yields 0, not 30,
                        // and that 0 is cached. Negative numbers pass through unchanged, and there
                        // is no environment fallback here.
                        int.TryParse(ConfigurationManager.AppSettings["TransportConnectTimeout"].ToString(), out timeout);
                    }
                    // The value is cached even when it came from the default, so the config is
                    // read only once.
                    _iTransportConnectTimeout = (timeout);
                }
                return _iTransportConnectTimeout.Value;
            }
        }

        /// <summary>
        /// Same appSettings-only pattern as TransportConnectTimeout, with a default of 5; a value
        /// that is present but not numeric gives 0.
        /// </summary>
        public static int AuthenticationRetryInterval
        {
            get
            {
                int interval = 5;

                if (!_iAuthenticationRetryInterval.HasValue)
                {
                    if (ConfigurationManager.AppSettings["AuthenticationRetryInterval"] != null)
                    {
                        int.TryParse(ConfigurationManager.AppSettings["AuthenticationRetryInterval"].ToString(), out interval);
                    }
                    _iAuthenticationRetryInterval = (interval);
                }
                return _iAuthenticationRetryInterval.Value;
            }
        }

        /// <summary>
        /// Same appSettings-only pattern, with a default of 120; a value that does not parse gives
        /// 0.
        /// </summary>
        public static int OrphanPollingInterval
        {
            get
            {
                int interval = 120;

                if (!_iOrphanPollingInterval.HasValue)
                {
                    if (ConfigurationManager.AppSettings["OrphanPollingInterval"] != null)
                    {
                        int.TryParse(ConfigurationManager.AppSettings["OrphanPollingInterval"].ToString(), out interval);
                    }
                    _iOrphanPollingInterval = (interval);
                }
                return _iOrphanPollingInterval.Value;
            }
        }

        /// <summary>
        /// Same appSettings-only pattern, with a default of 150; a value that does not parse gives
        /// 0.
        /// </summary>
        public static int TransportReconnectInterval
        {
            get
            {
                int interval = 150;

                if (!_iTransportReconnectInterval.HasValue)
                {
                    if (ConfigurationManager.AppSettings["TransportReconnectInterval"] != null)
                    {
                        int.TryParse(ConfigurationManager.AppSettings["TransportReconnectInterval"].ToString(), out interval);
                    }
                    _iTransportReconnectInterval = (interval);
                }
                return _iTransportReconnectInterval.Value;
            }
        }

        /// <summary>
        /// Same appSettings-only pattern, with a default of 10; a value that does not parse gives
        /// 0.
        /// </summary>
        public static int DeadlockErrorTimeout
        {
            get
            {
                int timeout = 10;

                if (!_iDeadlockErrorTimeout.HasValue)
                {
                    if (ConfigurationManager.AppSettings["DeadlockErrorTimeout"] != null)
                    {
                        int.TryParse(ConfigurationManager.AppSettings["DeadlockErrorTimeout"].ToString(), out timeout);
                    }
                    _iDeadlockErrorTimeout = (timeout);
                }
                return _iDeadlockErrorTimeout.Value;
            }
        }

        /// <summary>
        /// The order is appSetting, then environment variable, then 10000. int.Parse throws on a
        /// missing key (null), on non-numeric text and on overflow, and each of these moves on to
        /// the next source. A value like "-5" parses and is kept as is.
        /// </summary>
        public static int MaxCachedRequests
        {
            get
            {
                if (!_maxCachedRequests.HasValue)
                {
                    try
                    {
                        _maxCachedRequests = int.Parse(ConfigurationManager.AppSettings["MaxCachedRequests"]);
                    }
                    catch
                    {
                        try
                        {
                            // ToUpper does not change digits. An unset variable or bad text throws
                            // inside this inner try and leaves the field null for the default
                            // below.
                            _maxCachedRequests = int.Parse(Environment.GetEnvironmentVariable("DranonoIntSvcsMaxCachedRequests").ToUpper());
                        }
                        catch
                        {
                        }
                    }
                }
                // This check sits outside the first one so the field always has a value before
                // .Value is read. WeldaTorRequests.Open sizes the shared memory map from this
                // number, and Add uses it as the eviction limit.
                if (!_maxCachedRequests.HasValue)
                {
                    _maxCachedRequests = 10000;
                }
                return _maxCachedRequests.Value;
            }
        }

        /// <summary>
        /// Same three-step order as MaxCachedRequests, with 60 as the last resort.
        /// </summary>
        public static int AsyncHeartbeatInterval
        {
            get
            {
                if (!_iAsyncHeartbeatInterval.HasValue)
                {
                    try
                    {
                        _iAsyncHeartbeatInterval = int.Parse(ConfigurationManager.AppSettings["AsyncHeartbeatInterval"]);
                    }
                    catch
                    {
                        try
                        {
                            _iAsyncHeartbeatInterval = int.Parse(Environment.GetEnvironmentVariable("DranonoIntSvcsAsyncHeartbeatInterval").ToUpper());
                        }
                        catch
                        {
                        }
                    }
                }
                if (!_iAsyncHeartbeatInterval.HasValue)
                {
                    _iAsyncHeartbeatInterval = 60;
                }
                return _iAsyncHeartbeatInterval.Value;
            }
        }

        /// <summary>
        /// Queries the Windows service by name. A Disabled start type gives false even if the
        /// service is running. StartPending, Running and Paused give true, and any other state,
        /// such as Stopped or StopPending, gives false.
        /// </summary>
        public static bool IsServiceRunning
        {
            get
            {
                if (!_isServiceRunning.HasValue)
                {
                    try
                    {
                        ServiceController controller = new ServiceController("Transaction Manager Integration Service");
                        if (controller.StartType == ServiceStartMode.Disabled)
                        {
                            _isServiceRunning = false;
                        }
                        else if (   controller.Status == ServiceControllerStatus.StartPending
                                 || controller.Status == ServiceControllerStatus.Running
                                 || controller.Status == ServiceControllerStatus.Paused)
                        {
                            _isServiceRunning = true;
                        }
                        else
                        {
                            _isServiceRunning = false;
                        }
                    }
                    catch
                    {
                        // Returns without caching, so when the service cannot be queried (for
                        // example, it is not installed), the lookup is repeated on every call.
                        return false;
                    }
                }
                return _isServiceRunning.Value;
            }
        }

        /// <summary>
        /// Resolves the cache mode from an integer in appSettings, then from the environment
        /// variable, then from IsServiceRunning. The number is cast to the enum without a range
        /// check, so an undefined value such as 99 is cached as is. WeldaTorRequests treats such a
        /// value like any mode that is neither None nor SharedMemory, which means the shared file.
        /// </summary>
        public static ActiveRequestCacheMode ActiveRequestCacheMode
        {
            get
            {
                if (!_activeRequestCacheMode.HasValue)
                {
                    try
                    {
                        _activeRequestCacheMode = (ActiveRequestCacheMode)int.Parse( ConfigurationManager.AppSettings["ActiveRequestCacheMode"]);
                    }
                    catch
                    {
                    }
                    if (!_activeRequestCacheMode.HasValue)
                    {
                        try { _activeRequestCacheMode = (ActiveRequestCacheMode)int.Parse(Environment.GetEnvironmentVariable("DranonoIntSvcsActiveRequestCacheMode")); }
                        catch
                        {
                        }
                    }
                }
                // Example: with neither source set and the service running, the mode is
                // SharedMemory. If the service is stopped or cannot be queried, the mode is
                // SharedFile. The choice is cached, so a later start of the service does not
                // change it.
                if (!_activeRequestCacheMode.HasValue)
                {
                    if (IsServiceRunning)
                    {
                        _activeRequestCacheMode = ActiveRequestCacheMode.SharedMemory;
                    }
                    else
                    {
                        _activeRequestCacheMode = ActiveRequestCacheMode.SharedFile;
                    }
                }
                return _activeRequestCacheMode.Value;
            }
        }

        /// <summary>
        /// Minutes an entry stays in the active request cache, since WeldaTorRequests.Add passes
        /// this value to AddMinutes. It is read from the appSettings key and environment variable
        /// exactly as named below, and otherwise defaults to 60.
        /// </summary>
        public static int ActiveRequestCacheTimeout
        {
            get
            {
                if (!_activeRequestCacheTimeout.HasValue)
                {
                    try
                    {
                        _activeRequestCacheTimeout = int.Parse(ConfigurationManager.AppSettings["ActiveRequestCacheTImeout"]);
                    }
                    catch
                    {
                    }
                    if (!_activeRequestCacheTimeout.HasValue)
                    {
                        try
                        {
                            _activeRequestCacheTimeout = int.Parse(Environment.GetEnvironmentVariable("DranonoIntSvcsActiveRequestCacheTImeout"));
                        }
                        catch
                        {
                        }
                    }
                }
                if (!_activeRequestCacheTimeout.HasValue)
                {
                    _activeRequestCacheTimeout = 60;
                }
                return _activeRequestCacheTimeout.Value;
            }
        }

        /// <summary>
        /// Same two-source flag pattern as Debug, for AsyncExportStatusUpdate.
        /// </summary>
        public static bool AsyncExportStatusUpdate
        {
            get
            {
                if (!_bAsyncExportStatusUpdate.HasValue)
                {
                    if (ConfigurationManager.AppSettings["AsyncExportStatusUpdate"] != null)
                    {
                        _bAsyncExportStatusUpdate = (ConfigurationManager.AppSettings["AsyncExportStatusUpdate"].ToString().ToUpper() == bool.TrueString.ToUpper());
                    }
                    if (!_bAsyncExportStatusUpdate.GetValueOrDefault())
                    {
                        try
                        {
                            _bAsyncExportStatusUpdate = (Environment.GetEnvironmentVariable("DranonoIntSvcsAsyncExportStatusUpdate").ToUpper() == bool.TrueString.ToUpper());
                        }
                        catch
                        {
                            _bAsyncExportStatusUpdate = false;
                        }
                    }
                }
                return _bAsyncExportStatusUpdate.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Only the environment is read. The value is uppercased and checked against ALL,
        /// WEBSOCKETS, SERVERSENTEVENTS and LONGPOLLING. Anything else, or an unset variable (null
        /// makes ToUpper throw), gives WEBSOCKETS. Example: "longPolling" becomes LONGPOLLING, and
        /// "http" becomes WEBSOCKETS.
        /// </summary>
        public static string TransportConnectionMode
        {
            get
            {
                if (_sTransportConnectionMode == null)
                {
                    string sMode = "WEBSOCKETS";
                    try
                    {
                        sMode = Environment.GetEnvironmentVariable("DranonoIntSvcsTransportConnectionMode").ToUpper();
                    }
                    catch
                    {
                        sMode = "WEBSOCKETS";
                    }
                    if (sMode != "ALL" && sMode != "WEBSOCKETS" && sMode != "SERVERSENTEVENTS" && sMode != "LONGPOLLING")
                    {
                        sMode = "WEBSOCKETS";
                    }
                    _sTransportConnectionMode = sMode;
                }
                return _sTransportConnectionMode;
            }
        }

        /// <summary>
        /// Not cached: the variable is read on every access. GetEnvironmentVariable returns null
        /// for an unset variable, so callers can get null here rather than the empty string.
        /// </summary>
        public static string HostedUrl
        {
            get
            {
                string sHostedUrl = string.Empty;
                try
                {
                    sHostedUrl = Environment.GetEnvironmentVariable("DranonoIntSvcsHostedUrl");
                }
                catch
                {
                    sHostedUrl = string.Empty;
                }
                return sHostedUrl;
            }
        }
        #endregion properties
    }
}
