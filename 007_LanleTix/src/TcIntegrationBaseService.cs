/*
 * Serves integration requests for a WCF or JSON endpoint and tracks asynchronous SDK events until
 * the backend reports them done. SetServicePath opens one SignalR hub connection per endpoint and
 * host, and starts two process-wide timers: one that restarts dropped or non-WebSocket
 * connections, and one that polls for orphaned events. ProcessSDKRequest either runs a request
 * inline or starts BeginAsynchronousEventTask, which records the event as Pending in a static
 * status map. The SDK moves it to Processing. The hub's PostProcessCommand, the orphan poll or the
 * task's own finally block then claims it as Finalizing under a lock, and
 * ProcessPostProcessCommand removes and completes it.
 */
namespace LanleTix
{
    #region System Refrences
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel.Web;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Reflection;
    using System.Text;
    using Microsoft.AspNet.SignalR.Client;
    using LanleTix.DorveRixServices;
    using BrateVex.Pub.Common;
    using BrateVex.Pub.Common.Events;
    using BrateVex.Pub.Common.Wcf;
    using BrateVex.Pub.Utils;
    #endregion

    /// <summary>
    /// Every field that holds state is static, so all instances, JSON and WCF alike, share the hub
    /// connections, the two timers, the service address and both event maps. An event started
    /// through one instance can be finished through a connection or timer set up by another.
    /// </summary>
    public class TcIntegrationBaseService
    {
        /// <summary>
        /// Prefixes the interface name when a request names an interface its path does not handle.
        /// For example, an asynchronous request for GetItems fails with "Invalid Request :
        /// GetItems".
        /// </summary>
        private const string ERROR_REQUEST = "Invalid Request";
        /// <summary>
        /// Status text returned at once by ProcessAsyncIntegrationRequest; {0} is the request's
        /// async event name and {1} its SdkInterface.
        /// </summary>
        private const string MSG_ASYNC_STARTED = "The event named \"{0}\" ({1} event) has started processing asynchronously.";
        /// <summary>
        /// Asynchronous events this process started, keyed by (RequestID, RequestSequenceID). Each
        /// EventDetails value is also the lock that guards its Status. Status moves from Pending to
        /// Processing to Finalizing, and ProcessPostProcessCommand removes the entry once it runs.
        /// </summary>
        private static ConcurrentDictionary<Tuple<Guid, int>, EventDetails> _asyncEventStatus
            = new ConcurrentDictionary<Tuple<Guid, int>, EventDetails>();
        /// <summary>
        /// Transaction counts of running Export events, keyed by RequestID alone, so all sequences
        /// of one request share one slot and the latest start overwrites it.
        /// BeginAsynchronousEventTask writes the count and ProcessPostProcessCommand reads and
        /// removes it, using zero when it is absent.
        /// </summary>
        private static ConcurrentDictionary<Guid?, int> _txnExportCounts = new ConcurrentDictionary<Guid?, int>();
        #region Global Variables

        /// <summary>
        /// Hub connections keyed as machine~port~contract~HOST, for example "PC01~8080~Wcf~SERVER".
        /// This class adds entries only inside lock(connections) in SetServicePath and does not
        /// remove them, so a connection lives for the life of the process.
        /// </summary>
        private static Dictionary<string, HubConnection> connections = new Dictionary<string, HubConnection>();
        /// <summary>
        /// Created and started once by the first SetServicePath call. It drives
        /// CheckForAndRetrySignalRAuthentication and stays null until then, which is why the start
        /// and stop helpers check for null.
        /// </summary>
        private static System.Timers.Timer authenticationTimer = null;
        /// <summary>
        /// Created once by the first SetServicePath call; each tick runs
        /// CheckForCompletedOrphanedEvent.
        /// </summary>
        private static System.Timers.Timer completionTimer = null;
        /// <summary>
        /// Remote service address used to build every Sdk instance. Each SetServicePath call
        /// overwrites it, so the last address set applies to all instances afterwards.
        /// </summary>
        private static string _serviceAddress = "";

        /// <summary>
        /// Read from DranonoIntegrationService. When true, GetComputerName adds the user to the
        /// machine name, and every Sdk this class builds receives the value.
        /// </summary>
        public bool TerminalServer
        {
            get
            {
                return DranonoIntegrationService.TerminalServer;
            }
        }

        /// <summary>
        /// Listening port of this service. It forms the middle part of the machine~port~contract
        /// name under which this endpoint registers with the hub and builds its Sdk clients.
        /// </summary>
        public string BasePort
        {
            get
            {
                return DranonoIntegrationService.BasePort;
            }
        }

        #endregion

        #region HTTP Server Events
        /// <summary>
        /// When Debug is on and a clientaccesspolicy.xml file sits beside the executable, that
        /// file's text is served. Otherwise, including when the file is missing, the policy
        /// embedded in the resources is returned.
        /// </summary>
        public Stream GetSilverlightPolicy()
        {
            DranonoIntSvcLog.LogMessage("Requesting Silverlight Policy", EventLogEntryType.Information, 0, false);

            if (TcIntegrationConfiguration.Debug)
            {
                // The path is built by swapping the executable's file name for the policy file
                // name. For example, "D:\Svc\Host.exe" becomes "D:\Svc\clientaccesspolicy.xml".
                string file = System.Windows.Forms.Application.ExecutablePath.Replace(
                    Path.GetFileName(System.Windows.Forms.Application.ExecutablePath),
                    "clientaccesspolicy.xml");

                if (File.Exists(file))
                {
                    DranonoIntSvcLog.LogMessage("reading Silverlight Policy from file", EventLogEntryType.Information, 0, false);
                    return StringToStream(File.ReadAllText(file));
                }
            }
            return this.StringToStream(Properties.Resources.SilverlightPolicy);
        }

        /// <summary>
        /// Same lookup as the Silverlight policy, but it uses crossdomain.xml beside the executable
        /// and falls back to the embedded Flash policy.
        /// </summary>
        public Stream GetFlashPolicy()
        {
            DranonoIntSvcLog.LogMessage("Requesting Flash Policy", EventLogEntryType.Information, 0, false);

            if (TcIntegrationConfiguration.Debug)
            {
                string file = System.Windows.Forms.Application.ExecutablePath.Replace(
                    Path.GetFileName(System.Windows.Forms.Application.ExecutablePath),
                    "crossdomain.xml");

                if (File.Exists(file))
                {
                    DranonoIntSvcLog.LogMessage("reading Flash Policy from file", EventLogEntryType.Information, 0, false);
                    return StringToStream(File.ReadAllText(file));
                }
            }
            return this.StringToStream(Properties.Resources.FlashPolicy);
        }

        /// <summary>
        /// Serves the client access policy request with the same text as GetSilverlightPolicy,
        /// including its Debug file override.
        /// </summary>
        public Stream GetClientAccessPolicy()
        {
            return GetSilverlightPolicy();
        }

        /// <summary>
        /// Sets the content type on WebOperationContext.Current, so this must run while a WCF web
        /// request is being handled. The text is encoded as UTF-8 into a new MemoryStream
        /// positioned at its start, ready for WCF to write out as the body.
        /// </summary>
        private Stream StringToStream(string result)
        {
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml";
            return new MemoryStream(Encoding.UTF8.GetBytes(result));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Records the remote service address and makes sure a hub connection exists for this
        /// endpoint and host, wiring its events and hub callbacks before starting it. A second call
        /// with an address on the same host reuses the existing connection. Calling it again with
        /// the same endpoint and host only updates _serviceAddress, and the timers are created on
        /// the first call alone.
        /// </summary>
        public void SetServicePath(string DorveRixServiceAddress)
        {
            DranonoIntSvcLog.LogMessage("Start SetServicePath\r\n" +
                                    string.Format("    DorveRixServiceAddress={0}{1}",
                                        DorveRixServiceAddress,
                                        DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    21000,
                                    false);

            _serviceAddress = DorveRixServiceAddress;
            // The lock makes the check and the add below one step, so two concurrent calls with
            // the same key cannot both build and start a connection.
            lock (connections)
            {
                HubConnection _connection;
                IHubProxy _proxy;
                Uri uri = new Uri(_serviceAddress);
                // An instance that implements ITcIntegrationJsonService identifies itself as
                // "Json"; any other instance is "Wcf". The same test is repeated wherever this
                // endpoint's name is built.
                string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
                // Example key: host "SERVER" on machine "PC01", port "8080", WCF contract gives
                // "PC01~8080~Wcf~SERVER", the EventDetails.SignalRKey of its async events. The host is
                // upper-cased so addresses that differ only in case share one connection.
                string _signalRKey = string.Format("{1}~{2}~{3}~{0}",
                                                   uri.Host.ToUpper(),
                                                   Environment.MachineName,
                                                   BasePort,
                                                   serviceContractType
                                                  );
                if (!connections.ContainsKey(_signalRKey))
                {
                    // The hub base URL is the service address with the .svc file name removed.
                    // GetDorveRixServicesClient later rebuilds the service address from
                    // Connection.Url.
                    string serverUrl = _serviceAddress.Replace("DorveRixServices.svc", "");

                    // The hub client is given the base URL. GetDorveRixServicesClient later turns
                    // the connection's Url back into the service address by replacing "signalr/".
                    _connection = new HubConnection(serverUrl);

                    // With SignalR debug logging on, every trace line of this connection goes to
                    // its own text file under the hosted client data path, in a
                    // DranonoIntSvcs_SignalRLog folder created on first use.
                    if (TcIntegrationConfiguration.DebugLogSignalR)
                    {
                        DranonoIntSvcLog.LogMessage("Configuring SignalR Tracing for SignalRKey:" + _signalRKey + " in SetServicePath()" + DranonoIntSvcLog.ProcessInformation,
                            EventLogEntryType.Information,
                            21001, false);
                        string fileName = Path.Combine(BrateVex.Pub.Utils.Utils.GetHostedClientDataPath(), "DranonoIntSvcs_SignalRLog");

                        if (!Directory.Exists(fileName))
                        {
                            Directory.CreateDirectory(fileName);
                        }

                        // Characters that are invalid in a file name are replaced with
                        // underscores, and so are the slashes of the short date. A key such as
                        // "PC01~8080~Wcf~SERVER" usually passes through unchanged, while a date
                        // such as 3/14/2024 becomes 3_14_2024, depending on the culture's format.
                        string safeSignalRKey = _signalRKey;

                        foreach (char c in Path.GetInvalidFileNameChars())
                        {
                            safeSignalRKey = safeSignalRKey.Replace(c, '_');
                        }
                        
                        using (Process p = Process.GetCurrentProcess())
                        {
                            fileName = Path.Combine(fileName,
                                                    string.Format("DRANONOIntSvcs_SignalRLogging_{0}_{1}_{2}.txt",
                                                                  safeSignalRKey,
                                                                  p.Id,
                                                                  DateTime.Now.ToShortDateString().Replace('/', '_')));
                        }

                        // The writer opens in append mode, so restarts on the same day add to the
                        // same file. AutoFlush writes each trace line at once. The writer is
                        // handed to the connection and kept for as long as the connection lives.
                        StreamWriter sw = new StreamWriter(fileName, true);
                        sw.AutoFlush = true;
                        _connection.TraceLevel = TraceLevels.All;
                        _connection.TraceWriter = sw;
                        DranonoIntSvcLog.LogMessage("SignalR Tracing in SetServicePath() configured for SignalRKey:" + _signalRKey + ".\r\nSignalR Tracing data will be written to " + fileName + DranonoIntSvcLog.ProcessInformation,
                            EventLogEntryType.Information,
                            21002, false);
                    }

                    // Every hub call and callback of this endpoint goes through the
                    // IntegrationServiceHub proxy.
                    _proxy = _connection.CreateHubProxy("IntegrationServiceHub");


                    // Both timeouts are configured in seconds and converted here to TimeSpan
                    // values.
                    _connection.TransportConnectTimeout
                        = TimeSpan.FromSeconds(TcIntegrationConfiguration.TransportConnectTimeout);
                    _connection.DeadlockErrorTimeout
                        = TimeSpan.FromSeconds(TcIntegrationConfiguration.DeadlockErrorTimeout);
                    // The handlers capture this call's own connection, proxy and key, so each
                    // connection logs, restarts and re-registers under its own key even though all
                    // of them use the same handler methods.
                    _connection.Closed
                        += () => SignalRConnectionClosed(_connection, _proxy, _signalRKey);
                    _connection.StateChanged
                        += (obj) => SignalRStateChanged(_connection, _proxy, _signalRKey, obj);
                    _connection.Error
                        += (e) => SignalRError(_connection, _signalRKey, e);

                    // The hub pushes (customer profile, request id, sequence) when the backend
                    // picks up a request; PreProcessCommand only fetches and logs that request.
                    _proxy.On<int, Guid, int>("PreProcessCommand",
                               (CustProfileId, RequestID, RequestSequenceID)
                               => PreProcessCommand(_connection, _signalRKey, CustProfileId, RequestID, RequestSequenceID));


                    // The hub pushes the same triple when the backend has finished a request. This
                    // is the normal route by which a Processing event is claimed and completed.
                    _proxy.On<int, Guid, int>("PostProcessCommand",
                                              (CustProfileId, RequestID, RequestSequenceID)
                                              => PostProcessCommand(_connection, _signalRKey, CustProfileId, RequestID, RequestSequenceID));

                    // Start is not awaited, so the connection is stored while it may still be
                    // connecting. SignalRStateChanged registers the endpoint once it connects, and
                    // the authentication timer restarts it if it ends up Disconnected.
                    _connection.Start();
                    connections.Add(_signalRKey, _connection);
                }
            }

            // The timers are static, so one pair serves every connection and instance. Each
            // handler stops its timer while it runs and restarts it afterwards.
            if (authenticationTimer == null)
            {
                authenticationTimer = new System.Timers.Timer();
                // Configured in seconds. For example, a TransportReconnectInterval of 30 gives a
                // 30000 ms interval.
                authenticationTimer.Interval = TcIntegrationConfiguration.TransportReconnectInterval * 1000;
                authenticationTimer.Elapsed += (sender, e) => CheckForAndRetrySignalRAuthentication();
                authenticationTimer.Start();
            }

            if (completionTimer == null)
            {
                completionTimer = new System.Timers.Timer();
                completionTimer.Interval = TcIntegrationConfiguration.OrphanPollingInterval * 1000;
                completionTimer.Elapsed += (sender, e) => CheckForCompletedOrphanedEvent();
                completionTimer.Start();
            }

            DranonoIntSvcLog.LogMessage("End SetServicePath\r\n" +
                                    string.Format("    DorveRixServiceAddress={0}{1}",
                                        DorveRixServiceAddress,
                                        DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    21099,
                                    false);
        }

        /// <summary>
        /// Finishes events whose PostProcessCommand never arrived. For each entry in Processing, it
        /// claims the entry, asks the remote service for the async response and completes the event
        /// when the response belongs to the same customer profile. Otherwise it hands the entry
        /// back so a later tick can try again.
        /// </summary>
        private void CheckForCompletedOrphanedEvent()
        {
            DranonoIntSvcLog.LogMessage("Start CheckForCompletedOrphanedEvent" + DranonoIntSvcLog.ProcessInformation,
                EventLogEntryType.Information, 21100, false);
            try
            {
                // Stopping the timer first keeps a slow pass from overlapping the next Elapsed;
                // the finally block restarts it even after an exception.
                completionTimer.Stop();
                // Enumerating a ConcurrentDictionary tolerates concurrent adds and removes,
                // including ProcessPostProcessCommand removing the very entry being visited.
                foreach (KeyValuePair<Tuple<Guid, int>, EventDetails> aes in _asyncEventStatus)
                {
                    bool shouldProcess = false;
                    // The status test and the move to Finalizing happen under the entry's lock.
                    // This is the same claim PostProcessCommand makes, so only one of them ever
                    // goes on to complete a given event.
                    lock (aes.Value)
                    {
                        if (aes.Value.Status == EventStatus.Processing)
                        {
                            shouldProcess = true;

                            aes.Value.Status = EventStatus.Finalizing;
                        }
                    }

                    if (shouldProcess)
                    {
                        try
                        {
                            // The event's SignalRKey picks the connection whose URL is used to
                            // build the service client. A missing key throws, and the catch below
                            // hands the claim back.
                            HubConnection Connection = connections[aes.Value.SignalRKey];
                            DorveRixServiceClient remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);

                            Response response = remoteDorveRixServiceClient.GetAsyncResponse(aes.Value.CustProfileId,
                                                                                          aes.Value.RequestID,
                                                                                          aes.Value.RequestSequenceID);

                            // A null response or null session data lifts to null, which is not
                            // equal to any int. For example, when GetAsyncResponse returns
                            // nothing, the comparison is false and the entry goes back to
                            // Processing.
                            if ((response?.SessionData?.CustProfileId) == aes.Value.CustProfileId)
                            {
                                // reprocess pop command to complete request
                                ProcessPostProcessCommand(Connection,
                                                          aes.Value.ServiceConnection,
                                                          aes.Value.CustProfileId,
                                                          aes.Value.RequestID,
                                                          aes.Value.RequestSequenceID,
                                                          remoteDorveRixServiceClient,
                                                          response,
                                                          false);
                            }
                            else
                            {
                                // Setting the status back to Processing lets both the next poll
                                // and a late PostProcessCommand still claim the event.
                                lock (aes.Value)
                                {
                                    aes.Value.Status = EventStatus.Processing;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed lookup or call hands the claim back, and the loop goes on with the other
                            // events; a later tick tries this one again.
                            lock (aes.Value)
                            {
                                aes.Value.Status = EventStatus.Processing;
                            }
                            DranonoIntSvcLog.LogException(e, 21101);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DranonoIntSvcLog.LogException(e, 21101);
            }
            finally
            {
                completionTimer.Start();
                DranonoIntSvcLog.LogMessage("End CheckForCompletedOrphanedEvent" + DranonoIntSvcLog.ProcessInformation,
                    EventLogEntryType.Information, 21199, false);
            }
        }

        /// <summary>
        /// Runs on each authentication timer tick. It stops any connection that is Disconnected, or
        /// that is Connected over a transport other than WebSockets. Stopping raises the
        /// connection's Closed event, and SignalRConnectionClosed then restarts it after ten
        /// seconds.
        /// </summary>
        private void CheckForAndRetrySignalRAuthentication()
        {
            try
            {
                StopAuthenticationTimer();
                foreach (KeyValuePair<string, HubConnection> kvp in connections)
                {
                    if (kvp.Value.State == ConnectionState.Disconnected)
                    {
                        DranonoIntSvcLog.LogMessage("SignalR connection is disconnected, attempting to reconnect." +
                                                "\r\n    Url=" + kvp.Value.Url +
                                                "\r\n    ServiceConnection=" + kvp.Key +
                                                DranonoIntSvcLog.ProcessInformation,
                                                EventLogEntryType.Warning,
                                                22007, true);
                        kvp.Value.Stop();
                    }
                    // The transport name is compared in upper case, so any casing of "webSockets"
                    // counts as a WebSocket transport.
                    if (kvp.Value.State == ConnectionState.Connected &&
                        kvp.Value.Transport.Name.ToUpper() != "WEBSOCKETS")
                    {
                        DranonoIntSvcLog.LogMessage("SignalR connection is not using WebSockets, attempting to reconnect." +
                                                "\r\n    Url=" + kvp.Value.Url +
                                                "\r\n    Transport=" + kvp.Value.Transport.Name +
                                                "\r\n    ServiceConnection=" + kvp.Key +
                                                DranonoIntSvcLog.ProcessInformation,
                                                EventLogEntryType.Warning,
                                                22006, true);
                        kvp.Value.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                DranonoIntSvcLog.LogException(ex, 22009);
            }
            // Placed outside the try, so the timer resumes even when the loop throws, for example
            // when connections changes during enumeration.
            StartAuthenticationTimer();
        }

        /// <summary>
        /// Logs a warning instead of throwing when the timer has not been created yet.
        /// StartAuthenticationTimer below follows the same pattern.
        /// </summary>
        private void StopAuthenticationTimer()
        {
            if (authenticationTimer != null)
            {
                DranonoIntSvcLog.LogMessage("StopAuthenticationTimer, stopping AuthenticationTimer" +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Information,
                                        41001, false);
                authenticationTimer.Stop();
            }
            else
            {
                DranonoIntSvcLog.LogMessage("StopAuthenticationTimer, AuthenticationTimer is not defined" +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Warning,
                                        41002, false);
            }
        }

        private void StartAuthenticationTimer()
        {
            if (authenticationTimer != null)
            {
                DranonoIntSvcLog.LogMessage("StartAuthenticationTimer, starting AuthenticationTimer" +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Information,
                                        41101, false);
                authenticationTimer.Start();
            }
            else
            {
                DranonoIntSvcLog.LogMessage("StartAuthenticationTimer, AuthenticationTimer is not defined" +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Warning,
                                        41102, false);
            }
        }
        /// <summary>
        /// Wraps the hub error in a new exception whose message carries the transport (null-safe,
        /// since an error can come before a transport exists), the connection state and the key,
        /// and keeps the original as the inner exception.
        /// </summary>
        private void SignalRError(HubConnection connection, string serviceConnection, Exception e)
        {
            DranonoIntSvcLog.LogException(new Exception("SignalR error has occured" +
                                                    "\r\n    Transport=" + connection.Transport?.Name +
                                                    string.Format("\r\n    Connection State={0}\r\n",
                                                    connection.State) +
                                                    "    ServiceConnection=" + serviceConnection +
                                                    string.Format("{0}\r\n\r\nError={1}",
                                                    DranonoIntSvcLog.ProcessInformation,
                                                    e),
                                                    e),
                                        24001);
        }

        /// <summary>
        /// Logs every state change. On each change to Connected, it registers this endpoint's name
        /// with the hub, so the registration is repeated after every reconnect.
        /// </summary>
        private void SignalRStateChanged(HubConnection connection,
                                         IHubProxy proxy,
                                         string serviceConnection,
                                         StateChange obj)
        {
            DranonoIntSvcLog.LogMessage("SignalR connection has changed it\'s State" +
                                    string.Format("\r\n    OldState={0}\r\n", obj.OldState) +
                                    string.Format("    NewState={0}\r\n", obj.NewState) +
                                    "    Url=" + connection.Url +
                                    "\r\n    ServiceConnection=" + serviceConnection +
                                    DranonoIntSvcLog.ProcessInformation,
                                    EventLogEntryType.Information,
                                    25001, true);

            if (obj.NewState == ConnectionState.Connected)
            {
                // A connection that came up on a transport other than WebSockets is logged as a
                // warning instead of information. The authentication timer will later stop and
                // restart such a connection.
                DranonoIntSvcLog.LogMessage("SignalR connection established" +
                                        "\r\n    Url=" + connection.Url +
                                        "\r\n    Transport=" + connection.Transport.Name +
                                        "\r\n    ServiceConnection=" + serviceConnection +
                                        DranonoIntSvcLog.ProcessInformation,
                                        connection.Transport.Name.ToUpper() == "WEBSOCKETS" ?
                                        EventLogEntryType.Information :
                                        EventLogEntryType.Warning,
                                        25002, true);

                string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
                // The registered name is the connection key without the host, for example
                // "PC01~8080~Wcf", the same value stored as ServiceConnection on each event. The
                // Task returned by Invoke is not awaited, so a failed registration shows up only
                // through the connection's Error event.
                string url = string.Format("{0}~{1}~{2}",
                                           Environment.MachineName,
                                           BasePort,
                                           serviceContractType);

                proxy.Invoke("RegisterServiceConnection", new object[] { url });
            }
        }

        /// <summary>
        /// Restarts a closed connection after blocking the thread that raised Closed for ten
        /// seconds. Together with the authentication timer, this keeps each connection retrying for
        /// the life of the process.
        /// </summary>
        private void SignalRConnectionClosed(HubConnection connection, IHubProxy proxy, string serviceConnection)
        {
            DranonoIntSvcLog.LogMessage("SignalR connection has been closed." +
                                    "\r\n    Url=" + connection.Url +
                                    "\r\n    ServiceConnection=" + serviceConnection +
                                    DranonoIntSvcLog.ProcessInformation,
                                    EventLogEntryType.Information,
                                    26001, true);
            Thread.Sleep(10000);
            DranonoIntSvcLog.LogMessage("Starting SignalR connection." +
                                    "\r\n    Url=" + connection.Url +
                                    "\r\n    ServiceConnection=" + serviceConnection +
                                    DranonoIntSvcLog.ProcessInformation,
                                    EventLogEntryType.Information,
                                    26999, true);

            connection.Start();
        }

        public string GetServiceVersion()
        {
            DranonoIntSvcLog.LogMessage("Start GetServiceVersion", EventLogEntryType.Information, 0, false);

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string serviceVersion = String.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}",
                                                  version.Major,
                                                  version.Minor,
                                                  version.Build,
                                                  version.Revision);

            DranonoIntSvcLog.LogMessage("End GetServiceVersion", EventLogEntryType.Information, 0, false);
            return serviceVersion;
        }

        /// <summary>
        /// On a terminal server, several users share one machine, so the user is appended with
        /// backslashes turned into underscores. For example, machine "PC01" and user "CORP\clerk"
        /// give "PC01_CORP_clerk".
        /// </summary>
        public string GetComputerName()
        {
            DranonoIntSvcLog.LogMessage("GetComputerName", EventLogEntryType.Information, 0, false);
            string computerName = TerminalServer ?
                         string.Format("{0}_{1}", Environment.MachineName, DranonoIntegrationService.User.Replace("\\", "_")) :
                         Environment.MachineName;

            DranonoIntSvcLog.LogMessage("End GetComputerName", EventLogEntryType.Information, 0, false);
            return computerName;
        }

        /// <summary>
        /// Returns the Id of the current process.
        /// </summary>
        public  int GetServiceProcess()
        {
            return Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Hub callback for a request the backend has picked up. It fetches that request through a
        /// client built from the connection's URL and writes it to the request log; it does not
        /// change _asyncEventStatus.
        /// </summary>
        private void PreProcessCommand(HubConnection Connection, string serviceConnection,
            int CustProfileId, Guid RequestID, int RequestSequenceID)
        {
            DranonoIntSvcLog.LogMessage("Received PreProcessCommand," +
                                    string.Format("\r\n    CustProfileId={0},\r\n", CustProfileId) +
                                    string.Format("    RequestID={0},\r\n", RequestID) +
                                    string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                    "    ServiceConnection=" + serviceConnection +
                                    DranonoIntSvcLog.ProcessInformation,
                                    EventLogEntryType.Information,
                                    34001,
                                    true);
            DorveRixServiceClient remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);
            string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
            Response response;


            string url = string.Format("{0}~{1}~{2}",
                                       Environment.MachineName,
                                       BasePort,
                                       serviceContractType);

            string serviceVersion = GetServiceVersion();

            Request request = remoteDorveRixServiceClient.GetAsyncRequest(CustProfileId, RequestID, RequestSequenceID, "");
            DranonoIntSvcLog.LogRequest(request);

        }
        
        /// <summary>
        /// Hub callback for a finished request. It completes the event only if this process started
        /// it and it is in Processing. Entries still Pending, or already Finalizing through another
        /// path, are logged and left alone.
        /// </summary>
        private void PostProcessCommand(HubConnection Connection, string serviceConnection, int CustProfileId, Guid RequestID, int RequestSequenceID)
        {
            bool shouldProcess = false;
            Tuple<Guid, int> tuple = new Tuple<Guid, int>(RequestID, RequestSequenceID);
            EventDetails details;
            // A missing key means another process or instance started the event, or it was already
            // completed and removed. Either way, nothing is done beyond a warning.
            if(_asyncEventStatus.TryGetValue(tuple, out details))
            {
                lock (details)
                {
                    // Only Processing is claimed. An event whose SDK run has not yet reported
                    // submission is still Pending and falls into the "already being processed"
                    // branch below.
                    if(details.Status == EventStatus.Processing)
                    {
                        shouldProcess = true;
                        details.Status = EventStatus.Finalizing;
                    }
                }
            }
            else
            {
                DranonoIntSvcLog.LogMessage("PostProcessCommand was received for an event that was not initiated by this instance of the Integration Service," +
                                        string.Format("\r\n    CustProfileId={0},\r\n", CustProfileId) +
                                        string.Format("    RequestID={0},\r\n", RequestID) +
                                        string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                        "    ServiceConnection=" + serviceConnection +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Warning,
                                        35003, true);
                return;
            }

            if(shouldProcess)
            {
                DranonoIntSvcLog.LogMessage("Received PostProcessCommand," +
                                        string.Format("\r\n    CustProfileId={0},\r\n", CustProfileId) +
                                        string.Format("    RequestID={0},\r\n", RequestID) +
                                        string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                        string.Format("    SdkInterface={0}\r\n", details.SdkInterface) +
                                        string.Format("    EventID={0}\r\n", details.EventID) +
                                        "    ServiceConnection=" + serviceConnection +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Information,
                                        35001, true);

                DorveRixServiceClient remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);
                Response response;
                try
                {
                    response = remoteDorveRixServiceClient.GetAsyncResponse(CustProfileId,
                                                                            RequestID,
                                                                            RequestSequenceID);
                }
                catch (Exception)
                {
                    // The claim is handed back, so the orphan poll can still complete the event.
                    lock (details)
                    {
                        // Putting the status back before rethrowing lets the orphan poll pick the
                        // event up on a later tick; the exception then goes back to the hub
                        // callback.
                        details.Status = EventStatus.Processing;
                    }
                    throw;
                }
                ProcessPostProcessCommand(Connection,
                                          serviceConnection,
                                          CustProfileId,
                                          RequestID,
                                          RequestSequenceID,
                                          remoteDorveRixServiceClient,
                                          response,
                                          true);
            }
            else
            {
                DranonoIntSvcLog.LogMessage("PostProcessCommand is already being processed," +
                                        string.Format("\r\n    CustProfileId={0},\r\n", CustProfileId) +
                                        string.Format("    RequestID={0},\r\n", RequestID) +
                                        string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                        "    ServiceConnection=" + serviceConnection +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Warning,
                                        35002, true);
            }
        }

        /// <summary>
        /// Completes one asynchronous event. It removes the event from the status map, runs
        /// interface-specific post-processing on the response and works out a final status. It then
        /// tells the remote service the event is complete and hands the response to the local
        /// scheduler. fromSignalR is false when the call comes from the orphan poll or from
        /// BeginAsynchronousEventTask. Failures are logged and not rethrown.
        /// </summary>
        private void ProcessPostProcessCommand(HubConnection Connection, string serviceConnection,
            int CustProfileId, Guid RequestID, int RequestSequenceID, DorveRixServiceClient remoteDorveRixServiceClient,
            Response response, bool fromSignalR = false)
        {
            try
            {
                DranonoIntSvcLog.LogResponse(response);
                Tuple<Guid, int> tuple = new Tuple<Guid, int>(RequestID, RequestSequenceID);
                EventDetails details;
                // Removing the entry first means no other path can claim this event again. details
                // is null if the entry was already gone.
                _asyncEventStatus.TryRemove(tuple, out details);

                // Calls that did not come from the hub get an extra warning entry, so events
                // finished by the poll or by the task itself can be told apart in the log.
                if(!fromSignalR)
                {
                    DranonoIntSvcLog.LogMessage("Received ProcessPostProcessCommand," +
                                            string.Format("\r\n    CustProfileId={0},\r\n", CustProfileId) +
                                            string.Format("    RequestID={0},\r\n", RequestID) +
                                            string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                            string.Format("    SdkInterface={0}\r\n", details.SdkInterface) +
                                            string.Format("    EventID={0}\r\n", details.EventID) +
                                            "    ServiceConnection=" + serviceConnection +
                                            DranonoIntSvcLog.ProcessInformation,
                                            EventLogEntryType.Warning,
                                            35001,
                                            true);
                }

                string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
                string url = string.Format("{0}~{1}~{2}",
                                           Environment.MachineName,
                                           BasePort,
                                           serviceContractType);

                string serviceVersion = GetServiceVersion();
                Response response2 = null;
                EnumPublic.AsyncStatus status = EnumPublic.AsyncStatus.Success;
                Sdk sdk = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug);

                try
                {
                    // Post-processing runs only when the response names its SDK interface.
                    if(response.ResponseParameters.ContainsKey("SdkInterface"))
                    {
                        // Post-processing runs only for the four export and import interfaces
                        // listed. Any other interface leaves response2 null, and the status then
                        // comes only from the response.
                        switch ((EnumSdkServices.SdkInterfaces)response.ResponseParameters["SdkInterface"])
                        {
                            case EnumSdkServices.SdkInterfaces.Export:
                                int iTxnCount;
                                // The count saved when the export started is passed on, or zero
                                // when none was saved. It is then removed, so a second completion
                                // with the same RequestID also gets zero.
                                if(!_txnExportCounts.TryGetValue(RequestID, out iTxnCount))
                                {
                                    iTxnCount = 0;
                                }

                                response2 = sdk.PostProcessExport(response, iTxnCount, true);
                                    
                                _txnExportCounts.TryRemove(RequestID, out iTxnCount);
                                break;
                            case EnumSdkServices.SdkInterfaces.ShipExport:
                                response2 = sdk.PostProcessShipExport(response, true);
                                break;
                            case EnumSdkServices.SdkInterfaces.LabelExport:
                                response2 = sdk.PostProcessLabelExport(response, true);
                                break;
                            case EnumSdkServices.SdkInterfaces.Import:
                            case EnumSdkServices.SdkInterfaces.FulfillmentAsnImport:
                                response2 = sdk.PostProcessImport(response);
                                break;
                            default:
                                break;
                        }

                        // The starting status follows the response's WCF status: Success stays
                        // Success, and anything else becomes Error.
                        status = response.WcfStatus == WcfStatus.Success ? EnumPublic.AsyncStatus.Success : EnumPublic.AsyncStatus.Error;

                        if(response2 != null)
                        {
                            // A post-processing result with any error message, or a Failed or
                            // Error WCF status, makes the status Error. Otherwise, any warning
                            // makes it Warning.
                            if(response2.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Error) ||
                               response2.WcfStatus == WcfStatus.Failed ||
                               response2.WcfStatus == WcfStatus.Error)
                            {
                                status = EnumPublic.AsyncStatus.Error;
                            }
                            // This check runs only when the error check did not match, so a
                            // result holding both errors and warnings stays Error.
                            else if(response2.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Warning))
                            {
                                status = EnumPublic.AsyncStatus.Warning;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // A post-processing failure is written back as an error status message on the
                    // response's session and marks the event as Error. Completion still goes on
                    // below.
                    DranonoIntSvcLog.LogException(e, 35002);
                    StatusData statusData = new StatusData()
                    {
                        MessageData = e.Message,
                        MessageType = EnumPublic.MessageType.Error
                    };
                    sdk.LogStatusMessage(response.SessionData, response.ControlDates, statusData);
                    status = EnumPublic.AsyncStatus.Error;
                }

                // The response's own messages are checked last, so any error or warning in them
                // sets the final status. For example, an Error from post-processing becomes
                // Warning when the response itself holds only warnings.
                if(response != null)
                {
                    if(response.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Error))
                    {
                        status = EnumPublic.AsyncStatus.Error;
                    }
                    else if(response.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Warning))
                    {
                        status = EnumPublic.AsyncStatus.Warning;
                    }
                }

                // The EventID parameter from the response is preferred; when it is null, the
                // EventID recorded when the event started is used instead.
                int? eventId = response.ResponseParameters["EventID"] != null ?
                               (int)response.ResponseParameters["EventID"] :
                                details.EventID;

                EnumSdkServices.SdkInterfaces sdkInterface;
                // The interface is taken the same way: from the response when it names one,
                // otherwise from the stored event details.
                if(response.ResponseParameters.ContainsKey("SdkInterface"))
                {
                    sdkInterface = (EnumSdkServices.SdkInterfaces)response.ResponseParameters["SdkInterface"];
                }
                else
                {
                    sdkInterface = details.SdkInterface;
                }

                DranonoIntSvcLog.LogMessage(string.Format("Marking async as complete with status of {0}\r\n", status) +
                                        string.Format("    CustProfileId={0}\r\n", CustProfileId) +
                                        string.Format("    RequestID={0}\r\n", RequestID) +
                                        string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                        string.Format("    SdkInterface={0}\r\n", sdkInterface) +
                                        string.Format("    EventID={0}\r\n", eventId) +
                                        "    ServiceConnection=" + serviceConnection +
                                        DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Information,
                                        35003, true);

                // The backend is told only when the session has a user name. The "_AsyncUser"
                // suffix is removed first, so "clerk_AsyncUser" is reported as "clerk".
                if(!string.IsNullOrEmpty(response.SessionData?.UserName))
                {
                    remoteDorveRixServiceClient.CompleteAsyncEvent(CustProfileId,
                                                                response.SessionData.UserName.Replace("_AsyncUser", ""),
                                                                RequestID,
                                                                RequestSequenceID,
                                                                status);
                }

                // The local scheduler is told only about events that carry an EventID, and only
                // when a scheduler exists in this process.
                if(eventId != null && DranonoIntegrationService.Scheduler != null)
                {
                    DranonoIntSvcLog.LogMessage("Calling local scheduler to finalize scheduled event\r\n" +
                                            string.Format("    CustProfileId={0}\r\n", CustProfileId) +
                                            string.Format("    RequestID={0}\r\n", RequestID) +
                                            string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                            string.Format("    SdkInterface={0}\r\n", sdkInterface) +
                                            string.Format("    EventID={0}\r\n", eventId) +
                                            "    ServiceConnection=" + serviceConnection +
                                            DranonoIntSvcLog.ProcessInformation,
                                            EventLogEntryType.Information,
                                            35004, false);

                    try
                    {
                        // For Export and ShipExport, the post-processing messages are appended to
                        // the response's own list, so the scheduler sees both sets. The reference
                        // check skips this when both lists are the same object, which would
                        // otherwise add each message to itself.
                        if(sdkInterface == EnumSdkServices.SdkInterfaces.ShipExport ||
                            sdkInterface == EnumSdkServices.SdkInterfaces.Export)
                        {
                            if (response2?.ResponseStatus != null && response2.ResponseStatus != response.ResponseStatus)
                            {                         
                                // add any response2 status messages to the status list of response (aggregate error reported)
                                foreach (StatusData t in response2.ResponseStatus)
                                {
                                     response.ResponseStatus.Add(t);
                                }
                            }
                        }

                        DranonoIntSvcLog.LogMessage("Calling Local Scheduler PostProcessCommand\r\n" +
                                                string.Format("    CustProfileId={0}\r\n", CustProfileId) +
                                                string.Format("    RequestID={0}\r\n", RequestID) +
                                                string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
                                                string.Format("    SdkInterface={0}\r\n", sdkInterface) +
                                                string.Format("    EventID={0}\r\n", eventId) +
                                                "    ServiceConnection=" + serviceConnection +
                                                DranonoIntSvcLog.ProcessInformation,
                                                EventLogEntryType.Information,
                                                35005, true);
                        DranonoIntegrationService.Scheduler.PostProcessCommand(CustProfileId, RequestID,
                                                                           RequestSequenceID, response);
                    }
                    catch (Exception e)
                    {
                        // A scheduler failure is logged on its own. The event has already been
                        // completed on the backend and removed from the map.
                        DranonoIntSvcLog.LogException(e, 35006);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch logs anything else and does not rethrow, so callers such as the
                // orphan poll and the async task keep going. The entry stays removed from the map.
                DranonoIntSvcLog.LogException(e, 35007);
            }
        }
        
        #endregion

        #region Service Processing Methods

        /// <summary>
        /// Runs a request on the calling thread. A new Sdk is built for each call from the shared
        /// service address and this endpoint's identity. Unknown interfaces throw BrateVexException.
        /// </summary>
        private void ProcessSynchronousIntegrationRequest(Request request, out Response response)
        {
            response = null;
            string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
            string url = string.Format("{0}~{1}~{2}",
                                       Environment.MachineName,
                                       BasePort,
                                       serviceContractType);

            string serviceVersion = GetServiceVersion();

            switch (request.EventData.SdkInterface)
            {
                case EnumSdkServices.SdkInterfaces.Transaction:
                case EnumSdkServices.SdkInterfaces.TransactionImport:
                case EnumSdkServices.SdkInterfaces.TransactionExport:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).GetFrameworkTransactionList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.ProcessFrameworkImport:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessFrameworkImport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.Export:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessExport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.ShipExport:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessShipExport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.Import:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessImport(EnumSdkServices.SdkInterfaces.Import, request);
                    break;
                case EnumSdkServices.SdkInterfaces.FulfillmentAsnImport:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessImport(EnumSdkServices.SdkInterfaces.FulfillmentAsnImport, request);
                    break;
                case EnumSdkServices.SdkInterfaces.GetItems:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).GetFrameworkItemList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.GetAddresses:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).GetFrameworkAddressList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.GetPartnerNames:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).GetFrameworkPartnerNameList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.LabelExport:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).ProcessLabelExport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.SendTransactions:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).SendTransactions(request);
                    break;
                case EnumSdkServices.SdkInterfaces.SchedulerRequest:
                case EnumSdkServices.SdkInterfaces.GetSchedulerEvents:
                case EnumSdkServices.SdkInterfaces.GetSchedulerTriggers:
                case EnumSdkServices.SdkInterfaces.GetEventDetails:
                case EnumSdkServices.SdkInterfaces.GetSchedules:
                case EnumSdkServices.SdkInterfaces.GetSchedule:
                case EnumSdkServices.SdkInterfaces.InsertSchedule:
                case EnumSdkServices.SdkInterfaces.UpdateSchedule:
                case EnumSdkServices.SdkInterfaces.GetLaneGroups:
                    string user = DranonoIntegrationService.User;
                    request.EventData.RequestUser = user;
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).SchedulerRequest(request);
                    DranonoIntegrationService.UpdateSchedulerUser();
                    break;
                case EnumSdkServices.SdkInterfaces.ShipmentRegistration:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).RunReport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.GetDownloadData:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).GetIntSysActDetail(request);
                    break;
                case EnumSdkServices.SdkInterfaces.OpenScheduler:
                    request.EventData.ThisComputer = GetComputerName();
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).SchedulerRequest(request);
                    break;
                case EnumSdkServices.SdkInterfaces.TestConn:
                    response = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).TestFrameWorkConnection(request);
                    break;
                case EnumSdkServices.SdkInterfaces.OpenApplication:
                case EnumSdkServices.SdkInterfaces.KeepAlive:
                    return;//keeps view in correct state while waiting for user input.
                default:
                    throw new BrateVexException(EnumPublic.ErrorModule.WcfIntegrationServices, string.Format("{0} : {1}",
                            ERROR_REQUEST, request.EventData.SdkInterface.ToString()));
            }
        }

        /// <summary>
        /// Handler for the SDK's OnUpdateAsyncEventStatus, raised when an async event has been
        /// submitted to the backend. It moves the entry from Pending to Processing and leaves any
        /// other status untouched, so a late notice cannot undo a claim that is already Finalizing.
        /// </summary>
        private void UpdateAsyncEventStatus(object sender, AsyncEventStatusArgs e)
        {
            try
            {
                DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus\r\n" +
                                        string.Format("    RequestID={0}\r\n", e.RequestID) +
                                        string.Format("    RequestSequenceID={0}", e.RequestSequenceID),
                                        EventLogEntryType.Information,
                                        36000, false);

                Tuple<Guid, int> tuple = new Tuple<Guid, int>(e.RequestID, e.RequestSequenceID);
                EventDetails details = null;
                if(_asyncEventStatus.TryGetValue(tuple, out details))
                {
                    lock (details)
                    {
                        DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, found request in dictionary\r\n" +
                                                string.Format("    RequestID={0}\r\n", e.RequestID) +
                                                string.Format("    RequestSequenceID={0}\r\n", e.RequestSequenceID) +
                                                string.Format("    SdkInterface={0}\r\n", details.SdkInterface) +
                                                string.Format("    EventID={0}\r\n", details.EventID) +
                                                string.Format("    Status={0}", details.Status),
                                                EventLogEntryType.Information,
                                                36001, false);

                        if(details.Status == EventStatus.Pending)
                        {
                            details.Status = EventStatus.Processing;
                            DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, chang status from Pending to Processing\r\n" +
                                                    string.Format("    RequestID={0}\r\n", e.RequestID) +
                                                    string.Format("    RequestSequenceID={0}\r\n", e.RequestSequenceID) +
                                                    string.Format("    SdkInterface={0}\r\n", details.SdkInterface) +
                                                    string.Format("    EventID={0}\r\n", details.EventID) +
                                                    string.Format("    Status={0}", details.Status),
                                                    EventLogEntryType.Information,
                                                    36002, false);
                        }
                    }
                }
                else
                {
                    // An unknown key is logged as an error and ignored. The event then stays
                    // wherever the other paths put it.
                    DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, unable to locate request in dictionary\r\n" +
                                            string.Format("    RequestID={0}\r\n", e.RequestID) +
                                            string.Format("    RequestSequenceID={0}", e.RequestSequenceID),
                                            EventLogEntryType.Error,
                                            36003, false);
                }
            }
            catch(Exception ex)
            {
                DranonoIntSvcLog.LogException(ex, 36004);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. It records the event as Pending, subscribes to the SDK's
        /// status notice and runs the asynchronous SDK call for the interface. Errors become an
        /// error response through ProcessException. The finally block completes the event itself
        /// when it never left Pending, meaning the SDK never reported submitting it. Otherwise,
        /// completion is left to PostProcessCommand or the orphan poll.
        /// </summary>
        private void BeginAsynchronousEventTask(Request request)
        {
            DranonoIntSvcLog.LogMessage("Started Asynchronous Event.\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                    string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    37001, false);

            string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
            string url = string.Format("{0}~{1}~{2}",
                                       Environment.MachineName,
                                       BasePort,
                                       serviceContractType);

            string serviceVersion = GetServiceVersion();
            
            Response response = new Response();

            try
            {
                Sdk sdk = new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug);
                // Subscribing before the SDK call means a submission notice raised during the call
                // can find the entry and move it to Processing.
                sdk.OnUpdateAsyncEventStatus += UpdateAsyncEventStatus;

                Tuple<Guid, int> tuple = new Tuple<Guid, int>((Guid)request.EventData.RequestID, (int)request.EventData.RequestSequenceID);
                // ServiceConnection (machine~port~contract) and ServiceHost (upper-cased host)
                // hold the same parts as the connection key built in SetServicePath, which the
                // finally block and the orphan poll use to find the connection.
                EventDetails details = new EventDetails()
                {
                    Status = EventStatus.Pending,
                    CustProfileId = request.SessionData.CustProfileId,
                    RequestID = (Guid)request.EventData.RequestID,
                    RequestSequenceID = (int)request.EventData.RequestSequenceID,
                    ServiceConnection = url,
                    ServiceHost = new Uri(_serviceAddress).Host.ToUpper(),
                    EventID = request.EventData.EventID,
                    SdkInterface = request.EventData.SdkInterface
                };
                
                // TryAdd fails when the same (RequestID, RequestSequenceID) is already tracked.
                // The existing entry is kept and the SDK call still runs, so both runs share that
                // one entry.
                if(!_asyncEventStatus.TryAdd(tuple, details))
                {
                    DranonoIntSvcLog.LogMessage("Unable to add event into status queue.  This should never happen.\r\n" +
                                            string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                            string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                            string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                            string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                            string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                            EventLogEntryType.Warning,
                                            37002, false);
                }

                switch (request.EventData.SdkInterface)
                {
                    case EnumSdkServices.SdkInterfaces.Import:
                    case EnumSdkServices.SdkInterfaces.FulfillmentAsnImport:
                        response = sdk.ProcessImport(request.EventData.SdkInterface, request);
                        break;
                    case EnumSdkServices.SdkInterfaces.FrameworkImportAsyncEvent:
                        response = sdk.ProcessAsyncFrameworkImport(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.ShipExport:
                        response = sdk.ProcessAsyncShipExport(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.Export:

                        // Export requests must carry TxnEventArgs event data. Any other type
                        // throws InvalidCastException, which the catch below turns into an error
                        // response. The count is stored for ProcessPostProcessCommand to read.
                        int iTxnCount = ((TxnEventArgs)request.EventData).TxnCount;
                        _txnExportCounts.AddOrUpdate(request.EventData.RequestID,
                            iTxnCount,
                            (key, oldValue) => { return iTxnCount; });

                        response = sdk.ProcessAsyncExport(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.LabelExport:
                        response = sdk.ProcessAsyncLabelExport(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.SendTransactions:
                        response = sdk.SendTransactions(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.ShipmentRegistration:
                        response = sdk.RunReport(request);
                        break;
                    case EnumSdkServices.SdkInterfaces.AsyncFulfillmentExport:
                        response = sdk.ProcessAsyncFulfillmentExport(request);
                        break;
                    default:
                        throw new BrateVexException(EnumPublic.ErrorModule.WcfIntegrationServices, string.Format("{0} : {1}", 
                                ERROR_REQUEST, request.EventData.SdkInterface));
                }
            }
            catch (Exception e)
            {
                // Any failure, including the unknown-interface exception, is rewrapped with the
                // WCF integration module so ProcessException can log it and build the error
                // response.
                BrateVexException ex = new BrateVexException(EnumPublic.ErrorModule.WcfIntegrationServices, e.Message, e);
                ProcessException(ex, request, out response);
            }
            finally
            {
                EventDetails details = null;
                Tuple<Guid, int> tuple = new Tuple<Guid, int>((Guid)request.EventData.RequestID, (int)request.EventData.RequestSequenceID);
                if(_asyncEventStatus.TryGetValue(tuple, out details))
                {
                    bool shouldProcess = false;
                    lock (details)
                    {
                        // Pending at this point means the SDK never reported a submission, so no
                        // PostProcessCommand will come. This path claims the entry and finishes it
                        // directly; an entry in Processing is left for the hub or the poll.
                        if(details.Status == EventStatus.Pending)
                        {
                            details.Status = EventStatus.Finalizing;
                            shouldProcess = true;
                        }
                    }

                    if(shouldProcess)
                    {
                        DranonoIntSvcLog.LogMessage("Async event completed without being submitted to backend, most likely because there was nothing to process.\r\n" +
                                                string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                                string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                                string.Format("    RequestSequenceID={0}\r\n\r\n", request.EventData.RequestSequenceID) +
                                                string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                                string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                                EventLogEntryType.Warning,
                                                37003, false);
                        // A connection key that is not in connections throws here, inside finally,
                        // and the exception leaves the task.
                        HubConnection Connection = connections[details.SignalRKey];
                        DorveRixServiceClient remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);
                        // ProcessPostProcessCommand reads SdkInterface and EventID from
                        // ResponseParameters, so they are added from the request when the SDK
                        // response lacks them. Existing values are kept.
                        if(!response.ResponseParameters.ContainsKey("SdkInterface"))
                        {
                            response.ResponseParameters.Add("SdkInterface", request.EventData.SdkInterface);
                        }

                        if(!response.ResponseParameters.ContainsKey("EventID"))
                        {
                            response.ResponseParameters.Add("EventID", request.EventData.EventID);
                        }

                        ProcessPostProcessCommand(Connection,
                                                  details.ServiceConnection,
                                                  details.CustProfileId,
                                                  details.RequestID,
                                                  details.RequestSequenceID,
                                                  remoteDorveRixServiceClient,
                                                  response,
                                                  false);
                    }
                }
                else
                {
                    DranonoIntSvcLog.LogMessage("Unable to locate request in asyncEventStatus dictionary\r\n" +
                                            string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                            string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                            string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                            string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                            string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                            EventLogEntryType.Warning,
                                            37004, false);
                }
            }

            DranonoIntSvcLog.LogMessage("Asynchronous event finished\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                    string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    37999, false);
        }

        /// <summary>
        /// Starts the asynchronous event on a thread-pool task and returns straight away with a
        /// Success response holding one status message, while the event itself is completed later
        /// through the status map.
        /// </summary>
        private void ProcessAsyncIntegrationRequest(Request request, out Response response)
        {
            DranonoIntSvcLog.LogMessage("ProcessAsyncIntegrationRequest\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                    string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    38000, false);

            // The task is not awaited or observed. BeginAsynchronousEventTask catches its own SDK
            // errors and turns them into an error response that it completes itself.
            Task.Factory.StartNew(() => BeginAsynchronousEventTask(request));

            // For example, an event named "Nightly" of interface Export gives: The event named
            // "Nightly" (Export event) has started processing asynchronously.
            StatusData StatusData = new StatusData()
                                    {
                                        MessageData = string.Format(MSG_ASYNC_STARTED, request.EventData.AsyncEventName, request.EventData.SdkInterface),
                                        MessageType = EnumPublic.MessageType.Status
                                    };
            List<StatusData> status = new List<StatusData> { StatusData };
            // Session and control data are echoed from the request; the view and configuration
            // fields are left null, since no screen data exists yet.
            response = new Response()
                       {
                           ControlDates = request.ControlDates,
                           ResponseStatus = status,
                           WcfStatus = WcfStatus.Success,
                           Session = request.Session,
                           SessionData = request.SessionData,
                           UserControl1 = null,
                           UserControl2 = null,
                           ConfigurationData = null,
                           UserPermissions = null,
                           CustomerProfile = null,
                           MenuData = null,
                           FolderData = null
                       };
        }
        #endregion

        #region IDorveRixService Members

        /// <summary>
        /// Main entry point for SDK requests. It routes each request to the synchronous or
        /// asynchronous path by its IsAsyncEvent flag and turns every exception into an error
        /// response, so a caller always gets a Response back instead of an exception. BrateVex
        /// errors from the web interface also carry a login control.
        /// </summary>
        public void ProcessSDKRequest(Request request, out Response response)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessSDKRequest\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
                                    string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    38100, false);

            response = null;
            try
            {
                if(request.EventData.SdkInterface == EnumSdkServices.SdkInterfaces.TransactionImport)
                {
                    // back up async switch
                    var isAsync = request.EventData.IsAsyncEvent;
                    // The async flag and event name are saved and then cleared on the request
                    // before it is processed. Afterwards, the saved values are put on the returned
                    // transaction data as DoAsyncImport and AsyncEventName when that data is a
                    // dsoFrameworkTransactions object.
                    var eventName = request.EventData.AsyncEventName;

                    request.EventData.IsAsyncEvent = false;
                    request.EventData.AsyncEventName = string.Empty;

                    if(request.EventData.IsAsyncEvent)
                    {
                        ProcessAsyncIntegrationRequest(request, out response);
                    }
                    else
                    {
                        ProcessSynchronousIntegrationRequest(request, out response);
                    }

                    // restore async switch to data object independent of async process event
                    if (request.EventData.SdkInterface == EnumSdkServices.SdkInterfaces.TransactionImport)
                    {
                        // add async flag with name information to Framework data for process in import API
                        if (response.UserControl1.ControlData is BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions)
                        {
                            ((BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions)response.UserControl1.ControlData).DoAsyncImport =
                                isAsync;
                            ((BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions)response.UserControl1.ControlData).AsyncEventName =
                                eventName;
                        }
                    }
                }
                else
                {
                    if(request.EventData.IsAsyncEvent)
                    {
                        ProcessAsyncIntegrationRequest(request, out response);
                    }
                    else
                    {
                        ProcessSynchronousIntegrationRequest(request, out response);
                    }
                }
            }
            catch (BrateVexException exc)
            {
                // Whatever session data the response already had before the exception is kept, so
                // it can be restored after ProcessException replaces the response.
                SessionData oldSessionData = response != null && response.SessionData != null ?
                                             response.SessionData : null;
                ProcessException(exc, request, out response);

                // Errors from the web interface module send the caller to the TcLogin control with
                // the Login data set, keeping the earlier session data when there was any.
                if (exc.eErrorModule == EnumPublic.ErrorModule.WebInterface)
                {
                    response.UserControl1 = new UserControlData();
                    response.UserControl1.ControlName = "TcLogin";
                    response.UserControl1.DataSetName = "Login";
                    if(oldSessionData != null)
                    {
                        response.SessionData = oldSessionData;
                    }
                    // The session is marked expired only when the message matches this exact text;
                    // any other wording leaves Expired unset.
                    if (exc.Message == "Your session has expired, please login to re-establish a valid session...")
                    {
                        if(response.SessionData == null)
                        {
                            response.SessionData = new SessionData();
                        }
                        
                        response.SessionData.Expired = true;
                    }
                }
  
            }
            catch (Exception e)
            {
                // Any other exception is wrapped under the Framework module, so it is handled the
                // same way as a BrateVex error, without the login handling.
                BrateVexException ex = new BrateVexException(EnumPublic.ErrorModule.Framework, e.Message, e);
                ProcessException(ex, request, out response);
            }
            DranonoIntSvcLog.LogMessage("End ProcessSDKRequest\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}{1}", request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    38199, false);
        }

        /// <summary>
        /// Builds the error response for a failed request. It first writes the message back to the
        /// remote service as an error status unless the exception is already marked as logged, and
        /// then marks it. Failures of that write-back are swallowed so the response can still be
        /// built. DeactivateScheduler is set when the exception's Data holds that key.
        /// </summary>
        private void ProcessException(BrateVexException exc, Request request, out Response response)
        {
            DranonoIntSvcLog.LogMessage("Start ProcessException" +
                                    "\r\n    Remote Service Address=" + _serviceAddress + "\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}{1}\r\n", request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation) +
                                    string.Format("Exception:\r\n{0}", exc),
                                    EventLogEntryType.Information,
                                    38200, false);
            // bLogged stops the same exception from being written to the remote service twice when
            // it passes through here more than once.
            if (!exc.bLogged)
            {
                try
                {
                    string serviceContractType = (this is ITcIntegrationJsonService) ? "Json" : "Wcf";
                    string url = string.Format("{0}~{1}~{2}",
                                               Environment.MachineName,
                                               BasePort,
                                               serviceContractType);

                    string serviceVersion = GetServiceVersion();

                    StatusData StatusData = new StatusData();
                    StatusData.MessageType = EnumPublic.MessageType.Error;
                    StatusData.MessageData = exc.Message;

                    new Sdk(_serviceAddress, url, serviceVersion, TerminalServer, TcIntegrationConfiguration.Debug).LogStatusMessage(request.SessionData, request.ControlDates, StatusData);
                }
                catch { }
            }
            exc.bLogged = true;
            StatusData StatusData1 = new StatusData();
            StatusData1.MessageType = EnumPublic.MessageType.Error;
            StatusData1.MessageData = exc.Message;

            response = new Response();
            response.ConfigurationData = null;
            response.CustomerProfile = null;
            response.UserPermissions = null;
            response.ControlDates = request.ControlDates;
            response.SessionData = request.SessionData;
            response.WcfStatus = WcfStatus.Error;
            // Only the presence of the key counts; its value is not read.
            response.DeactivateScheduler = exc.Data.Contains("DeactivateScheduler");
            response.ResponseStatus.Add(StatusData1);

            DranonoIntSvcLog.LogMessage("End ProcessException" +
                                    "\r\n    Remote Service Address=" + _serviceAddress + "\r\n" +
                                    string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
                                    string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
                                    string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
                                    string.Format("    RequestSequenceID={0}{1}", request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation),
                                    EventLogEntryType.Information,
                                    38299, false);
        }
        #endregion

        private DorveRixServiceClient GetDorveRixServicesClient(HubConnection Connection)
        {
            string endPointConfigName = "BasicHttpBinding_IDorveRixService";
            string dorveRixServiceAddress = Connection.Url.Replace("signalr/", "DorveRixServices.svc");

            DorveRixServiceClient client;
            // An empty address falls back to the endpoint address in the named binding
            // configuration.
            if (string.IsNullOrEmpty(dorveRixServiceAddress))
            {
                client = new DorveRixServiceClient(endPointConfigName);
            }
            else
            {
                // The scheme test is made in upper case, so "https:" in any casing selects the
                // HTTPS binding.
                if (dorveRixServiceAddress.ToUpper().StartsWith("HTTPS:"))
                {
                    endPointConfigName = "BasicHttpsBinding_IDorveRixService";
                }
                client = new DorveRixServiceClient(endPointConfigName, new System.ServiceModel.EndpointAddress(dorveRixServiceAddress));
            }

            return client;
        }
    }
}
