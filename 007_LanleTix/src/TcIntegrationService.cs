/*
 * Keeps one SignalR hub connection per remote service host. It answers the hub's pushes (sign-in
 * prompts, integration requests, pre- and post-process commands) and sends results back through a
 * WCF client built for each use. SetServicePath creates or reuses a connection in the static
 * connections map, routes each hub method to a wrapper that starts a task, and starts two shared
 * timers: one checks connection state and repeats registration with backoff, the other polls for
 * async events whose post-process push never came. Synchronous requests go through
 * ProcessSDKRequest to a switch that builds a new Sdk per call, and exceptions become failed
 * Responses in ProcessException. Async events live in the static _asyncEventStatus map, moving
 * from Pending to Processing when the Sdk reports submission and to Finalizing when one caller
 * claims post-processing; each step runs under a lock on the event's EventDetails, so only one
 * caller takes the claim.
 */
namespace LanleTix
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
	using System.Windows.Forms;

	using Microsoft.AspNet.SignalR.Client;
    using Microsoft.AspNet.SignalR.Client.Transports;

	using BrateVex.Pub.Common;
    using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
    using BrateVex.Pub.Common.Events;
    using BrateVex.Pub.Common.Wcf;
    using BrateVex.Pub.Utils;
    using EldeNix.Utils;
    using LanleTix.DorveRixServices;

    using Timer = System.Timers.Timer;


    /// <summary>
    /// All connections, timers and event maps are static, so every instance of this class works on
    /// the same shared state.
    /// </summary>
    public class TcIntegrationService
    {
        /// <summary>
        /// Process-wide id from DranonoIntegrationService; it starts every connections key and is
        /// sent as the connection id when the login dialog registers.
        /// </summary>
        public string SignalRId
        {
            get
            {
                return DranonoIntegrationService.ConnectionId;
            }
        }

        /// <summary>
        /// Put in front of the interface name in the exception that both dispatch switches throw
        /// for an interface they don't handle.
        /// </summary>
        private const string ERROR_REQUEST = "Invalid Request";

        /// <summary>
        /// Set only by ProcessAsyncIntegrationRequest; the other methods declare locals of the same
        /// name, so they neither read nor change this field.
        /// </summary>
        private DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient;

        /// <summary>
        /// Fallback text for the async-started status; ProcessAsyncIntegrationRequest fills both
        /// ##...## placeholders after the localized lookup.
        /// </summary>
        private const string MSG_ASYNC_STARTED = "The event named \"##ASYNC_EVENT_NAME##\" (##SDK_INTERFACE## event) has started processing asynchronously.";

		/// <summary>
		/// Returns the connection for the address's host, and on the first call for a key creates,
		/// wires and starts it. The key is SignalRId, '~' and the upper-cased host, so an id "abc"
		/// and a host "alpha" give "abc~ALPHA". Scheme, port and path are not part of the key, so a
		/// later address on the same host gets the first connection back unchanged.
		/// </summary>
		public SignalRConnection SetServicePath(string DorveRixServiceAddress)
		{
			DranonoIntSvcLog.LogMessage("Start SetServicePath\r\n" +
				"    DorveRixServiceAddress=" + DorveRixServiceAddress +
				DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 21000, false);

			string TempSignalRAddress = DorveRixServiceAddress;

			SignalRConnection Connection = null;
			// Creation and insertion happen under this lock, so two callers with the same key
			// can't both build a connection, and the shared timers are created at most once.
			lock (connections)
			{
				// The Uri constructor throws for a relative or malformed address, which leaves the
				// method before anything is added.
				Uri OriginalSignalRAddressUri = new Uri(TempSignalRAddress);
				string SignalRKey = SignalRId + "~" + OriginalSignalRAddressUri.Host.ToUpper();

				if (!connections.ContainsKey(SignalRKey))
				{
					// The hub URL is the service address with the svc file name cut out; Replace
					// is case-sensitive, so the name in other casing stays in the URL.
					HubConnection connection = new HubConnection(TempSignalRAddress.Replace("DorveRixServices.svc", ""));

                    // With debug tracing on, all SignalR trace output goes to a text file named
                    // from the key, the process id and the current UTC short date, appended to for
                    // the same process and day.
                    if (TcIntegrationConfiguration.DebugLogSignalR)
					{
						DranonoIntSvcLog.LogMessage("Configuring SignalR Tracing for SignalRKey:" + SignalRKey + " in SetServicePath()" 
						    + DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 21001, false);

						string sSignalRLogPath = Path.Combine(BrateVex.Pub.Utils.Utils.GetHostedClientDataPath(), "AlviNor_SignalRLog");

						if (!Directory.Exists(sSignalRLogPath))
						{
							Directory.CreateDirectory(sSignalRLogPath);
						}

						string fileKey = SignalRKey;

						// The key holds the host name, so any character not allowed in a file name
						// is swapped for '_' before it becomes part of the path.
						foreach (char c in Path.GetInvalidFileNameChars())
						{
							fileKey = fileKey.Replace(c, '_');
						}

						using (Process CurrentProcess = Process.GetCurrentProcess())
						{
							// ToShortDateString follows the current culture; only '/' is replaced,
							// so a culture with other separators puts those into the file name.
							sSignalRLogPath = Path.Combine(sSignalRLogPath, 
                                string.Format("AlviNor_SignalRLogging_{0}_{1}_{2}.txt", fileKey, CurrentProcess.Id, DateTime.UtcNow.ToShortDateString().Replace('/', '_')));
						}

						// The writer stays open as the connection's TraceWriter for as long as the
						// connection lives; AutoFlush makes each trace line reach the file at
						// once.
						StreamWriter writer = new StreamWriter(sSignalRLogPath, append: true);
						writer.AutoFlush = true;

						connection.TraceLevel = TraceLevels.All;
						connection.TraceWriter = writer;

						DranonoIntSvcLog.LogMessage("SignalR Tracing in SetServicePath() configured for SignalRKey:" + fileKey 
						    + ".\r\nSignalR Tracing data will be written to "  + sSignalRLogPath 
						    + DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 21002, false);
                    }

					// The proxy name must match the hub name on the server, or none of the On
					// registrations below receive calls.
					IHubProxy proxy = connection.CreateHubProxy("IntegrationServiceHub");

					// The handlers below capture this local, so every event of this HubConnection
					// is handled with the SignalRConnection built for this key.
					Connection = new SignalRConnection(connection, proxy, SignalRId, OriginalSignalRAddressUri);

					// Both settings are configured in seconds.
					connection.TransportConnectTimeout = TimeSpan.FromSeconds(TcIntegrationConfiguration.TransportConnectTimeout);
					connection.DeadlockErrorTimeout = TimeSpan.FromSeconds(TcIntegrationConfiguration.DeadlockErrorTimeout);

					// A close schedules a restart, so a dropped connection comes back without
					// waiting for the timer to notice.
					connection.Closed += () =>
					{
						SignalRConnectionClosed(Connection);
					};

					connection.StateChanged += (StateChange obj) =>
					{
						this.SignalRStateChanged(Connection, obj);
					};

					connection.Error += (Exception e) =>
					{
						SignalRError(Connection, e);
					};

					// Each hub method only forwards to a wrapper that starts a task, so the
					// SignalR receive loop regains control at once while the modal login dialog or
					// WCF calls run on a pool thread. Parameter types must match what the server
					// sends; the profile id is a string here and an int in the request handlers.
					proxy.On("AuthenticateConnection", (string ComputerName, string CustProfileId) =>
					{
						AuthenticateConnectionWrapper(Connection, ComputerName, CustProfileId);
					});

					proxy.On("ConnectionAuthenticated", (string ComputerName, string CustProfileId, string DefaultApplicationUrl) =>
					{
						ConnectionAuthenticatedWrapper(Connection, ComputerName, CustProfileId, DefaultApplicationUrl);
					});

					proxy.On("ConnectionRejected", (string ComputerName, string ActiveComputerName) =>
					{
						ConnectionRejectedWrapper(Connection, ComputerName, ActiveComputerName);
					});

					proxy.On("ConnectionRemoved", (string ComputerName) =>
					{
						ConnectionRemovedWrapper(Connection, ComputerName);
					});

					proxy.On("ProcessIntegrationRequest", (int CustProfileId, int tempId) =>
					{
						ProcessIntegrationRequestWrapper(Connection, CustProfileId, tempId);
					});

					proxy.On("PreProcessCommand", (int CustProfileId, Guid RequestID, int RequestSequenceID) =>
					{
						PreProcessCommandWrapper(Connection, CustProfileId, RequestID, RequestSequenceID);
					});

					proxy.On("PostProcessCommand", (int CustProfileId, Guid RequestID, int RequestSequenceID) =>
					{
						PostProcessCommandWrapper(Connection, CustProfileId, RequestID, RequestSequenceID);
					});

					// Start is not awaited, so the connection is added right away whatever the
					// outcome; failures show up through the Error, StateChanged and Closed
					// handlers and the authentication timer.
					StartConnection(connection);

					connections.Add(SignalRKey, Connection);

					// The timers are static and built by the first connection only; later
					// connections are covered because the handlers loop over every entry in
					// connections. Intervals are configured in seconds, so a retry interval of 30
					// gives 30000 ms.
					if (authenticationTimer == null)
					{
						authenticationTimer = new Timer(TcIntegrationConfiguration.AuthenticationRetryInterval * 1000);
						authenticationTimer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
						{
							CheckForAndRetrySignalRAuthentication();
						});

						authenticationTimer.Start();
					}

					if(completionTimer == null)
					{
						// The orphan poll runs every OrphanPollingInterval seconds and, like the
						// authentication timer, serves all connections.
						completionTimer = new Timer(TcIntegrationConfiguration.OrphanPollingInterval * 1000);
						completionTimer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
						{
							CheckForCompletedOrphanedEvent();
						});

						completionTimer.Start();
					}

				}
				else
				{
					// The address passed in is not compared with the stored one; the existing
					// connection is returned as it is.
					Connection = connections[SignalRKey];
				}
			}

			DranonoIntSvcLog.LogMessage("End SetServicePath\r\n" +
				"    DorveRixServiceAddress=" + DorveRixServiceAddress +
				DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 21099, false);

			return Connection;
		}


		/// <summary>
		/// Picks the transport from configuration; "ALL" and any unlisted value let SignalR
		/// negotiate. The match is exact and case-sensitive, so "websockets" in lower case also
		/// falls to negotiation. The Task returned by Start is not awaited.
		/// </summary>
		private void StartConnection(Connection connection)
		{
			DranonoIntSvcLog.LogMessage("Start StartConnection\r\n" +
				"    DorveRixServiceAddress=" + connection.Url + "\r\n" + 
				"    TransportConnectionMode=" + TcIntegrationConfiguration.TransportConnectionMode +
				DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 19000, false);

			switch (TcIntegrationConfiguration.TransportConnectionMode)
			{
				case "ALL":
					connection.Start();
					break;
				case "WEBSOCKETS":
					connection.Start(new WebSocketTransport());
					break;
				case "SERVERSENTEVENTS":
					connection.Start(new ServerSentEventsTransport());
					break;
				case "LONGPOLLING":
					connection.Start(new LongPollingTransport());
					break;
				default:
					connection.Start();
					break;
			}
		}


		/// <summary>
		/// Claims each event still marked Processing, asks the server for its async response and
		/// post-processes it when the response's profile id matches the stored one; otherwise the
		/// claim is handed back and the next poll tries again. Events still Pending or already
		/// Finalizing are skipped. This lets an event finish when its PostProcessCommand push never
		/// reached this instance.
		/// </summary>
		private void CheckForCompletedOrphanedEvent()
		{
			DranonoIntSvcLog.LogMessage("Start CheckForCompletedOrphanedEvent"
				+ DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 21100, false);
			// The timer is stopped for the whole pass and restarted in finally, so a slow pass
			// doesn't overlap the next tick, which System.Timers would otherwise raise on another
			// pool thread.
			try
			{
				//pause timer
				completionTimer.Stop();

				// Enumerating a ConcurrentDictionary doesn't throw when other threads add or
				// remove entries, so events created or finished during the pass are simply seen or
				// missed.
				foreach (var kvp in _asyncEventStatus)
				{

					bool IsCompleted = false;
					var ed = kvp.Value;
					// Same lock object that PostProcessCommand, UpdateAsyncEventStatus and
					// BeginAsynchronousEventTask use, so the Processing-to-Finalizing step is
					// taken by one caller only.
					lock (ed)
					{
						if (kvp.Value.Status == EventStatus.Processing)
						{
							IsCompleted = true;
							kvp.Value.Status = EventStatus.Finalizing;
						}
					}

					if (IsCompleted)
					{
						try
						{
							// A missing key throws here, which the inner catch turns into a
							// handed-back claim.
							var connection = connections[kvp.Value.SignalRKey];

							var remoteDorveRixServiceClient = GetDorveRixServicesClient(connection);

							var response = remoteDorveRixServiceClient.GetAsyncResponse(kvp.Value.CustProfileId, kvp.Value.RequestID, kvp.Value.RequestSequenceID);

							//only want to process the post process if this is the service that initiated the original request
							if (response?.SessionData?.CustProfileId == kvp.Value.CustProfileId)
							{
								// Post-processing runs on its own task with fromSignalR false,
								// which makes ProcessPostProcessCommand log the event as found by
								// polling; that method removes the entry, so later polls no longer
								// see it.
								Task.Factory.StartNew(() =>
									ProcessPostProcessCommand(connection, kvp.Value.CustProfileId, kvp.Value.RequestID, kvp.Value.RequestSequenceID, remoteDorveRixServiceClient, response, false, kvp.Value.LanguageID)
									);
							}
							else
							{
								// The response is missing or belongs to another profile, so the
								// event goes back to Processing and is checked again on the next
								// pass.
								lock (ed)
								{
									kvp.Value.Status = EventStatus.Processing;
								}
							}
						}
						catch (Exception e)
						{
							// A failed lookup or call hands the claim back, and the loop goes on with the
							// other entries; a later poll tries this one again.
							lock (ed)
							{
								kvp.Value.Status = EventStatus.Processing;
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
				//resume timer
				completionTimer.Start();
				DranonoIntSvcLog.LogMessage("End CheckForCompletedOrphanedEvent"
					+ DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Information, 21199, false);
			}
		}

		/// <summary>
		/// Runs on each authentication-timer tick and walks every connection. A disconnected one is
		/// stopped unless it is sleeping before a restart; a connected one may be forced off a
		/// fallback transport or registered again; one stuck connecting or reconnecting is stopped
		/// once the reconnect interval has passed. The timer is stopped for the pass and restarted
		/// at the end.
		/// </summary>
		private void CheckForAndRetrySignalRAuthentication()
		{
			StopAuthenticationTimer();

			foreach (var kvp in connections)
			{
				var Connection = kvp.Value;

				// Each connection has its own try, so one failing check is logged and the others
				// still run.
				try
				{
					DranonoIntSvcLog.LogMessage(
						"CheckForAndRetrySignalRAuthentication\r\n" +
						"    Url=" + Connection.Connection.Url + "\r\n" +
						"    Transport=" + Connection.Connection.Transport?.Name + "\r\n" +
						"    ServiceConnection=" + Connection.ServiceConnection +
						DranonoIntSvcLog.ProcessInformation
						, EventLogEntryType.Information, 22008, false);


					// A disconnected connection is stopped again and skipped for this tick; one
					// with SleepBeforeConnect set is waiting in SignalRConnectionStart and is left
					// alone so its restart isn't disturbed.
					if (Connection.Connection.State == ConnectionState.Disconnected)
					{
						if (Connection.SleepBeforeConnect == false)
						{
							DranonoIntSvcLog.LogMessage(
								"SignalR connection is disconnected, attempting to reconnect.\r\n" +
								"    Url=" + Connection.Connection.Url + "\r\n" +
								"    Transport=" + Connection.Connection.Transport?.Name + "\r\n" +
								"    ServiceConnection=" + Connection.ServiceConnection +
								DranonoIntSvcLog.ProcessInformation
								, EventLogEntryType.Warning, 22007, true);

							Connection.Connection.Stop();
						}

						continue;
					}
					else if (Connection.Connection.State == ConnectionState.Connected)
					{
						// In ALL mode a connection that settled on server-sent events or long
						// polling is stopped every count-th tick so the restart can try WebSockets
						// again; with a fixed mode, or on WebSockets, the counter is cleared.
						if (TcIntegrationConfiguration.TransportConnectionMode == "ALL" && Connection.Connection.Transport.Name.ToUpper() != "WEBSOCKETS")
						{
							// Integer division: a reconnect interval of 300 s and a retry interval
							// of 30 s give count 10, so the stop comes every tenth tick, about
							// every 300 s. If the reconnect interval is below the retry interval,
							// count is 0 and the modulo below throws, which the per-connection
							// catch logs.
							int count = TcIntegrationConfiguration.TransportReconnectInterval / TcIntegrationConfiguration.AuthenticationRetryInterval;
							// The counter wraps at count×1000 to stay bounded: with count 10 it
							// runs 1 to 10000 and then back to 1, and 10000 is itself a multiple
							// of 10, so the stop rhythm holds across the wrap.
							Connection.RecheckCount = (Connection.RecheckCount % (count * 1000)) + 1;

							if (Connection.RecheckCount % count == 0)
							{
								DranonoIntSvcLog.LogMessage(
									"SignalR connection is not using WebSockets, attempting to reconnect.\r\n" +
									"    Url=" + Connection.Connection.Url + "\r\n" +
									"    Transport=" + Connection.Connection.Transport.Name + "\r\n" +
									"    ServiceConnection=" + Connection.ServiceConnection + "\r\n    " +
									DranonoIntSvcLog.ProcessInformation
										, EventLogEntryType.Warning, 22006, true);

								Connection.Connection.Stop();
								// A connection stopped here is not re-registered on this tick.
								continue;
							}
						}
						else
						{
							Connection.RecheckCount = 0;
						}

						// Registration is repeated with the credentials held on the Connection
						// until ConnectionAuthenticated sets Authenticated.
						if (!Connection.Authenticated)
						{
							DranonoIntSvcLog.LogMessage(
								"SignalR re-registering connection\r\n" +
								"    Url=" + Connection.Connection.Url + "\r\n" +
								"    Transport=" + Connection.Connection.Transport.Name + "\r\n" +
								"    ServiceConnection=" + Connection.ServiceConnection +
								DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 22001, true);

							// AuthenticationCount is cleared only when the connection reaches
							// Connected, so the backoff keeps growing across the ticks of one
							// connected session.
							Connection.AuthenticationCount++;

							bool Authenticate = false;
							// Backoff by tick count: every tick for 1–10, every 2nd for 11–30 (12,
							// 14 … 30), every 3rd for 31–60 (33 … 60), every 6th for 61–120 (66 …
							// 120), then every 12th (132, 144 …). With a 30 s interval the first
							// ten tries cover five minutes, and the later ones come every six
							// minutes.
							if (Connection.AuthenticationCount <= 10)
							{
								Authenticate = true;
							}
							else if (Connection.AuthenticationCount <= 30)
							{
								Authenticate = ((Connection.AuthenticationCount - 10) % 2) == 0;
							}
							else if (Connection.AuthenticationCount <= 60)
							{
								Authenticate = ((Connection.AuthenticationCount - 30) % 3) == 0;
							}
							else if (Connection.AuthenticationCount <= 120)
							{
								Authenticate = ((Connection.AuthenticationCount - 60) % 6) == 0;
							}
							else
							{
								Authenticate = ((Connection.AuthenticationCount - 60) % 12) == 0;
							}

							if (Authenticate)
							{

								if (TcIntegrationConfiguration.DebugEnvInfo)
								{
									// The debug environment text is encrypted and sent as an extra
									// argument only when DebugEnvInfo is on; otherwise the same
									// call goes without it. The password is encrypted just before
									// sending.
									string _encryptedDebugEnvInfo = EncryptDecrypt.Encrypt(DranonoIntSvcLog.EnvironmentInformation);
									Connection.Proxy.Invoke("RegisterServiceConnection", Connection.ConnectionID, GetServiceVersion(), Environment.MachineName, Connection.CustProfileId, Connection.UserName, EncryptDecrypt.Encrypt(Connection.Password), TcIntegrationConfiguration.Debug, _encryptedDebugEnvInfo);
								}
								else
								{
									Connection.Proxy.Invoke("RegisterServiceConnection", Connection.ConnectionID, GetServiceVersion(), Environment.MachineName, Connection.CustProfileId, Connection.UserName, EncryptDecrypt.Encrypt(Connection.Password), TcIntegrationConfiguration.Debug);
								}
							}
						}
					}
					else
					{
						// Any other state, such as connecting or reconnecting, counts ticks toward
						// TransportReconnectInterval.
						Connection.ReconnectCount++;

						//if Reconnect hasn't initiated a reconnection within the TransportReconnectInterval, lets
						//_intentionally_ call Stop() to allow you a way to force the system out of a condition it get's stuck in where it can't create transports
						//ie 'WebSockets failed to connect immediately, cancelling (we are not connected)'
						if ((Connection.ReconnectCount * TcIntegrationConfiguration.AuthenticationRetryInterval) > TcIntegrationConfiguration.TransportReconnectInterval)
						{
							DranonoIntSvcLog.LogMessage(
								"SignalR is not connected for client name: '" + Connection.ServiceConnection + "'\r\n" +
								string.Format("    ConnectionState={0}{1}\r\n", Connection.Connection.State, DranonoIntSvcLog.ProcessInformation) +
								"Stopping connection to initiate reconnection logic"
								, EventLogEntryType.Warning, 22005, true);

							Connection.ReconnectCount = 0;
							Connection.Connection.Stop();
						}
						else
						{
							DranonoIntSvcLog.LogMessage(
								"SignalR is not connected for client name: '" + Connection.ServiceConnection + "'\r\n" +
								string.Format("    ConnectionState={0}{1}\r\n", Connection.Connection.State, DranonoIntSvcLog.ProcessInformation) +
								string.Format("Reconnect will be attempted in {0} seconds",
									   TcIntegrationConfiguration.TransportReconnectInterval - (Connection.ReconnectCount * TcIntegrationConfiguration.AuthenticationRetryInterval))
								, EventLogEntryType.Warning, 22004, true);
						}
					}
				}
				catch (Exception e)
				{
					DranonoIntSvcLog.LogException(e, 22009);
				}
			}

			StartAuthenticationTimer();
		}

		/// <summary>
		/// Stop and Start only guard against a timer not yet created, logging a warning in that
		/// case.
		/// </summary>
		private void StopAuthenticationTimer()
		{
			if (authenticationTimer != null)
			{
				DranonoIntSvcLog.LogMessage(
					"StopAuthenticationTimer, stopping AuthenticationTimer" + DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Information, 41001, false);

				authenticationTimer.Stop();
			}
			else
			{
				DranonoIntSvcLog.LogMessage(
					"StopAuthenticationTimer, AuthenticationTimer is not defined" + DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Warning, 41002, false);
			}
		}

		private void StartAuthenticationTimer()
		{
			if (authenticationTimer != null)
			{
				DranonoIntSvcLog.LogMessage(
					"StartAuthenticationTimer, starting AuthenticationTimer" + DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Information, 41101, false);

				authenticationTimer.Start();
			}
			else
			{
				DranonoIntSvcLog.LogMessage(
					"StartAuthenticationTimer, AuthenticationTimer is not defined" + DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Warning, 41102, false);
			}
		}

		/// <summary>
		/// Logs the error with transport, state and client name; the connection's state is not
		/// changed here, so recovery is left to StateChanged, Closed and the timer.
		/// </summary>
		private void SignalRError(SignalRConnection _snrConnection, Exception e)
		{
			DranonoIntSvcLog.LogException(
				new Exception(
					"SignalR error has occured\r\n" +
					"    Transport=" + _snrConnection.Connection.Transport?.Name + "\r\n" +
					string.Format("    Connection State={0}\r\n", _snrConnection.Connection.State) +
					"    ServiceConnection=" + _snrConnection.ServiceConnection +
					string.Format("{0}\r\n\r\nError={1}", DranonoIntSvcLog.ProcessInformation, e)
					, e)
					, 24001);
		}

		/// <summary>
		/// Logs every transition. On reaching Connected it clears Authenticated and all retry
		/// counters, then registers the connection with the stored credentials. ConnectionRemoved
		/// also calls this with a made-up Reconnecting-to-Connected change to force a fresh
		/// registration.
		/// </summary>
		private void SignalRStateChanged(SignalRConnection Connection, StateChange obj)
		{
			DranonoIntSvcLog.LogMessage("SignalR connection has changed it's State\r\n" +
					string.Format("    OldState={0}\r\n", obj.OldState) +
					string.Format("    NewState={0}\r\n", obj.NewState) +
					"    Url=" + Connection.Connection.Url + "\r\n" +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 25001, true);

			if (obj.NewState == ConnectionState.Connected)
			{
				// The entry is logged as a warning when ALL mode settled on a transport other than
				// WebSockets, the case the timer later forces off.
				DranonoIntSvcLog.LogMessage(
					"SignalR connection established\r\n" +
					"    Url=" + Connection.Connection.Url + "\r\n" +
					"    Transport=" + Connection.Connection.Transport.Name + "\r\n" +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation
					, ((TcIntegrationConfiguration.TransportConnectionMode == "ALL" && Connection.Connection.Transport.Name.ToUpper() != "WEBSOCKETS") ? EventLogEntryType.Warning : EventLogEntryType.Information), 25002, true);

				// Authenticated stays false until the server sends ConnectionAuthenticated, so
				// until then the timer keeps re-registering with backoff.
				Connection.Authenticated = false;
				Connection.RetryCount = 0;
				Connection.RecheckCount = 0;
				Connection.ReconnectCount = 0;
				Connection.AuthenticationCount = 0;

				// When credentials are not saved, the values read are still sent once below, but
				// the Connection keeps its earlier ones for later retries.
				string _sCustProfileId = string.Empty;
				string _sUserName = string.Empty;
				string _sPassword = string.Empty;
				bool _bSaveCredentials = false;

				DranonoIntegrationService.GetConnectionInfo(Connection.ServiceConnection, out _sCustProfileId, out _sUserName, out _sPassword, out _bSaveCredentials);
				// The stored password is kept encrypted; it is decrypted here so it is encrypted only once when sent.
				try { _sPassword = EncryptDecrypt.Decrypt(_sPassword); } catch (Exception) { _sPassword = string.Empty; }
				// Saved credentials sign the connection in, so ConnectionAuthenticated saves them again and the retries use them.
				if (_bSaveCredentials)
				{
					Connection.CustProfileId = _sCustProfileId;
					Connection.UserName = _sUserName;
					Connection.Password = _sPassword;
					Connection.SaveCredentials = _bSaveCredentials;
				}

				if (TcIntegrationConfiguration.DebugEnvInfo)
				{
					string _encryptedDebugEnvInfo = EncryptDecrypt.Encrypt(DranonoIntSvcLog.EnvironmentInformation);
					Connection.Proxy.Invoke("RegisterServiceConnection", 
					    Connection.ConnectionID, GetServiceVersion(), Environment.MachineName, _sCustProfileId, _sUserName, EncryptDecrypt.Encrypt(_sPassword), TcIntegrationConfiguration.Debug, _encryptedDebugEnvInfo);
				}
				else
				{
					Connection.Proxy.Invoke("RegisterServiceConnection", 
					    Connection.ConnectionID, GetServiceVersion(), Environment.MachineName, _sCustProfileId, _sUserName, EncryptDecrypt.Encrypt(_sPassword), TcIntegrationConfiguration.Debug);
				}
			}
		}

		private void SignalRConnectionClosed(SignalRConnection _snrConnection)
		{
			DranonoIntSvcLog.LogMessage("SignalR connection has been closed.\r\n" +
				"    Url=" + _snrConnection.Connection.Url + "\r\n" +
				"    ServiceConnection=" + _snrConnection.ServiceConnection 
				+ DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 26001, true);

			// The restart runs on another task because SignalRConnectionStart can sleep for up to
			// 60 s. A connection the program stopped for good is not restarted.
			if (!_snrConnection.Stopped)
				Task.Run(() => SignalRConnectionStart(_snrConnection));
		}

		/// <summary>
		/// Waits according to RetryCount and starts the connection again: no wait on the first try,
		/// 10 s for tries 2–11, 15 s for 12–21, 30 s for 22–31 and 60 s after that. RetryCount is
		/// cleared when the state reaches Connected, so only closes with no successful connect in
		/// between grow the delay.
		/// </summary>
		private void SignalRConnectionStart(SignalRConnection _snrConnection)
		{
			// Cleared first, so the connection counts as not registered until the server confirms
			// again.
			_snrConnection.Authenticated = false;

			int DelayStart = 0;

			if (_snrConnection.RetryCount > 0)
			{
				if (_snrConnection.RetryCount <= 10)
				{
					DelayStart = 10000;
				}
				else if (_snrConnection.RetryCount <= 20)
				{
					DelayStart = 15000;
				}
				else if (_snrConnection.RetryCount <= 30)
				{
					DelayStart = 30000;
				}
				else
				{
					DelayStart = 60000;
				}

				DranonoIntSvcLog.LogMessage("Starting SignalR connection.\r\n" +
						"    Url=" + _snrConnection.Connection.Url + "\r\n" +
						"    ServiceConnection=" + _snrConnection.ServiceConnection + "\r\n" +
						string.Format("    DelayStart={0}{1}", DelayStart, DranonoIntSvcLog.ProcessInformation)
						, EventLogEntryType.Information, 26101, true);
			}
			else
			{
				DranonoIntSvcLog.LogMessage("Starting SignalR connection.\r\n" +
						"    Url=" + _snrConnection.Connection.Url + "\r\n" +
						"    ServiceConnection=" + _snrConnection.ServiceConnection +
						DranonoIntSvcLog.ProcessInformation
						, EventLogEntryType.Information, 26102, true);
			}

			try
			{
				// While the flag is set, the timer's Disconnected branch leaves this connection
				// alone; finally clears it even if the sleep is interrupted.
				_snrConnection.SleepBeforeConnect = true;

				Thread.Sleep(DelayStart);
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				_snrConnection.SleepBeforeConnect = false;
			}

			// Counted after the wait, so the next close picks the next delay band.
			_snrConnection.RetryCount++;

			DranonoIntSvcLog.LogMessage("Starting SignalR connection.\r\n" +
						"    Url=" + _snrConnection.Connection.Url + "\r\n" +
						"    ServiceConnection=" + _snrConnection.ServiceConnection +
						DranonoIntSvcLog.ProcessInformation
						, EventLogEntryType.Information, 26999, false);

			StartConnection(_snrConnection.Connection);
		}

		private void ConnectionAuthenticatedWrapper(SignalRConnection Connection, string ComputerName, string CustProfileId, string DefaultApplicationUrl)
		{
			Task.Factory.StartNew(() => ConnectionAuthenticated(Connection, ComputerName, CustProfileId, DefaultApplicationUrl));
		}

		/// <summary>
		/// Marks the connection signed in, stores its default application URL, then saves the
		/// connection info, with an empty password when SaveCredentials is off; turning saving off
		/// therefore clears a password stored earlier.
		/// </summary>
		private void ConnectionAuthenticated(SignalRConnection Connection, string ComputerName, string CustProfileId, string DefaultApplicationUrl)
		{
			DranonoIntSvcLog.LogMessage("SignalR connection has been authenticated,\r\n" +
				"    ComputerName=" + ComputerName + ",\r\n" +
				"    CustProfileId=" + CustProfileId + ",\r\n" +
				"    DefaultApplicationUrl=" + DefaultApplicationUrl + "\r\n" +
				"    ServiceConnection=" + Connection.ServiceConnection +
				DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 27001, true);

			Connection.Authenticated = true;

			Connection.DefaultApplicationUrl = DefaultApplicationUrl;

			string _sSavedCredentials = string.Empty;

			if (Connection.SaveCredentials)
			{
				// The password signed in with is stored encrypted.
				_sSavedCredentials = EncryptDecrypt.Encrypt(Connection.Password);
			}

			DranonoIntegrationService.SetConnectionInfo(Connection.ServiceConnection, Connection.CustProfileId, Connection.UserName, _sSavedCredentials, Connection.SaveCredentials);
		}

		private void ConnectionRejectedWrapper(SignalRConnection Connection, string ComputerName, string ActiveComputerName)
		{
			Task.Factory.StartNew(() => ConnectionRejected(Connection, ComputerName, ActiveComputerName));
		}

		/// <summary>
		/// Only a rejection that names this machine while another machine is active clears
		/// Authenticated, after which the timer keeps re-registering with backoff. Rejections
		/// naming other machines are only logged.
		/// </summary>
		private void ConnectionRejected(SignalRConnection Connection, string ComputerName, string ActiveComputerName)
		{
			DranonoIntSvcLog.LogMessage("SignalR connection has been rejected,\r\n" +
					"    ComputerName=" + ComputerName + ",\r\n" +
					"    ActiveComputerName=" + ActiveComputerName + "\r\n" +
					"    Url=" + Connection.Connection.Url + "\r\n" +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 28001, true);

			if (Environment.MachineName == ComputerName && Environment.MachineName != ActiveComputerName)
			{
				Connection.Authenticated = false;
			}
		}

		private void ConnectionRemovedWrapper(SignalRConnection Connection, string DeactivatedComputerName)
		{
			Task.Factory.StartNew(() => ConnectionRemoved(Connection, DeactivatedComputerName));
		}

		/// <summary>
		/// When another machine was removed, this machine runs through the Connected path again,
		/// clearing its counters and registering anew. Removal of this machine itself is only
		/// logged.
		/// </summary>
		private void ConnectionRemoved(SignalRConnection Connection, string DeactivatedComputerName)
		{
			DranonoIntSvcLog.LogMessage("SignalR connection has been removed,\r\n" +
					"    DeactivatedComputerName=" + DeactivatedComputerName + "\r\n" +
					"    Url=" + Connection.Connection.Url + "\r\n" +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 29001, false);

			if (Environment.MachineName != DeactivatedComputerName)
			{
				SignalRStateChanged(Connection, new StateChange(ConnectionState.Reconnecting, ConnectionState.Connected));
			}
		}

		private void AuthenticateConnectionWrapper(SignalRConnection Connection, string ComputerName, string CustProfileId)
		{
			Task.Factory.StartNew(() => AuthenticateConnection(Connection, ComputerName, CustProfileId));
		}

		/// <summary>
		/// Shows the login dialog when the server asks for sign-in and registers with what the user
		/// entered. The stored user name and password are offered only when the stored profile id
		/// equals the requested one, trimmed and case-insensitive, so "ab " matches "AB". A stored
		/// password that can't be decrypted is offered as empty.
		/// </summary>
		private void AuthenticateConnection(SignalRConnection Connection, string ComputerName, string CustProfileId)
		{
			string _sCustProfileId = string.Empty;
			string _sUserName = string.Empty;
			string _sPassword = string.Empty;
			bool _bSaveCredentials = false;

			DranonoIntSvcLog.LogMessage("SignalR connection requires authentication,\r\n" +
							"    ComputerName=" + ComputerName + ",\r\n" +
							"    CustProfileId=" + CustProfileId + "\r\n" +
							"    Url=" + Connection.Connection.Url + "\r\n" +
							"    ServiceConnection=" + Connection.ServiceConnection +
							DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 30001, false);

			DranonoIntegrationService.GetConnectionInfo(Connection.ServiceConnection, out _sCustProfileId, out _sUserName, out _sPassword, out _bSaveCredentials);

			if (_sCustProfileId.Trim().ToUpper() != CustProfileId.Trim().ToUpper())
			{
				_sUserName = string.Empty;
				_sPassword = string.Empty;
			}
			else if (!string.IsNullOrEmpty(_sPassword))
			{
				try
				{
					_sPassword = EncryptDecrypt.Decrypt(_sPassword);
				}
				catch (Exception)
				{
					_sPassword = string.Empty;
				}
			}

			// Cleared before the dialog, so only the server's ConnectionAuthenticated sets it
			// back.
			Connection.Authenticated = false;
			//Dialog code...
			lock (Connection)
			{
				// One dialog per connection: a second request while it is open only brings it to
				// the front and returns, leaving the first call to register.
				if (Connection.Dialog == null)
				{
					Connection.Dialog = new LoginDialog();
				}
				else
				{
					Connection.Dialog.BringToFront();
					return;
				}
			}

			// The dialog starts with the profile id the server asked for, not the stored one.
			Connection.Dialog.CustProfileId = CustProfileId;
			Connection.Dialog.Domain = Connection.ServiceDomain;
			Connection.Dialog.UserName = _sUserName;
			Connection.Dialog.Password = _sPassword;
			Connection.Dialog.SaveCredentials = _bSaveCredentials;

			//Post the login dialog..  This will block until the login box is closed. Then we check for the result from the dialog..
			if (Connection.Dialog.ShowDialog() == DialogResult.OK)
			{
				// Kept on the Connection so timer re-registrations and ConnectionAuthenticated's
				// save use what was entered.
				Connection.CustProfileId = Connection.Dialog.CustProfileId;
				Connection.UserName = Connection.Dialog.UserName;
				Connection.Password = Connection.Dialog.Password;
				Connection.SaveCredentials = Connection.Dialog.SaveCredentials;

				DranonoIntSvcLog.LogMessage("Calling SignalR RegisterServiceConnection\r\n    " +
							SignalRId + "\r\n    " +
							GetServiceVersion() + "\r\n    " +
							Environment.MachineName + "\r\n    " +
							Connection.Dialog.CustProfileId + "\r\n    " +
							Connection.Dialog.UserName + "    \r\n" +
							"********" +
							DranonoIntSvcLog.ProcessInformation
							, EventLogEntryType.Information, 30001, false);


				if (TcIntegrationConfiguration.DebugEnvInfo)
				{
					string _encryptedDebugEnvInfo = EncryptDecrypt.Encrypt(DranonoIntSvcLog.EnvironmentInformation);
					// Registers with SignalRId, whereas the timer and state-change paths send
					// Connection.ConnectionID.
					Connection.Proxy.Invoke("RegisterServiceConnection", SignalRId.ToString(), GetServiceVersion(), Environment.MachineName, Connection.Dialog.CustProfileId, Connection.Dialog.UserName, EncryptDecrypt.Encrypt(Connection.Dialog.Password), 
					    TcIntegrationConfiguration.Debug, _encryptedDebugEnvInfo);
				}
				else
				{
					Connection.Proxy.Invoke("RegisterServiceConnection", SignalRId.ToString(), GetServiceVersion(), Environment.MachineName, Connection.Dialog.CustProfileId, Connection.Dialog.UserName, EncryptDecrypt.Encrypt(Connection.Dialog.Password), 
					    TcIntegrationConfiguration.Debug);
				}
			}

			// Runs after OK and Cancel alike, so the next request opens a new dialog.
			lock (Connection)
			{
				Connection.Dialog = null;
			}
		}

		public string GetServiceVersion()
		{
			DranonoIntSvcLog.LogMessage("Start GetServiceVersion" + DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 32001, false);

			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			string sVersion = string.Format("{0:D2}.{1:D2}.{2:D2}.{3:D2}", v.Major, v.Minor, v.Build, v.Revision);

			DranonoIntSvcLog.LogMessage("End GetServiceVersion" + DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 32999, false);

			return sVersion;
		}

		public int GetServiceProcess()
		{
			return Process.GetCurrentProcess().Id;
		}

		private void ProcessIntegrationRequestWrapper(SignalRConnection Connection, int CustProfileId, int TempID)
		{
			Task.Factory.StartNew(() => ProcessIntegrationRequest(Connection, CustProfileId, TempID));
		}

		/// <summary>
		/// Handles a pushed integration request: fetches it by profile and TempID, runs it through
		/// ProcessSDKRequest and sends the response back. Nothing happens while the connection is
		/// not authenticated, and a request already taken in this process is skipped. Any exception
		/// is logged and no response is sent.
		/// </summary>
		private void ProcessIntegrationRequest(SignalRConnection Connection, int CustProfileId, int TempID)
		{
			// The duplicate-check key joins profile and TempID, so 12 and 345 give "12~345".
			string sKey = string.Format("{0}~{1}", CustProfileId, TempID);

			DranonoIntSvcLog.LogMessage("ProcessIntegrationRequest\r\n" +
					string.Format("    CustProfileId={0}\r\n", CustProfileId) +
					string.Format("    TempID={0}\r\n", TempID) +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Information, 33001, true);

			try
			{
				DranonoIntSvcLog.LogMessage("Adding " + sKey + " to active request list\r\n" +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation
					, EventLogEntryType.Information, 33002, false);

				// A request ignored while unauthenticated is not marked, so a later push runs it.
				if (!Connection.Authenticated)
				{
					DranonoIntSvcLog.LogMessage(
						"Connection had not been authenticated, ignoring request\r\n" +
						"    ServiceConnection=" + Connection.ServiceConnection +
						DranonoIntSvcLog.ProcessInformation
						, EventLogEntryType.Information, 33004, true);

					return;
				}

				// The profile~TempID key stops a repeated push for the same request from being
				// processed twice in this process.
				if (WeldaTorRequests.Add(sKey) == false)
				{
					//someone else is processing this request so don't try...
					DranonoIntSvcLog.LogMessage(string.Format("AsyncEventID {0} for CustProfileID {1} is already being processed.\r\n", TempID, CustProfileId) +
						"    ServiceConnection=" + Connection.ServiceConnection +
						DranonoIntSvcLog.ProcessInformation
						, EventLogEntryType.Warning, 33003, true);
					return;
				}

				DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);

				DranonoIntSvcLog.LogMessage("Calling GetIntegrationRequest\r\n" +
							string.Format("    CustProfileId={0}\r\n", CustProfileId) +
							string.Format("    TempID={0}\r\n", TempID) +
							"    ServiceConnection=" + Connection.ServiceConnection +
							DranonoIntSvcLog.ProcessInformation
							, EventLogEntryType.Information, 33005, true);

				// The same encrypted environment text, or null, goes with both the fetch and the
				// response.
				string sDebugEnvInfo = null;
				if (TcIntegrationConfiguration.DebugEnvInfo)
				{
					sDebugEnvInfo = EncryptDecrypt.Encrypt(DranonoIntSvcLog.EnvironmentInformation);
				}
				Request request = remoteDorveRixServiceClient.GetIntegrationRequest(CustProfileId, TempID, sDebugEnvInfo, "");

				DranonoIntSvcLog.LogRequest(request);

				if (request == null)
				{
					DranonoIntSvcLog.LogMessage("GetIntegrationRequest returned null which indicates that the event was deleted or already processed by another instance of the Integration Service" + "\r\n" +
								string.Format("    CustProfileId={0}\r\n", CustProfileId) +
								string.Format("    TempID={0}\r\n", TempID) +
								"    ServiceConnection=" + Connection.ServiceConnection +
								DranonoIntSvcLog.ProcessInformation
								, EventLogEntryType.Error, 33008, true);

					return;
				}

				Response response;

				ProcessSDKRequest(Connection, request, out response);

				DranonoIntSvcLog.LogMessage("Calling SetIntegrationResponse\r\n" +
							string.Format("    CustProfileId={0}\r\n", CustProfileId) +
							string.Format("    TempID={0}\r\n", TempID) +
							"    ServiceConnection=" + Connection.ServiceConnection +
							DranonoIntSvcLog.ProcessInformation
							, EventLogEntryType.Information, 33006, true);


				// The response language comes from the request's session data; for a synchronous
				// TransactionExport or UNDEFINED request the response sent is null.
				remoteDorveRixServiceClient.SetIntegrationResponse(CustProfileId, TempID, response, sDebugEnvInfo, request.SessionData.LanguageID);
			}
			catch (Exception e)
			{
				DranonoIntSvcLog.LogException(e, 33007);
			}
		}

		private void PreProcessCommandWrapper(SignalRConnection Connection, int CustProfileId, Guid RequestID, int RequestSequenceID)
		{
			Task.Factory.StartNew(() => PreProcessCommand(Connection, CustProfileId, RequestID, RequestSequenceID));
		}

		/// <summary>
		/// Only fetches and logs the async request; it does not touch the event map or any status.
		/// </summary>
		private void PreProcessCommand(SignalRConnection Connection, int CustProfileId, Guid RequestID, int RequestSequenceID)
		{
			DranonoIntSvcLog.LogMessage("Received PreProcessCommand\r\n" +
				string.Format("    CustProfileId={0}\r\n", CustProfileId) +
				string.Format("    RequestID={0}\r\n", RequestID) +
				string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
				"    ServiceConnection=" + Connection.ServiceConnection +
				DranonoIntSvcLog.ProcessInformation
				, EventLogEntryType.Information, 34001, true);

			var remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);

			var request = remoteDorveRixServiceClient.GetAsyncRequest(CustProfileId, RequestID, RequestSequenceID, "");

			DranonoIntSvcLog.LogRequest(request);
		}

		private void PostProcessCommandWrapper(SignalRConnection Connection, int CustProfileId, Guid RequestID, int RequestSequenceID)
		{
			Task.Factory.StartNew(() => PostProcessCommand(Connection, CustProfileId, RequestID, RequestSequenceID));
		}

		/// <summary>
		/// Post-processes an async event when the server reports the backend finished it, but only
		/// in the instance that started it (its entry is in _asyncEventStatus) and only while the
		/// entry is still Processing. A Pending entry (not yet submitted) or a Finalizing one
		/// (already claimed) is logged as already being processed.
		/// </summary>
		private void PostProcessCommand(SignalRConnection Connection, int CustProfileId, Guid RequestID, int RequestSequenceID)
		{
			//  Since we may not have initiated this request, we need to retrieve the details.
			bool bProcessPostProcess = false;
			Tuple<Guid, int> key = new Tuple<Guid, int>(RequestID, RequestSequenceID);
			EventDetails details = null;

			//  EventDetails exists in the dictionary if the execution request is being processed by the current instance
			//  Since requests are processed by all instances of the service, it is possible that two instances would run
			//  a request simultaneously, but the IntegrationEventLog makes certain that the request is only moved to processing
			//  once by only allowing one service instance to pull the row when it changes to processing status.
			if (_asyncEventStatus.TryGetValue(key, out details))
			{
				lock (details)
				{
					if (details.Status == EventStatus.Processing)
					{
						bProcessPostProcess = true;
						details.Status = EventStatus.Finalizing;
					}
				}
			}
			else
			{
				DranonoIntSvcLog.LogMessage("PostProcessCommand was received for an event that was not initiated by this instance of the Integration Service,\r\n" +
									string.Format("    CustProfileId={0},\r\n", CustProfileId) +
									string.Format("    RequestID={0},\r\n", RequestID) +
									string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
									"    ServiceConnection=" + Connection.ServiceConnection +
									DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Warning, 35003, true);

				return;
			}

			//If we are responsible, get the data and call the post processor...
			if (bProcessPostProcess)
			{
				DranonoIntSvcLog.LogMessage("Received PostProcessCommand,\r\n" +
									string.Format("    CustProfileId={0},\r\n", CustProfileId) +
									string.Format("    RequestID={0},\r\n", RequestID) +
									string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
									string.Format("    SdkInterface={0}\r\n", details.SdkInterface) +
									string.Format("    EventID={0}\r\n", details.EventID) +
									"    ServiceConnection=" + Connection.ServiceConnection +
									DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 35001, true);

				var remoteDorveRixServiceClient = GetDorveRixServicesClient(Connection);

				Response response;
				try
				{
					response = remoteDorveRixServiceClient.GetAsyncResponse(CustProfileId, RequestID, RequestSequenceID);
				}
				catch (Exception)
				{
					// The claim is handed back, so the orphan poll can still complete the event.
					lock (details)
					{
						details.Status = EventStatus.Processing;
					}
					throw;
				}

				//Process post processed code in another thread to avoid blocking calls to this
				//service.
				Task.Factory.StartNew(() =>
					ProcessPostProcessCommand(Connection, CustProfileId, RequestID, RequestSequenceID, remoteDorveRixServiceClient, response, true, details.LanguageID)
					);
			}
			else
			{
				DranonoIntSvcLog.LogMessage("PostProcessCommand is already being processed,\r\n" +
									string.Format("    CustProfileId={0},\r\n", CustProfileId) +
									string.Format("    RequestID={0},\r\n", RequestID) +
									string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
									"    ServiceConnection=" + Connection.ServiceConnection +
									DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Warning, 35002, true);
			}
		}


		/// <summary>
		/// Runs the post-processor for a finished async event and reports the final status. A
		/// heartbeat timer calls UpdateAsyncHeartbeat every AsyncHeartbeatInterval seconds until
		/// finally stops it, and its failures are only logged. fromSignalR false marks the polling
		/// and no-submission paths, which log the stored interface and event id.
		/// </summary>
		private void ProcessPostProcessCommand(SignalRConnection Connection, int CustProfileId, Guid RequestID, int RequestSequenceID,
				DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient, Response response, bool fromSignalR = false, string sLanguageID = "")
		{
			Timer heartbeat = null;

			try
			{
				// Interval configured in seconds; AutoReset is on by default, so it fires
				// repeatedly until stopped.
				heartbeat = new Timer(TcIntegrationConfiguration.AsyncHeartbeatInterval * 1000);
				heartbeat.Elapsed += (object sender, ElapsedEventArgs e) =>
				{
					try
					{
						DranonoIntSvcLog.LogMessage("Sending Heartbeat for request,\r\n" +
								string.Format("    CustProfileId={0},\r\n", CustProfileId) +
								string.Format("    RequestID={0},\r\n", RequestID) +
								string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
								"    ServiceConnection=" + Connection.ServiceConnection +
								DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 35010, true);
						remoteDorveRixServiceClient.UpdateAsyncHeartbeat(CustProfileId, RequestID, RequestSequenceID, "");
					}
					catch (Exception ex)
					{
						DranonoIntSvcLog.LogMessage("UpdateAsyncHeartbeat failed for request,\r\n" +
							string.Format("    CustProfileId={0},\r\n", CustProfileId) +
							string.Format("    RequestID={0},\r\n", RequestID) +
							string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
							"    ServiceConnection=" + Connection.ServiceConnection +
							DranonoIntSvcLog.ProcessInformation + "\r\n"+
							string.Format("Exception:\r\n{0}",ex)
							, EventLogEntryType.Error, 35011, true);
					}
				};

				heartbeat.Start();

				DranonoIntSvcLog.LogResponse(response);

				Tuple<Guid, int> key = new Tuple<Guid, int>(RequestID, RequestSequenceID);
				EventDetails OriginalRequestEventDetails = null;

				// Removed before any post-processing, whatever its outcome, so the orphan poll no
				// longer sees this event.
				_asyncEventStatus.TryRemove(key, out OriginalRequestEventDetails);

				if (!fromSignalR)
				{
					DranonoIntSvcLog.LogMessage("Received ProcessPostProcessCommand,\r\n" +
								string.Format("    CustProfileId={0},\r\n", CustProfileId) +
								string.Format("    RequestID={0},\r\n", RequestID) +
								string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
								string.Format("    SdkInterface={0}\r\n", OriginalRequestEventDetails.SdkInterface) +
								string.Format("    EventID={0}\r\n", OriginalRequestEventDetails.EventID) +
								"    ServiceConnection=" + Connection.ServiceConnection +
								DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Warning, 35001, true);
				}

                Response ppResponse = null;

					// This Sdk can raise status updates too, so its handler is hooked the same way
					// as in BeginAsynchronousEventTask.
					var remoteConnection = new Sdk( Connection.ServiceAddress, 
						Connection.ConnectionID, GetServiceVersion(), TcIntegrationConfiguration.Debug);

                remoteConnection.OnUpdateAsyncEventStatus += new Sdk.AsyncEventStatusUpdate(UpdateAsyncEventStatus);

                EnumPublic.AsyncStatus status;

				try
				{
					// TransactionExport only records the response in TxnExportStatusUpdates with
					// no post-processor; Export uses the transaction count saved when it started,
					// 0 if none; unlisted interfaces leave ppResponse null.
					switch ((EnumSdkServices.SdkInterfaces)response.ResponseParameters["SdkInterface"])
					{
						case EnumSdkServices.SdkInterfaces.TransactionExport:
							TxnExportStatusUpdates[RequestID] = response;
							break;
						case EnumSdkServices.SdkInterfaces.Export:
							int iTxnCount;
							if (!_txnExportCounts.TryGetValue(RequestID, out iTxnCount))
							{
								iTxnCount = 0;
							}
							ppResponse = remoteConnection.PostProcessExport(response, iTxnCount, true, "");
							// Removed only after PostProcessExport returns; if that call throws,
							// the count stays in the map.
							_txnExportCounts.TryRemove(RequestID, out iTxnCount);
							break;
						case EnumSdkServices.SdkInterfaces.ShipExport:
							ppResponse = remoteConnection.PostProcessShipExport(response, true);
							break;
						case EnumSdkServices.SdkInterfaces.LabelExport:
							ppResponse = remoteConnection.PostProcessLabelExport(response, true, sLanguageID);
							break;
						case EnumSdkServices.SdkInterfaces.Import:
						case EnumSdkServices.SdkInterfaces.WSImport:
							ppResponse = remoteConnection.PostProcessImport(response);
							break;
					}

					// Starting status from the backend: Completed stays Completed, anything else
					// becomes Failed.
					status = response.WcfStatus == WcfStatus.Completed ? EnumPublic.AsyncStatus.Completed : EnumPublic.AsyncStatus.Failed;

					if (ppResponse != null)
					{
						// A post-processor error message or an Error/Failed status sets Failed,
						// but a warning in the same list then sets CompletedWithWarnings; the
						// merged messages are checked again below, where an error wins.
						if (ppResponse.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Error) ||
							ppResponse.WcfStatus == WcfStatus.Error || ppResponse.WcfStatus == WcfStatus.Failed)
						{
							status = EnumPublic.AsyncStatus.Failed;
						}

						if (ppResponse.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Warning))
						{
							status = EnumPublic.AsyncStatus.CompletedWithWarnings;
						}

						if (ppResponse.ResponseStatus.Any())
						{
							// Post-processor messages are appended to the backend response, so
							// they reach the server with it.
							response.ResponseStatus.AddRange(ppResponse.ResponseStatus);
						}
					}
				}
				catch (Exception ex)
				{
					DranonoIntSvcLog.LogException(ex, 35002);

					// A post-processor exception is written to the remote status log against the
					// response's session and marks the event Failed.
					StatusData errorStatus = new StatusData { MessageData = ex.Message, MessageType = EnumPublic.MessageType.Error };
					remoteConnection.LogStatusMessage(response.SessionData, response.ControlDates, errorStatus);

					status = EnumPublic.AsyncStatus.Failed;
				}

				// Final say over status: any error message in the combined list gives Failed, else
				// any warning gives CompletedWithWarnings, else the status stays. Backend
				// Completed with a post-processor reporting one warning ends as
				// CompletedWithWarnings; the same with one error message ends as Failed.
				if (response != null)
				{
					if (response.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Error))
					{
						status = EnumPublic.AsyncStatus.Failed;
					}
					else if (response.ResponseStatus.Any(x => x.MessageType == EnumPublic.MessageType.Warning))
					{
						status = EnumPublic.AsyncStatus.CompletedWithWarnings;
					}
				}

                // The response's own EventID and SdkInterface take precedence, and the stored
                // event details fill in when they are missing.
                int? EventId = response.ResponseParameters["EventID"] != null ? (int)response.ResponseParameters["EventID"] : OriginalRequestEventDetails.EventID;

                EnumSdkServices.SdkInterfaces CurrentRequestSDKInterface;
				if (response.ResponseParameters.ContainsKey("SdkInterface")) {
					CurrentRequestSDKInterface = (EnumSdkServices.SdkInterfaces)(response.ResponseParameters["SdkInterface"]);
				}
				else {
					CurrentRequestSDKInterface = OriginalRequestEventDetails.SdkInterface;
				}

				DranonoIntSvcLog.LogMessage($"Marking async as complete with status of {status}\r\n" +
					string.Format("    CustProfileId={0}\r\n", CustProfileId) +
					string.Format("    RequestID={0}\r\n", RequestID) +
					string.Format("    RequestSequenceID={0}\r\n", RequestSequenceID) +
					string.Format("    SdkInterface={0}\r\n", CurrentRequestSDKInterface) +
					string.Format("    EventID={0}\r\n", EventId) +
					"    ServiceConnection=" + Connection.ServiceConnection +
					DranonoIntSvcLog.ProcessInformation, EventLogEntryType.Information, 35003, true);

				// Stores the result in Processing mode with the final status.
				remoteDorveRixServiceClient.SetAsyncResponse(CustProfileId, RequestID, RequestSequenceID, EnumPublic.AsyncEvents_Mode.Processing, response, status, "");

				if (!string.IsNullOrEmpty(response.SessionData?.UserName))
				{
					// Closes the event under the requesting user's name with the "_AsyncUser"
					// suffix removed, so "user1_AsyncUser" becomes "user1"; with no user name on
					// the session this call is skipped.
					remoteDorveRixServiceClient.CompleteAsyncEvent(CustProfileId, response.SessionData.UserName.Replace("_AsyncUser", ""), RequestID, RequestSequenceID, status);
				}

			}
			catch (Exception e)
			{
				DranonoIntSvcLog.LogException(e, 35007);
			}
			finally
			{
				if (heartbeat != null)
				{
					heartbeat.Stop();
				}
			}


		}

		/// <summary>
		/// Runs a request in-line by interface, each case on a new Sdk built from the connection's
		/// address and id. Scheduler requests first get the logged-in service user stamped on the
		/// request. TransactionExport and UNDEFINED leave the response null, and any unlisted
		/// interface throws a BrateVexException that ProcessSDKRequest turns into a failed
		/// response.
		/// </summary>
		private void ProcessSynchronousIntegrationRequest(SignalRConnection Connection, Request request, out BrateVex.Pub.Common.Wcf.Response response)
        {
            response = null;

			string sServiceAddress = Connection.ServiceAddress;
			string sConnectionID = Connection.ConnectionID;
			string sVersion = GetServiceVersion();

			EnumSdkServices.SdkInterfaces TypeValue = request.EventData.SdkInterface;

            switch (TypeValue)
            {
                case EnumSdkServices.SdkInterfaces.FrameWorkTxnList:
                case EnumSdkServices.SdkInterfaces.FrameWorkTxnListAchieve:
                case EnumSdkServices.SdkInterfaces.FrameWorkTxnPayloadAchieve:
                case EnumSdkServices.SdkInterfaces.SDK_FRAMEWORKTRANS:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).GetFrameworkTransactionList(request);
                    break;
                case (EnumSdkServices.SdkInterfaces.frameworkImport):
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessFrameworkImport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.Export:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessExport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.ShipExport:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessShipExport(request);
                    break;
                case (EnumSdkServices.SdkInterfaces.Import):
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessImport(EnumSdkServices.SdkInterfaces.Import, request);
                    break;
                case (EnumSdkServices.SdkInterfaces.WSImport):
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessImport(EnumSdkServices.SdkInterfaces.WSImport, request);
                    break;

                case EnumSdkServices.SdkInterfaces.FrameWorkItemList:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).GetFrameworkItemList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.FrameWorkAddressList:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).GetFrameworkAddressList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.FrameWorkPartnerList:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).GetFrameworkPartnerNameList(request);
                    break;
                case EnumSdkServices.SdkInterfaces.LabelExport:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).ProcessLabelExport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.TxnsSend:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).SendTransactions(request);
                    break;
                case EnumSdkServices.SdkInterfaces.SchedulerThresholdAdd:
                case EnumSdkServices.SdkInterfaces.SchedulerThresholdDelete:
                case EnumSdkServices.SdkInterfaces.SchedulerThresholdUpdate:
                case EnumSdkServices.SdkInterfaces.SchedulerThresholdCopy:
                case EnumSdkServices.SdkInterfaces.SchedulerThresholdRefresh:
                case EnumSdkServices.SdkInterfaces.SchedulerUpdate:
                case EnumSdkServices.SdkInterfaces.SchedulerAdd:
                case EnumSdkServices.SdkInterfaces.SchedulerDelete:
                case EnumSdkServices.SdkInterfaces.SchedulerCopy:
                    string sLoggedInUser = DranonoIntegrationService.User;
                    request.EventData.RequestUser = sLoggedInUser;
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).SchedulerRequest(request);
                    break;
                case EnumSdkServices.SdkInterfaces.IntegrationSequencerRpt:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).RunReport(request);
                    break;
                case EnumSdkServices.SdkInterfaces.SDK_SYSACTIVITY:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).GetIntSysActDetail(request);
                    break;
                case EnumSdkServices.SdkInterfaces.About:
                    // About goes through SchedulerRequest like the scheduler cases, but without
                    // setting the request user.
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).SchedulerRequest(request);
                    break;
                case EnumSdkServices.SdkInterfaces.SDK_FRAMEWORK_CONNECTION:
                    response = new Sdk(sServiceAddress, sConnectionID, sVersion, TcIntegrationConfiguration.Debug).TestFrameWorkConnection(request);
                    break;

                default:
                    throw new BrateVexException(EnumPublic.ErrorModule.IntegrationService, string.Format("{0} : {1}", ERROR_REQUEST, request.EventData.SdkInterface.ToString()));
                case EnumSdkServices.SdkInterfaces.TransactionExport:
                case EnumSdkServices.SdkInterfaces.UNDEFINED:
                    break;
            }
        }


		/// <summary>
		/// Handles the Sdk's status event: a Pending event becomes Processing, which makes it
		/// claimable by PostProcessCommand and the orphan poll. An unknown key is logged as an
		/// error, and exceptions are logged rather than passed back to the Sdk.
		/// </summary>
		private void UpdateAsyncEventStatus(object sender, AsyncEventStatusArgs e)
		{
			try
			{
				DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus\r\n" +
					string.Format("    RequestID={0}\r\n", e.RequestID) +
					string.Format("    RequestSequenceID={0}", e.RequestSequenceID),
					EventLogEntryType.Information, 36000, false);

				//concurrent dictionary, instead of locking it, lock the object within
				var key = new Tuple<Guid, int>(e.RequestID, e.RequestSequenceID);
				EventDetails oEvent = null;
				if (_asyncEventStatus.TryGetValue(key, out oEvent))
				{

					lock (oEvent)
					{

						DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, found request in dictionary\r\n" +
							string.Format("    RequestID={0}\r\n", e.RequestID) +
							string.Format("    RequestSequenceID={0}\r\n", e.RequestSequenceID) +
							string.Format("    SdkInterface={0}\r\n", oEvent.SdkInterface) +
							string.Format("    EventID={0}\r\n", oEvent.EventID) +
							string.Format("    Status={0}", oEvent.Status),
							EventLogEntryType.Information, 36001, false);

						// Only Pending moves forward; a repeated report for a Processing or
						// Finalizing event changes nothing.
						if (oEvent.Status == EventStatus.Pending)
						{
							oEvent.Status = EventStatus.Processing;

							DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, chang status from Pending to Processing\r\n" +
								string.Format("    RequestID={0}\r\n", e.RequestID) +
								string.Format("    RequestSequenceID={0}\r\n", e.RequestSequenceID) +
								string.Format("    SdkInterface={0}\r\n", oEvent.SdkInterface) +
								string.Format("    EventID={0}\r\n", oEvent.EventID) +
								string.Format("    Status={0}", oEvent.Status),
								EventLogEntryType.Information, 36002, false);
						}
					}
				}
				else
				{
					DranonoIntSvcLog.LogMessage("UpdateAsyncEventStatus, unable to locate request in dictionary\r\n" +
						string.Format("    RequestID={0}\r\n", e.RequestID) +
						string.Format("    RequestSequenceID={0}", e.RequestSequenceID),
						EventLogEntryType.Error, 36003, false);
				}
			}
			catch (Exception ex)
			{
				DranonoIntSvcLog.LogException(ex, 36004);
			}

		}

		/// <summary>
		/// Registers an async event as Pending before its work starts, keyed by RequestID and
		/// RequestSequenceID. Both ids must have values, since .Value throws on an empty Nullable.
		/// If the key is already present, the existing entry is kept and a warning is logged.
		/// </summary>
		public static void CreateEventDetails(Request request, string serviceAddress, string serviceInstance)
		{
			var key = new Tuple<Guid, int>(request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value);

			var oEvent = new EventDetails
			{
				Status = EventStatus.Pending,
				CustProfileId = request.SessionData.CustProfileId,
				RequestID = request.EventData.RequestID.Value,
				RequestSequenceID = request.EventData.RequestSequenceID.Value,
				ServiceConnection = serviceInstance,
				ServiceHost = (new Uri(serviceAddress)).Host.ToUpper(),
				EventID = request.EventData.EventID,
				SdkInterface = request.EventData.SdkInterface,
				LanguageID = request.SessionData.LanguageID

			};

			if(!_asyncEventStatus.TryAdd(key, oEvent))
			{
				DranonoIntSvcLog.LogMessage("Unable to add event into status queue.  This should never happen.\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
					string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
					, EventLogEntryType.Warning, 37002, false);
			}
		}

		/// <summary>
		/// Runs on the pool task started by ProcessAsyncIntegrationRequest: registers the event,
		/// dispatches it to the matching async Sdk call and, if the backend never reported
		/// submission, post-processes at once. An exception builds a failed response and reports it
		/// to the server in both Exception and Processing modes.
		/// </summary>
		private void BeginAsynchronousEventTask(SignalRConnection connection, Request request)
		{
			DranonoIntSvcLog.LogMessage("Started Asynchronous Event.\r\n" +
				string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
				string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
				string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
				string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
				string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
				, EventLogEntryType.Information, 37001, false);

			string sServiceAddress = connection.ServiceAddress;
			string sConnectionID = connection.ConnectionID;
			string sVersion = GetServiceVersion();
			Response response = null;

			try
			{
				var sdk = new Sdk(
					sServiceAddress, 
                    sConnectionID, 
                    sVersion, 
                    TcIntegrationConfiguration.Debug);
				
                sdk.OnUpdateAsyncEventStatus += new Sdk.AsyncEventStatusUpdate(UpdateAsyncEventStatus);

				// Registered before dispatch so the Sdk's status events find the entry.
				CreateEventDetails(request, sServiceAddress, sConnectionID);

				switch (request.EventData.SdkInterface)
				{
					case (EnumSdkServices.SdkInterfaces.Import):
					case (EnumSdkServices.SdkInterfaces.WSImport):
						response = sdk.ProcessImport(request.EventData.SdkInterface, request);
						break;

					case (EnumSdkServices.SdkInterfaces.FrameworkAsyncImport):
						response = sdk.ProcessAsyncFrameworkImport(request);
						break;

					case EnumSdkServices.SdkInterfaces.ShipExport:
						response = sdk.ProcessAsyncShipExport(request);
						break;

					case EnumSdkServices.SdkInterfaces.Export:
						// For Export, EventData must be a TxnEventArgs; any other type throws here
						// and takes the failure path. The count is kept for
						// ProcessPostProcessCommand.
						int iTxnCount = ((TxnEventArgs)request.EventData).TxnCount;
						_txnExportCounts.AddOrUpdate(request.EventData.RequestID, iTxnCount, (key, oldValue) => iTxnCount);

						response = sdk.ProcessAsyncExport(request);
						break;

					case EnumSdkServices.SdkInterfaces.LabelExport:
						response = sdk.ProcessAsyncLabelExport(request);
						break;
					case EnumSdkServices.SdkInterfaces.TxnsSend:
						response = sdk.SendTransactions(request);
						break;
					case EnumSdkServices.SdkInterfaces.IntegrationSequencerRpt:
						response = sdk.RunReport(request);
						break;
					case EnumSdkServices.SdkInterfaces.FulfillmentExport:
						response = sdk.ProcessAsyncFulfillmentExport(request);
						break;

					default:
						throw new BrateVexException(EnumPublic.ErrorModule.IntegrationService, string.Concat(ERROR_REQUEST, " : ", request.EventData.SdkInterface));
				}
			}

			catch (Exception e2)
			{
				BrateVexException brateVexException1 = new BrateVexException(EnumPublic.ErrorModule.IntegrationService, e2.Message, e2);
				ProcessException(brateVexException1, connection, request, out response);
				// Two reports with the same failed response, first in Exception mode and then in
				// Processing mode; if either throws, the error is logged and the finally still
				// runs.
				try
				{
					var remoteDorveRixServiceClient = GetDorveRixServicesClient(connection);

					remoteDorveRixServiceClient.SetAsyncResponse(request.SessionData.CustProfileId,
								request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value,
								EnumPublic.AsyncEvents_Mode.Exception, response, EnumPublic.AsyncStatus.Failed, request.SessionData.LanguageID);

					remoteDorveRixServiceClient.SetAsyncResponse(request.SessionData.CustProfileId,
								request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value,
								EnumPublic.AsyncEvents_Mode.Processing, response, EnumPublic.AsyncStatus.Failed, request.SessionData.LanguageID);
				}
				catch (Exception e3)
				{
					DranonoIntSvcLog.LogException(new Exception("Error calling SetAsyncResponse()! Exception: " + e3.ToString(), e3), 39003);
				}
			}
			finally
			{

				EventDetails oEvent = null;

				var key = new Tuple<Guid, int>(request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value);
				if( _asyncEventStatus.TryGetValue(key, out oEvent))
				{
					// An event still Pending here never got a submission report from the Sdk, so
					// this method claims it; one already Processing is left for PostProcessCommand
					// or the orphan poll.
					bool IsComplete = false;
					lock(oEvent)
					{
						if (oEvent.Status == EventStatus.Pending)
						{
							oEvent.Status = EventStatus.Finalizing;
							IsComplete = true;
						}
					}

					if (IsComplete)
					{
						DranonoIntSvcLog.LogMessage("Async event completed without being submitted to backend, most likely because there was nothing to process.\r\n" +
							string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
							string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
							string.Format("    RequestSequenceID={0}\r\n\r\n", request.EventData.RequestSequenceID) +
							string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
							string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
							, EventLogEntryType.Warning, 37003, false);

						var remoteDorveRixServiceClient = GetDorveRixServicesClient(connection);

						// Fills in parameters that the post-processor and the final report read,
						// without replacing values the Sdk already set.
						if (!response.ResponseParameters.ContainsKey("SdkInterface"))
						{
							response.ResponseParameters.Add("SdkInterface", request.EventData.SdkInterface);
						}

						if (!response.ResponseParameters.ContainsKey("RequestUser"))
						{
							response.ResponseParameters.Add("RequestUser", request.EventData.RequestUser);
						}

						if (!response.ResponseParameters.ContainsKey("EventID"))
						{
							response.ResponseParameters.Add("EventID", request.EventData.EventID);
						}

						if (!response.ResponseParameters.ContainsKey("CloudIntegrationRequest"))
						{
							response.ResponseParameters.Add("CloudIntegrationRequest", request.EventData.CloudIntegrationRequest);
						}

						if (!response.ResponseParameters.ContainsKey("CloudOnlyIntegrationRequest"))
						{
							response.ResponseParameters.Add("CloudOnlyIntegrationRequest", request.EventData.CloudOnlyIntegrationRequest);
						}

						Task.Factory.StartNew(() =>
							ProcessPostProcessCommand(connection, oEvent.CustProfileId, oEvent.RequestID, oEvent.RequestSequenceID, remoteDorveRixServiceClient, response, false, request.SessionData.LanguageID)
							);
					}
				}
				else
				{
					DranonoIntSvcLog.LogMessage("Unable to locate request in asyncEventStatus dictionary\r\n" +
							string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
							string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
							string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
							string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
							string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
							, EventLogEntryType.Warning, 37004, false);
				}
			}

			DranonoIntSvcLog.LogMessage("Asynchronous event finished\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
					string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
					, EventLogEntryType.Information, 37999, false);
		}


		/// <summary>
		/// Starts the async work on a pool task and returns at once with a Completed response
		/// carrying an "event started" message, so the caller gets an answer before the work ends,
		/// or after it if the task is quick. The message is looked up localized, with
		/// MSG_ASYNC_STARTED as fallback.
		/// </summary>
		private void ProcessAsyncIntegrationRequest(SignalRConnection connection, Request request, out Response response)
		{
			DranonoIntSvcLog.LogMessage("ProcessAsyncIntegrationRequest\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
					string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
					, EventLogEntryType.Information, 38000, false);

			Task.Factory.StartNew(() =>
			{
				BeginAsynchronousEventTask(connection, request);
			});


			//Lets now get the message for for the async message process,
			//if that isn't possible, use the hardcoded message
			remoteDorveRixServiceClient = PriraDor.GetDorveRixServiceClientInstance(connection.ServiceAddress, "BasicHttpBinding_IDorveRixService");

			BrateVex.Pub.Common.Wcf.LocalizeMessageResults locMsgResults = BrateVexServiceLocalizationUtilities.GetSingleLocalizedMessage(remoteDorveRixServiceClient,
				"MSG_ASYNC_STARTED", MSG_ASYNC_STARTED, request?.SessionData?.LanguageID, "DorveRixServices-EventMgr", "ProcessAsyncIntegrationRequest", request?.SessionData?.CustProfileId, null);

			string STATUS_MESSAGE;
			if (locMsgResults.Successful)
			{
				STATUS_MESSAGE = locMsgResults.LocalizedValue;
			}
			else
			{
				STATUS_MESSAGE = MSG_ASYNC_STARTED;
			}

			// The placeholders are filled the same way in localized and fallback text: an event
			// named "Nightly" of interface Export gives "The event named "Nightly" (Export event)
			// has started processing asynchronously."
			STATUS_MESSAGE = STATUS_MESSAGE.Replace("##ASYNC_EVENT_NAME##", request.EventData.AsyncEventName).
				Replace("##SDK_INTERFACE##", request.EventData.SdkInterface.ToString());

			StatusData statusData = new StatusData { MessageData = STATUS_MESSAGE, MessageType = EnumPublic.MessageType.Normal };
			List<StatusData> StatusList = new List<StatusData> { statusData };

			// The response carries only session, control dates and the status message; UI and
			// configuration parts are set to null.
			response = new Response
			{
				ControlDates = request.ControlDates,
				ResponseStatus = StatusList,
				WcfStatus = WcfStatus.Completed,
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

		/// <summary>
		/// Public entry for running a request: chooses async or sync handling from
		/// EventData.IsAsyncEvent and turns any exception into a failed response through
		/// ProcessException.
		/// </summary>
		public void ProcessSDKRequest(SignalRConnection connection, Request request, out Response response)
		{
			DranonoIntSvcLog.LogMessage("Start ProcessSDKRequest\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}\r\n", request.EventData.RequestSequenceID) +
					string.Format("    SdkInterface={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    EventID={0}{1}", request.EventData.EventID, DranonoIntSvcLog.ProcessInformation)
					, EventLogEntryType.Information, 38100, false);

			response = null;

			try
			{
				bool IsAsync = false;
				string AsyncEventName = string.Empty;

				/*
				 *  SPECIAL CASE: SDK_FRAMEWORKTRANS requests are always processed synchronously;
				 *  the async flags are saved here and restored on the response afterwards.
				 */
				if (request.EventData.SdkInterface == EnumSdkServices.SdkInterfaces.SDK_FRAMEWORKTRANS)
				{
					IsAsync = request.EventData.IsAsyncEvent;
					AsyncEventName = request.EventData.AsyncEventName;
					request.EventData.IsAsyncEvent = false;
					request.EventData.AsyncEventName = string.Empty;
				}

                // Set current localization values
                BrateVexServiceLocalizationShared.LanguageID = request.SessionData.LanguageID;
                BrateVexServiceLocalizationShared.CustProfileID = request.SessionData.CustProfileId;

                // IsAsyncEvent is read after the SDK_FRAMEWORKTRANS override, so that interface
                // takes the synchronous path.
                if (request.EventData.IsAsyncEvent)
                {
                    ProcessAsyncIntegrationRequest(connection, request, out response);
                }
                else
                {
                    ProcessSynchronousIntegrationRequest(connection, request, out response);
                }

                //Reset async flags...
				if (request.EventData.SdkInterface == EnumSdkServices.SdkInterfaces.SDK_FRAMEWORKTRANS &&
					response.UserControl1.ControlData is dsoFrameworkTransactions)
				{
					if (response.UserControl1.ControlData is dsoFrameworkTransactions)
					{
						((dsoFrameworkTransactions)response.UserControl1.ControlData).DoAsyncImport = IsAsync;
						((dsoFrameworkTransactions)response.UserControl1.ControlData).AsyncEventName = AsyncEventName;
					}

				}
			}
			catch (BrateVexException svcEx)
			{
				// Session data from a partly built response is kept so a failed sign-in can still
				// return it.
				SessionData responseSessionData = null;

				if ((response != null) && (response.SessionData != null))
				{
					responseSessionData = response.SessionData;
				}

				ProcessException(svcEx, connection, request, out response);

				// An authentication failure sets UserControl1 to the login view for the client.
				if (svcEx.eErrorModule == EnumPublic.ErrorModule.SDK_Authentication)
				{
					response.UserControl1 = new UserControlData
					{
						ControlName = "SelneVio",
						DataSetName = "Login"
					};

					if (responseSessionData != null)
					{
						response.SessionData = responseSessionData;
					}

					//If the client session expired, then set the sessionexpired so the client knows to switch to the
					//session is expired mode...
					if (svcEx.Message == "Your session has expired, please login to re-establish a valid session...")
					{
						// Reached only for that exact message text; a missing session is created
						// so the flag can be set.
						if (response.SessionData == null)
						{
							response.SessionData = new SessionData();
						}

						response.SessionData.Expired = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Other exceptions are wrapped with the SDK error module and then handled the same
				// way.
				BrateVexException brateVexException1 = new BrateVexException(EnumPublic.ErrorModule.SDK, ex.Message, ex);
				ProcessException(brateVexException1, connection, request, out response);
			}

			DranonoIntSvcLog.LogMessage("End ProcessSDKRequest\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}{1}"
						, request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation)
						, EventLogEntryType.Information, 38199, false);

		}

		/// <summary>
		/// Builds a failed Response for an exception and writes its message to the remote status
		/// log once; a failure while logging is swallowed.
		/// </summary>
		private void ProcessException(BrateVexException exc, SignalRConnection connection, Request request, out Response response)
		{
			DranonoIntSvcLog.LogMessage("Start ProcessException\r\n" +
					"    Remote Service Address=" + connection.ServiceAddress + "\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}{1}\r\n", request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation) +
					string.Format("Exception:\r\n{0}", exc)
					, EventLogEntryType.Information, 38200, false);

			if (!exc.bLogged)
			{
				//Log the error to the logfile...
				try
				{
					string sParentConnection = connection.ServiceAddress;
					string sParentConnectionID = connection.ConnectionID;
					string sVersion = GetServiceVersion();

					StatusData st = new StatusData();
					st.MessageType = EnumPublic.MessageType.Error;
					st.MessageData = exc.Message;

					Sdk remoteConnection = new Sdk(sParentConnection, sParentConnectionID, sVersion, TcIntegrationConfiguration.Debug);

					remoteConnection.LogStatusMessage(request.SessionData, request.ControlDates, st);
				}
				catch
				{
				}
			}

			// Set even when the remote write failed, so a later call for the same exception
			// doesn't try again.
			exc.bLogged = true;

			StatusData status = new StatusData
			{
				MessageType = EnumPublic.MessageType.Error,
				MessageData = exc.Message
			};

			// DeactivateScheduler is true when the exception's Data has that key, whatever its
			// value.
			response = new Response
			{
				ConfigurationData = null,
				CustomerProfile = null,
				UserPermissions = null,
				ControlDates = request.ControlDates,
				SessionData = request.SessionData,
				WcfStatus = WcfStatus.Failed,
				DeactivateScheduler = exc.Data.Contains("DeactivateScheduler")
			};

			response.ResponseStatus.Add(status);

			DranonoIntSvcLog.LogMessage("End ProcessException\r\n" +
					"    Remote Service Address=" + connection.ServiceAddress + "\r\n" +
					string.Format("    CustProfileId={0}\r\n", request.SessionData.CustProfileId) +
					string.Format("    Type={0}\r\n", request.EventData.SdkInterface) +
					string.Format("    RequestID={0}\r\n", request.EventData.RequestID) +
					string.Format("    RequestSequenceID={0}{1}"
						, request.EventData.RequestSequenceID, DranonoIntSvcLog.ProcessInformation)
						, EventLogEntryType.Information, 38299, false);

		}

		/// <summary>
		/// Builds a new WCF client on every call from the connection's ServiceUri; an HTTPS address
		/// in any case selects the HTTPS binding, and an empty address uses the binding's
		/// configured default endpoint.
		/// </summary>
		private DorveRixServices.DorveRixServiceClient GetDorveRixServicesClient(SignalRConnection Connection)
		{
			string Binding = "BasicHttpBinding_IDorveRixService";
			string ServiceEndPoint = Connection.ServiceUri.ToString();

			DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient;

			if (string.IsNullOrEmpty(ServiceEndPoint))
			{
				remoteDorveRixServiceClient = new DorveRixServices.DorveRixServiceClient(Binding);
			}
			else
			{
				if (ServiceEndPoint.ToUpper().StartsWith("HTTPS:"))
				{
					Binding = "BasicHttpsBinding_IDorveRixService";
				}

				remoteDorveRixServiceClient = new DorveRixServices.DorveRixServiceClient(Binding, new System.ServiceModel.EndpointAddress(ServiceEndPoint));
			}

			return remoteDorveRixServiceClient;
		}

		/// <summary>
		/// Async events by (RequestID, RequestSequenceID): added Pending by CreateEventDetails,
		/// moved to Processing by UpdateAsyncEventStatus and to Finalizing by a claim, then removed
		/// in ProcessPostProcessCommand. Status changes are made under a lock on the value.
		/// </summary>
		private static ConcurrentDictionary<Tuple<Guid, int>, EventDetails> _asyncEventStatus = new ConcurrentDictionary<Tuple<Guid, int>, EventDetails>();

		//This indicates how many txns we are exporting for a particular exportlist...
		//Only used for 'filesplit' scenarios...
		private static ConcurrentDictionary<Guid?, int> _txnExportCounts = new ConcurrentDictionary<Guid?, int>();

		/// <summary>
		/// Keyed "SignalRId~HOST"; SetServicePath reads and adds entries under a lock on this
		/// dictionary.
		/// </summary>
		private static Dictionary<string, SignalRConnection> connections = new Dictionary<string, SignalRConnection>();

		/// <summary>
		/// Holds the latest backend response for each TransactionExport RequestID; a later response
		/// for the same id replaces the earlier one.
		/// </summary>
		public static Dictionary<Guid, Response> TxnExportStatusUpdates = new Dictionary<Guid, Response>();

		/// <summary>
		/// Created by the first SetServicePath call and shared by all connections.
		/// </summary>
		private static Timer authenticationTimer = null;
		private static Timer completionTimer = null;
	}
}
