/*
 * Runs a per-user polling scheduler on a BackgroundWorker. Each cycle reloads an XML schedule
 * file, selects enabled events whose NextRunDate has passed, orders them by a type-based priority
 * and dispatches each one as an asynchronous request to the integration WCF service. Each
 * dispatched event is registered in _schEvents under its (RequestID, RequestSequenceID) key, which
 * the worker loop and PostProcessCommand share under _oQueueEvtLock. When a reply arrives through
 * PostProcessCommand, a multi-phase event moves to its next phase and any other event is
 * finalized: a next run date is computed, a finalize request is sent, and finished events get
 * LastRunDate and NextRunDate written back into the file. The worker loop waits on each event's
 * Finished flag in turn and forces finalization once the configured timeout has elapsed; Start
 * launches the loop and Stop cancels it and blocks until it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using System.Security;
using System.Windows.Forms;

using BrateVex.Pub.Common;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.DataObjects.dsoProcessShipExport;
using BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails;

using BrateVex.Pub.Utils;
using BrateVex.Pub.Log;

using EldeNix.Utils;

namespace LanleTix
{
	/// <summary>
	/// Holds the state for one scheduler user: the loaded schedule document, the session
	/// credentials, the lazily created WCF client and the table of in-flight events that callbacks
	/// look up by request key.
	/// </summary>
	public class DranonoScheduler
	{
		#region Constants

		/// <summary>
		/// Key in the application settings for the per-event wait limit. The constructor parses it
		/// with TimeSpan.TryParse and falls back to two hours.
		/// </summary>
		private const string SCH_EVT_TIMEOUT = "ScheduledEventTimeout";
		private const string MSG_SCHEDULER_START = "Scheduler Service Started Succesfully for User: {0}.";
		private const string MSG_SCHEDULER_STOP = "Scheduler stopped successfully.";
		private const string ERR_NOT_FOUND = "Unable to locate the Scheduler Data file.\r\n\r\nFile={0}\r\n\r\nException Details:\r\n\r\n{1}";
		private const string ERR_SECURITY = "Insufficient privileges to access the scheduler file.\r\n\r\nFile={0}\r\n\r\nException Details:\r\n\r\n{1}";
		private const string ERR_INITIALIZING = "Error initializing Scheduler Service.\r\n\r\nException Details:\r\n\r\n{0}";
		private const string ERR_UNKNOWN_EVENT_TYPE = "The scheduler encountered an unknown event type.  This event cannot be processed.";
		private const string ERR_UNKNOWN = "The Scheduler encountered the following error.\r\n\r\nException Details:\r\n\r\n{0}.";
		/// <summary>
		/// BuildShutdownMessage appends this text to every error that ends the worker loop. After
		/// such an error only a restart of the service brings the loop back.
		/// </summary>
		private const string ERR_SHUTTING_DOWN = "\r\n\r\nShutting down the Scheduler.  Please restart the DRANONO Integration Service to restart the Scheduler.  If the problem continues please contact customer support.";
		private const string DEACTIVATING_SCHEDULER = "Scheduler deactivating:\r\n\r\n{0}\r\n\r\nTo make this the active Scheduler please go to Administration -> Scheduler -> Configuration and adjust Machine setting and then restart the Integration Service.";
		/// <summary>
		/// Logged when lock clearing still fails after the retries in ProcessEvents. That cycle is
		/// then skipped, and the due events stay due for the next one.
		/// </summary>
		private const string ERR_CLEARING_LOCKS = "Error clearing locks before event processing.  Skipping this instance of scheduler and will resume processing on next scheduled run.  Check Activity log for more details.";
        private const string WARN_CLEARING_LOCKS = "Clearing Scheduler Locks Failed, will retry in {0} seconds.";
		private const string MSG_ERROR_REPORT = "{0}<br/><br/>";
		private const string MSG_ERROR_REPORT_FIRSTLINE = "The following errors/warnings occurred while processing Event [{0}].<br/><br/>";
		private const string MSG_ERROR_REPORT_FIRSTLINE_HTML = "<label style=\"font-family:@Arial Unicode MS; font-size:14px\">The following errors/warnings occurred while processing Event [{0}].</label><br/><br/>";
		private const string SCHEDULER_USER = "Scheduler";
		/// <summary>
		/// BuildBatchErrorEmail uses this header with the event name in both placeholders. It
		/// replaces the default header when a response carries MSG_BATCH_FAILURE_STATUS.
		/// </summary>
		private const string MSG_ERROR_SCHEDULE_EVENT_BATCH_FAILURE = "Errors occurred during the  [{0}] event.  There are no valid transactions that could be processed so the event has been canceled.  Please login to Transaction Manager and correct the issue.  If the issue is not corrected the transactions will try to be processed the next time the  [{0}] event runs.\r\n\r\n";
		/// <summary>
		/// Compared by exact string equality against each error and warning MessageData in
		/// BuildErrorMessage. Only an exact match switches the email to the batch layout.
		/// </summary>
		private const string MSG_BATCH_FAILURE_STATUS = "Errors occurred during the event.  There are no valid transactions that could be processed so the event has been canceled.  Please login to Transaction Manager and correct the issue.  If the issue is not corrected the transactions will try to be processed the next time the event runs.";
		/// <summary>
		/// The second placeholder receives EVENT_MAX_ATTEMPTS minus the attempts already made. For
		/// example, after the first failed attempt it reads 3 - 1 = 2.
		/// </summary>
		private const string EVENT_UNKNOWN_FAILURE = "An error occurred processing event '{0}'.  The Scheduler Service will attempt to process the event {1} more times before the event is skipped.";
		private const string EVENT_UNKNOWN_FAILURE_EXC = "An error occurred processing event '{0}'.\r\n\r\nError Details:\r\n{1}\r\n\r\nThe Scheduler Service will attempt to process the event {2} more times before the event is skipped.";
		private const string EVENT_WILL_RUN_NEXT = "This event will run at its next scheduled occurrence.";
		private const string EVENT_WILL_RUN_AGAIN = "The Scheduler Service will attempt to process the event '{0}' more times before the event is skipped.";
		private const string EVENT_DURATION_MAX_EXCEED = "Event duration has exceeded maximum execution duration.";
		/// <summary>
		/// Attempt ceiling per event per cycle. FinalizeEvent marks an event Finished once Attempts
		/// reaches this value, and the timeout path in ProcessEvents sets Attempts to it directly
		/// to force that outcome.
		/// </summary>
		private const int EVENT_MAX_ATTEMPTS = 3;
		/// <summary>
		/// EndType codes stored in each event's XML. GetNextRunDate reads EndDate only when EndType
		/// equals ENDTYPE_LIMITBYDATE.
		/// </summary>
		private const int ENDTYPE_NOLIMIT = 0;
		private const int ENDTYPE_LIMITBYOCCURENCES = 1;
		private const int ENDTYPE_LIMITBYDATE = 2;


		#endregion Constants

		#region Internal variables

		/// <summary>
		/// Seconds to wait between polling cycles. Start passes this value to the worker as its
		/// argument.
		/// </summary>
		private int _threadDelay = 0;
		private static object _oLockObject = new object();
		private BackgroundWorker _processEventsWorker;
		private DranonoIntegrationServiceEventLog _serviceLog;
		/// <summary>
		/// Built once from the ScheduleConfiguration element by InitializeSession. DoRequest
		/// attaches it to every request.
		/// </summary>
		private SessionData _session;
		/// <summary>
		/// Reloaded from disk at the start of each cycle. FinalizeEvent(SchedulerEventArgs) edits
		/// this document in memory and saves all of it back to the same path.
		/// </summary>
		private XDocument _schedulerData;
		private readonly string _schedulerDataUserPath;
		/// <summary>
		/// Guards every access to _schEvents. Because the field is static, every DranonoScheduler
		/// instance in the process shares the same lock object.
		/// </summary>
		private static object _oQueueEvtLock = new object();
		/// <summary>
		/// Created on the first DoRequest call and reused afterwards. Its service path is reset on
		/// every call.
		/// </summary>
		private TcIntegrationWcfService _oIntegrationWcfService;
		/// <summary>
		/// PostProcessCommand copies this flag from each non-null response. The worker loop checks
		/// it before each event and exits when it is set.
		/// </summary>
		private bool bDeactivateScheduler = false;
		/// <summary>
		/// Maximum time the worker loop waits for a dispatched event to report Finished before it
		/// forces finalization.
		/// </summary>
		private TimeSpan _schEvtAsyncTimeout;

		#endregion Internal variables

		#region Properties
		public bool TerminalServer { get; set; }

		/// <summary>
		/// Looks the event up under the queue lock and returns null when no entry has that
		/// (RequestID, RequestSequenceID) key.
		/// </summary>
		public QueuedEvent GetQueuedEventByRequestId(Tuple<Guid, int> key)
		{
			QueuedEvent qe = null;
			lock (_oQueueEvtLock)
			{
				if (_schEvents.ContainsKey(key))
				{
					qe = _schEvents[key];
				}
			}
			return qe;
		}

		/// <summary>
		/// True from RunWorkerAsync until ProcessEvents returns, whether it returns through
		/// cancellation, deactivation or a fatal error.
		/// </summary>
		public bool IsBusy
        {
            get{return this._processEventsWorker.IsBusy;}
        }
        /// <summary>
        /// GotoSleep checks this flag once per second, so that after Stop each wait in the loop
        /// ends early.
        /// </summary>
        public bool CancellationPending
        {
            get{return this._processEventsWorker.CancellationPending;}
        }

        public string SchedulerDataPath 
        {
        	get { return _schedulerDataUserPath; }
        }
        public string SchedulerUser { get; set; }
		#endregion Properties
		/// <summary>
		/// Stays true until the first full cycle completes. While it is true, ClearSchedulerLocks
		/// skips its request, because InitializeSchedulerData has just sent a ClearLocks request.
		/// </summary>
		bool _starting = true;
		/// <summary>
		/// Maps (RequestID, RequestSequenceID) to the event that issued the request.
		/// ProcessSingleEvent adds an entry for each dispatch with a new Guid and sequence 0, and
		/// PostProcessCommand removes the entry once the event is finished.
		/// </summary>
		Dictionary<Tuple<Guid, int>, QueuedEvent> _schEvents = new Dictionary<Tuple<Guid, int>, QueuedEvent>();

		#region Constructors
		/// <summary>
		/// The data path is the hosted client data path with the user name appended directly,
		/// backslashes turned into underscores. For example, the user "CORP\ops" maps to that path
		/// followed by "CORP_ops\TmSaasSchedulerData.xml".
		/// </summary>
		public DranonoScheduler(DranonoIntegrationServiceEventLog eventLog, int threadDelay, 
                            string sUser, bool bTerminalServer)
        {
			this._serviceLog = eventLog;
			this._threadDelay = threadDelay;
			_schedulerDataUserPath = Utils.GetHostedClientDataPath()
                                        + sUser.Replace(@"\", "_")
										+ @"\TmSaasSchedulerData.xml"; 

			this.SchedulerUser = sUser;
            this.TerminalServer = bTerminalServer;

			// Blocks the constructing thread for 30 seconds before the worker exists, so the
			// constructor takes at least that long to return.
			System.Threading.Thread.Sleep(30000);
            this._processEventsWorker = new BackgroundWorker();
            this._processEventsWorker.WorkerSupportsCancellation = true;
            // ProcessEvents runs on the worker's background thread, not on the thread that calls
            // Start.
            this._processEventsWorker.DoWork += new DoWorkEventHandler(ProcessEvents);
			
			// A setting of "01:30:00" gives a 90-minute limit. A missing or unparsable value logs
			// a warning and uses two hours.
			if (!TimeSpan.TryParse(ConfigurationManager.AppSettings[SCH_EVT_TIMEOUT], out _schEvtAsyncTimeout))
			{
				_serviceLog.WriteEntry("Scheduled Event Timeout could not be parsed from config. Setting to 2 hours by default.", EventLogEntryType.Warning);
				_schEvtAsyncTimeout = new TimeSpan(2, 0, 0);
			}
        }
		#endregion Constructors

		#region Thread Controls
		/// <summary>
		/// Does nothing when the worker is already running. Otherwise the worker receives
		/// _threadDelay as e.Argument, which is the number of seconds to wait between cycles.
		/// </summary>
		public void Start()
        {
            if (!this._processEventsWorker.IsBusy)
            {
                this._processEventsWorker.RunWorkerAsync(_threadDelay);
            }
        }
        /// <summary>
        /// Requests cancellation and then blocks the caller until the worker has returned from
        /// ProcessEvents.
        /// </summary>
        public void Stop()
        {
            if (this._processEventsWorker.IsBusy)
            {
                this._processEventsWorker.CancelAsync();

                while (this._processEventsWorker.IsBusy)
                {
                    this.GotoSleep(10);
                }
            }
        }
        /// <summary>
        /// Pause and Continue are plain aliases of Stop and Start. A continued worker runs
        /// InitializeScheduler again, which resends ClearLocks and rebuilds the session.
        /// </summary>
        public void Pause()
        {
            this.Stop();
        }
        public void Continue()
        {
            this.Start();
        }
		#endregion Thread Controls

        #region Process Events

		/// <summary>
		/// Worker body. It initializes once, then repeats poll, dispatch, wait and sleep until
		/// cancellation, deactivation or an exception ends it.
		/// </summary>
		private void ProcessEvents(object sender, DoWorkEventArgs e)
		{
			this._serviceLog.WriteEntry(string.Format(MSG_SCHEDULER_START, SchedulerUser), EventLogEntryType.Information);

			#region Initialize Variables

			BackgroundWorker oWorker = (BackgroundWorker)sender;

			int iThreadDelay = (int)e.Argument;

			List<QueuedEvent> scheduledEvents = null;

			#endregion Initialize Variables

			// If the file cannot be read, the session cannot be built or cancellation arrives
			// while waiting for the service process, the worker ends here without entering the
			// loop.
			if (!InitializeScheduler())
			{
				this._serviceLog.WriteEntry(MSG_SCHEDULER_STOP, EventLogEntryType.Information);
				return;
			}

			while (!oWorker.CancellationPending)
			{
				try
				{

					// Reading the file again each cycle picks up schedule changes saved by other
					// programs, together with the NextRunDate values this class saved at the end
					// of the previous events.
					LoadSchedulerData();

					scheduledEvents = GetEventsToProcess();	//assemble a list of the list of events to process which match the
															//date range and the enabled status
					if (scheduledEvents.Any() && !ClearSchedulerLocks())
					{
						// Trace of a failing retry: the first pass sleeps 60 s, retries and makes
						// iCount 2; the second pass sleeps 60 s, retries and makes iCount 3, which
						// breaks the loop. That gives at most two retries over about two minutes,
						// and none at all when the service process is not found.
						int seconds = 60;
						var bLocksCleared = false;
						int iCount = 1;
						if (IsDranonoIntSvcsRunning())
						{
							do
							{
								_serviceLog.WriteEntry(string.Format(WARN_CLEARING_LOCKS, seconds), EventLogEntryType.Warning);
								GotoSleep(seconds);
								bLocksCleared = ClearSchedulerLocks();
								iCount++;
								if (iCount >= 3)
									break;
							}
							while (!bLocksCleared);
						}
						else this._serviceLog.WriteEntry(string.Format("DranonoIntSvc in not running.  "), EventLogEntryType.Warning);

						// Skipping the cycle leaves NextRunDate untouched, so the same events are
						// selected again after iThreadDelay seconds.
						if (!bLocksCleared)
						{
							_serviceLog.WriteEntry(ERR_CLEARING_LOCKS, EventLogEntryType.Error);
							GotoSleep(iThreadDelay);
							continue;
						}
					}

					// lastProcessedIndex makes sure each event is dispatched once. Later passes
					// over the same index only wait for Finished, which FinalizeEvent sets when a
					// callback or a retry completes.
					int lastProcessedIndex = -1;
					DateTime? timeout = null;

					int idx = 0;
					while (idx < scheduledEvents.Count)
					{
						if (bDeactivateScheduler)
						{
							_serviceLog.WriteEntry(MSG_SCHEDULER_STOP, EventLogEntryType.Information);
							return;
						}

						// A finished event clears the timeout so that the next index starts its
						// own clock when it is dispatched.
						if (scheduledEvents[idx].Finished)
						{
							timeout = null;
							idx++;
							continue;
						}
						else if (timeout.HasValue && DateTime.Now > timeout)
						{
							if (TcIntegrationConfiguration.Debug)
								_serviceLog.WriteEntry(string.Format("Event {0} exceeded the scheduled event timeout, it will be forced to finalize.", scheduledEvents[idx].EventName),
								EventLogEntryType.Warning);
							timeout = null;
							// attempts >= MaxAttempts, will finalize
							scheduledEvents[idx].Attempts = EVENT_MAX_ATTEMPTS;
							FinalizeEvent(scheduledEvents[idx], null, new Exception(scheduledEvents[idx].EventName + ": " + EVENT_DURATION_MAX_EXCEED));
							continue;
						}
						if (oWorker.CancellationPending)
						{
							_serviceLog.WriteEntry(MSG_SCHEDULER_STOP, EventLogEntryType.Information);
							return;
						}
						// The timeout starts just before dispatch, so the limit measures the whole
						// run, including the time ProcessSingleEvent spends on immediate retries.
						if (idx != lastProcessedIndex)
						{
							lastProcessedIndex = idx;
							timeout = DateTime.Now.Add(_schEvtAsyncTimeout);
							// A false result means the service asked this scheduler to deactivate.
							// The worker then ends without logging the stop message.
							if (!ProcessSingleEvent(scheduledEvents[idx]))
							{
								return;
							}
							if (TcIntegrationConfiguration.Debug)
							{
								_serviceLog.WriteEntry(string.Format("Scheduler started processing event: {0}", scheduledEvents[idx].EventName));
							}
						}
						// Polls every five seconds for the callback to mark the event finished.
						// GotoSleep ends early on cancellation, and the next pass then returns.
						GotoSleep(5);
					}

					if (TcIntegrationConfiguration.Debug && scheduledEvents.Count > 0)
					{
						_serviceLog.WriteEntry("Scheduled events all finished processing.");
					}
					scheduledEvents = null;

					this.GotoSleep(iThreadDelay);

					// Set only after a complete cycle, so a cycle that ends through continue keeps
					// lock clearing suppressed.
					_starting = false;
				}
				catch (FileNotFoundException fnfe)
				{
					_serviceLog.WriteEntry(BuildShutdownMessage(string.Format(ERR_NOT_FOUND, GetSchedulerDataFileName(), fnfe.ToString())),
						EventLogEntryType.Error);
					return;
				}
				catch (DirectoryNotFoundException dnfe)
				{
					_serviceLog.WriteEntry(BuildShutdownMessage(string.Format(ERR_NOT_FOUND, GetSchedulerDataFileName(), dnfe.ToString())),
						EventLogEntryType.Error);
					return;
				}
				catch (UnauthorizedAccessException uae)
				{
					_serviceLog.WriteEntry(BuildShutdownMessage(string.Format(ERR_SECURITY, GetSchedulerDataFileName(), uae.ToString())),
						EventLogEntryType.Error);
					return;
				}
				catch (SecurityException se)
				{
					_serviceLog.WriteEntry(BuildShutdownMessage(string.Format(ERR_SECURITY, GetSchedulerDataFileName(), se.ToString())),
						EventLogEntryType.Error);
					return;
				}
				catch (Exception ex)
				{
					_serviceLog.WriteEntry(BuildShutdownMessage(string.Format(ERR_UNKNOWN, ex.ToString())),
						EventLogEntryType.Error);
					return;
				}
			}

			_serviceLog.WriteEntry(MSG_SCHEDULER_STOP, EventLogEntryType.Information);
		}
		private string BuildShutdownMessage(string message)
        {
            return string.Format("{0}{1}", message, ERR_SHUTTING_DOWN);
        }

        /// <summary>
        /// Sleeps in one-second steps and checks cancellation before each step, so a long delay
        /// ends within about a second of Stop. A value of zero or less returns at once.
        /// Application.DoEvents processes pending window messages for the calling thread.
        /// </summary>
        private void GotoSleep(int delayInSeconds)
        {
            for (int i = 0; i < delayInSeconds; i++)
            {
                if(this.CancellationPending)
                    break;

                Thread.Sleep(TimeSpan.FromSeconds(1));
                Application.DoEvents();
            }
        }

        #region Scheduler related methods

        /// <summary>
        /// Reads UserName, Password and CustProfileId from Scheduler/ScheduleConfiguration,
        /// decrypting the password. A missing element raises NullReferenceException, and a
        /// non-numeric profile id raises FormatException; InitializeScheduler catches both and logs
        /// them as initialization errors.
        /// </summary>
        private void InitializeSession()
        {
            if (_schedulerData == null)
            {
                LoadSchedulerData();
            }

            _session = new SessionData();

            XElement cfgNode = _schedulerData.Element(SCHEDULER_USER).Element("ScheduleConfiguration");
            _session.UserName = cfgNode.Element("UserName").Value;
            _session.Password = EncryptDecrypt.Decrypt(cfgNode.Element("Password").Value);
            _session.CustProfileId = Convert.ToInt32(cfgNode.Element("CustProfileId").Value);

        }

        /// <summary>
        /// Waits in 15-second steps until the integration service process appears, then sends a
        /// single ClearLocks request and ignores its response. The method returns false only when
        /// cancellation arrives before the process is found, and exceptions from the request
        /// propagate to InitializeScheduler.
        /// </summary>
        private bool InitializeSchedulerData()
        {
            bool validDranonoDataExists = false;

            SchedulerEventArgs schArg;
                

            while (!this.CancellationPending && !validDranonoDataExists)
            {
                if (IsDranonoIntSvcsRunning())
                {
                    schArg = new SchedulerEventArgs();
                    schArg.schedulerEvt = EnumPublic.SchedulerEvent.ClearLocks;
                    schArg.SdkInterface = EnumSdkServices.SdkInterfaces.SchedulerService;
                    schArg.ClearLocks = true;
                    DoRequest(schArg);   
                    validDranonoDataExists = true;
                }
                else
                    GotoSleep(15);
            }
            return validDranonoDataExists;
        }

        /// <summary>
        /// Returns true only when the session has been built and the ClearLocks request sent.
        /// Errors are logged without the shutdown suffix, and the method then returns false, which
        /// stops the worker before its first cycle.
        /// </summary>
        private bool InitializeScheduler()
        {
            bool initialized = false;

            try
            {
                InitializeSession();

                if (!InitializeSchedulerData())
                {
                    return initialized;
                }

                initialized = true;
            }
            catch (FileNotFoundException fnfe)
            {
                _serviceLog.WriteEntry(string.Format(ERR_NOT_FOUND, GetSchedulerDataFileName(), fnfe.ToString()),
                    EventLogEntryType.Error);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                _serviceLog.WriteEntry(string.Format(ERR_NOT_FOUND, GetSchedulerDataFileName(), dnfe.ToString()),
                    EventLogEntryType.Error);
            }
            catch (UnauthorizedAccessException uae)
            {
                _serviceLog.WriteEntry(string.Format(ERR_SECURITY, GetSchedulerDataFileName(), uae.ToString()),
                    EventLogEntryType.Error);
            }
            catch (SecurityException se)
            {
                _serviceLog.WriteEntry(string.Format(ERR_SECURITY, GetSchedulerDataFileName(), se.ToString()),
                    EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                _serviceLog.WriteEntry(string.Format(ERR_INITIALIZING, ex.ToString()),
                    EventLogEntryType.Error);
            }

            return initialized;
        }

        /// <summary>
        /// The service path is read from ScheduleConfiguration/DorveRixServices on every call, so a
        /// changed value in a reloaded file applies to the next request. RequestUser is written
        /// onto the caller's own event args object before the request is sent.
        /// </summary>
        private Response DoRequest(BaseEventArgs eventArg)
        {
            if (_oIntegrationWcfService == null)
            {
                _oIntegrationWcfService = new TcIntegrationWcfService();
                _oIntegrationWcfService.SetServicePath(GetScheduleConfigurationValue("DorveRixServices"));
            }

            _oIntegrationWcfService.SetServicePath(GetScheduleConfigurationValue("DorveRixServices"));
            
            Request request = new Request();
            request.SessionData = _session;
            request.EventData = eventArg;
			request.EventData.RequestUser = SchedulerUser;
            Response response ;
            _oIntegrationWcfService.ProcessIntegrationRequest(request, out response);

            return response;
        }

        /// <summary>
        /// Matches process names case-insensitively by upper-casing both sides. The service counts
        /// as running if a process with either of the two names exists.
        /// </summary>
        private bool IsDranonoIntSvcsRunning()
        {
			bool x64 = Process.GetProcesses().Any(p => p.ProcessName.ToUpper() == "DranonoIntSvcs".ToUpper());
			bool x86 = Process.GetProcesses().Any(p => p.ProcessName.ToUpper() == "DranonoIntSvcs-x64".ToUpper());
			return (x64 || x86);
      }

        /// <summary>
        /// This will return priority of the event.
        /// Lower priority number indicates more priority of the event, thus it will be executed first.
        /// </summary>
        /// <param name="eventTypeId"></param>
        /// <returns></returns>
        private int CalculateEventPriority(int eventTypeId)
        {
            // By priority
            switch (eventTypeId)
            {
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND:
                    return 1;   // highest
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT:
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_ADV:
                    return 3;	// higher
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_EXPORT:
                    return 4; // default
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
                    return 3;	// higher
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_SHIP_EXPORT:
                    return 7; //whenever
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_SHIP_IMPORT:
                    return 8; //whenever
                case SCHEDULER_DEFINITIONS.EVENT_TYPE_RUN_REPORT:
                    return 9; //lowest
            }
            // Event types without a case, such as the types defined in SAAS_SCHEDULER_DEFINITIONS,
            // get -1. That value sorts ahead of the send priority of 1, so those events are
            // dispatched first.
            return -1;
        }

        private string GetSchedulerDataFileName()
        {
        	return _schedulerDataUserPath;
        }

        /// <summary>
        /// XDocument.Load raises FileNotFoundException, DirectoryNotFoundException or
        /// UnauthorizedAccessException for an unreadable path. ProcessEvents and
        /// InitializeScheduler turn these into the ERR_NOT_FOUND and ERR_SECURITY messages.
        /// </summary>
        private void LoadSchedulerData()
        {
            _schedulerData = XDocument.Load(GetSchedulerDataFileName());
        }

        /// <summary>
        /// Each ScheduledEvents element anywhere in the document is one event. An event is due when
        /// it has a NextRunDate no later than now and IsEnabled is true; for example, NextRunDate
        /// 09:00 with the time now 09:05 is due. Because of short-circuit evaluation, IsEnabled is
        /// read only when NextRunDate exists, so events whose NextRunDate was removed are skipped
        /// before that check. OrderBy is stable, so events with equal priority keep their file
        /// order.
        /// </summary>
        private List<QueuedEvent> GetEventsToProcess()
        {
            var events = _schedulerData.Descendants("ScheduledEvents")
                .Where(xmlElement => (xmlElement.Element("NextRunDate") != null
                                            && Convert.ToDateTime(xmlElement.Element("NextRunDate").Value) <= DateTime.Now)
                                             && Convert.ToBoolean(xmlElement.Element("IsEnabled").Value))
                .Select(xmlElement => new QueuedEvent
                {
                    EventId = Convert.ToInt32(xmlElement.Element("EventId").Value),
                    EventTypeId = Convert.ToInt32(xmlElement.Element("EventTypeId").Value),
                    EventName = xmlElement.Element("EventName").Value,
                    ErrorEmailNotification = Convert.ToBoolean(xmlElement.Element("EmailNotification").Value),
                    WarningEmailNotification = Convert.ToBoolean(xmlElement.Element("WarningEmailNotification").Value),
                    SendTo = xmlElement.Element("SendTo").Value,
                    NextRunDate = Convert.ToDateTime(xmlElement.Element("NextRunDate").Value),
                    Priority = CalculateEventPriority(Convert.ToInt32(xmlElement.Element("EventTypeId").Value)),
                    Attempts = 0,
                    Finished = false,
                    EventSettings = xmlElement.Element("EventSettings").Value
                })
                .OrderBy(r => r.Priority);

                return events.ToList();
        }

        /// <summary>
        /// Returns an empty string when the key is absent, except for CloudCustomer. That key
        /// starts as "False" and is read from ScheduleConfiguration only when IsCloud parses as
        /// true. For example, IsCloud "true" with CloudCustomer "True" yields "True", while a
        /// missing IsCloud yields "False", so Convert.ToBoolean callers never receive an empty
        /// string for that key.
        /// </summary>
        string GetScheduleConfigurationValue(string sKey)
        {
            string sValue = string.Empty;

            if (this._schedulerData == null)
            {
                LoadSchedulerData();
            }

			bool isCloud = true;
			if (sKey == "CloudCustomer")
			{
				sValue = "False";
				// IsCloud is taken from the first ScheduledEvents element under Scheduler. An
				// absent element is treated as "False".
				XElement isCloudNode = _schedulerData.Element(SCHEDULER_USER).Element("ScheduledEvents").Element("IsCloud");
				Boolean.TryParse(isCloudNode == null ? "False" : isCloudNode.Value, out isCloud);
			}
			

			if (isCloud)
			{
				XElement node = this._schedulerData.Element(SCHEDULER_USER).Element("ScheduleConfiguration").Element(sKey);
				if (node != null)
				{
					sValue = node.Value;
				}
			}
            
            return sValue;
        }

		/// <summary>
		/// Every call without skipInitialization registers the event under a new Guid with sequence
		/// 0 and counts one more attempt. That includes the phase advance made by
		/// PostProcessCommand and the retries made here.
		/// </summary>
		private bool ProcessSingleEvent(QueuedEvent scheduledEvent, bool skipInitialization = false)
		{
			Response response = null;
			Exception exc = null;

			try
			{
				if (!skipInitialization)
				{
					Guid reqId = Guid.NewGuid();
					scheduledEvent.RequestID = reqId;
					scheduledEvent.RequestSequenceID = 0;
					// Registration happens under the lock because PostProcessCommand reads and
					// removes entries under the same lock. A fresh Guid keeps Dictionary.Add from
					// meeting a duplicate key.
					lock (_oQueueEvtLock)
					{
						var t = new Tuple<Guid, int>(scheduledEvent.RequestID, scheduledEvent.RequestSequenceID);
						_schEvents.Add(t, scheduledEvent);
					}

					scheduledEvent.Attempts++;
				}

				// Multi-phase types pick their request from EventPhase. Phase 0 imports, and phase
				// 1 sends or fulfills after PostProcessCommand has advanced the phase following a
				// successful phase-0 reply.
				switch (scheduledEvent.EventTypeId)
				{
					//Imports
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_SEND:
						response = Send(scheduledEvent);
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT:
						response = Import(scheduledEvent); // Asynch No phases, just import
						break;
					case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS:
						response = Import(scheduledEvent, EnumPublic.ImportProcessingMode.AdapterOnlyPostProcess); // Asynch No phases, just import
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_ADV:
						response = Import(scheduledEvent, EnumPublic.ImportProcessingMode.FrameworkOnly); // Asynch No phases, just import
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
						if (scheduledEvent.EventPhase == 0)
						{
							response = Import(scheduledEvent, EnumPublic.ImportProcessingMode.FrameworkOnly); // Asynch Phase 0
						}
						else
						{
							response = ExportToFulfill(scheduledEvent); // Asynch Phase 1
						}
						break;
					case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_EXP_FUL_TASK:
						response = ExportToFulfill(scheduledEvent); // Asynch Launch Fulfillment in phase 0
						break;
					//Exports
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_EXPORT:
						response = Export(scheduledEvent);
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
						if (scheduledEvent.EventPhase == 0)
						{
							response = Import(scheduledEvent, EnumPublic.ImportProcessingMode.All); // Asynch Phase 0
						}
						else
						{
							response = Send(scheduledEvent);
						}
						break;
					case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS_EXPORT:
						if (scheduledEvent.EventPhase == 0)
						{
							response = Import(scheduledEvent, EnumPublic.ImportProcessingMode.AdapterOnlyPostProcess); // Asynch Phase 0
						}
						else
						{
							response = Send(scheduledEvent);
						}
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_SHIP_EXPORT:
						response = ShipExport(scheduledEvent);
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_SHIP_IMPORT:
						response = ShipImport(scheduledEvent);
						break;
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_RUN_REPORT:
						response = RunReport(scheduledEvent);
						break;
					default:
						// An unknown type is handled like any failed attempt. The catch below logs
						// it, and the event is retried until Attempts reaches EVENT_MAX_ATTEMPTS.
						throw new Exception(ERR_UNKNOWN_EVENT_TYPE);
				}

				// Deactivation skips finalization and returns false, which makes ProcessEvents
				// exit. The first status message is logged as the reason.
				if (response.DeactivateScheduler)
				{
					this._serviceLog.WriteEntry(string.Format(DEACTIVATING_SCHEDULER, response.ResponseStatus[0].MessageData), EventLogEntryType.Warning);
					return false;
				}

			}
			catch (Exception ex)
			{
				// Example: a first attempt that throws leaves Attempts at 1, so the log says 2
				// more attempts remain.
				exc = ex;

				//send activity log mesage stating something about the whole event failed
				this._serviceLog.WriteEntry(BuildErrorMessage(scheduledEvent.EventName,
					(EVENT_MAX_ATTEMPTS - scheduledEvent.Attempts), ex),
					EventLogEntryType.Error);
				
			}

			// Retries immediately by recursion when finalization leaves the event unfinished.
			// Trace: three throwing attempts leave Attempts at 3, so FinalizeEvent marks the event
			// Finished and writes its dates, and the outer call still returns true.
			if (exc != null)
			{
				FinalizeEvent(scheduledEvent, response, exc);
				if (!scheduledEvent.Finished)
					ProcessSingleEvent(scheduledEvent, false);
			}

			// Returns true for success and for exhausted failures alike. Only deactivation returns
			// false.
			return true;
		}

        /// <summary>
        /// Builds an asynchronous send request carrying the event's request key, so the later
        /// completion reaches PostProcessCommand under the same (RequestID, RequestSequenceID). The
        /// second phase of the two multi-phase send types is labelled " (Send Phase)".
        /// </summary>
        private Response Send(QueuedEvent scheduledEvent)
        {
            
            TxnEventArgs txnEventArg = new TxnEventArgs();

            txnEventArg.TxnEvt = EnumPublic.TxnEvent.Send;
            txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.TxnDocumentService;
			txnEventArg.EventID = scheduledEvent.EventId;
            txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            txnEventArg.RequestID = scheduledEvent.RequestID;
            txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            txnEventArg.IsAsyncEvent = true;

            //Account for multi-phased send event names
            switch (scheduledEvent.EventTypeId)
            {
	            case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
	            case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS_EXPORT:
		            txnEventArg.AsyncEventName = scheduledEvent.EventName + " (Send Phase)";
		            break;
	            default:
		            txnEventArg.AsyncEventName = scheduledEvent.EventName;
		            break;
            }
            return DoRequest(txnEventArg);
        }

		/// <summary>
		/// Builds the fulfillment request. Only the second phase of the delete-messages type gets
		/// the " (Fulfill Phase)" label, and the single-phase fulfillment task uses the plain event
		/// name.
		/// </summary>
		private Response ExportToFulfill(QueuedEvent scheduledEvent)
        {
            TxnEventArgs txnEventArg = new TxnEventArgs();

			txnEventArg.TxnEvt = EnumPublic.TxnEvent.ExportToFulfill;
			txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.SaasExportService;
			txnEventArg.EventID = scheduledEvent.EventId;
            txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            txnEventArg.RequestID = scheduledEvent.RequestID;
            txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            txnEventArg.IsAsyncEvent = true;

            //Account for multi-phased send event names
            switch (scheduledEvent.EventTypeId)
            {
           		case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
               		txnEventArg.AsyncEventName = scheduledEvent.EventName + " (Fulfill Phase)";
               		break;
            	default:
               		txnEventArg.AsyncEventName = scheduledEvent.EventName;
               		break;
            }
            return DoRequest(txnEventArg);
        }

		/// <summary>
		/// Chooses the framework service when EventSettings marks the import as integrated, and the
		/// plain import service otherwise. Both requests carry the same key, mode and phase label,
		/// and only the framework request carries the cloud flag taken from CloudCustomer.
		/// </summary>
		private Response Import(QueuedEvent scheduledEvent, EnumPublic.ImportProcessingMode mode = EnumPublic.ImportProcessingMode.All)
        {
			if (IsImportIntegrated(scheduledEvent.EventSettings))
			{
				TxnFrameworkEventArgs txfwEventArg = new TxnFrameworkEventArgs();
				txfwEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.TxnFrameworkService;
				txfwEventArg.EventID = scheduledEvent.EventId;
                txfwEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
                //FEATURE TMOD-813 - This signals to import adapter to emable the FrameWorkBatchImport (FWBI) cloud cod path
                txfwEventArg.CloudScheImport = Convert.ToBoolean(GetScheduleConfigurationValue("CloudCustomer"));
                txfwEventArg.RequestID = scheduledEvent.RequestID;
				txfwEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
				txfwEventArg.ImportProcessingMode = mode;
				txfwEventArg.IsAsyncEvent = true;



				switch (scheduledEvent.EventTypeId)
				{
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
					case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS_EXPORT:
						txfwEventArg.AsyncEventName = scheduledEvent.EventName + " (Import Phase)";
						break;
					default:
						txfwEventArg.AsyncEventName = scheduledEvent.EventName;
						break;
				}


				return DoRequest(txfwEventArg);
			}
			else
			{
				TxnEventArgs txnEventArg = new TxnEventArgs();

				txnEventArg.TxnEvt = EnumPublic.TxnEvent.ImportFile;
				txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.ImportService;
				txnEventArg.EventID = scheduledEvent.EventId;
                txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
                txnEventArg.RequestID = scheduledEvent.RequestID;
				txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
				txnEventArg.ImportProcessingMode = mode;
				txnEventArg.IsAsyncEvent = true;


				switch (scheduledEvent.EventTypeId)
				{
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
					case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
					case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS_EXPORT:
						txnEventArg.AsyncEventName = scheduledEvent.EventName + " (Import Phase)";
						break;
					default:
						txnEventArg.AsyncEventName = scheduledEvent.EventName;
						break;
				}
				return DoRequest(txnEventArg);
			}
        }

        /// <summary>
        /// For cloud customers, both cloud flags are set so that the export skips the framework
        /// step. Other customers get a standard export request.
        /// </summary>
        private Response Export(QueuedEvent scheduledEvent)
        {
            TxnEventArgs txnEventArg = new TxnEventArgs();

            txnEventArg.TxnEvt = EnumPublic.TxnEvent.ExportFile;
            txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.ExportService;
			txnEventArg.EventID = scheduledEvent.EventId;
            txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            //FEATURE TMOD1131- schedule a cloud export uses Integrations EOW Adapter only - skips call to SDK framework export()
            if (Convert.ToBoolean(GetScheduleConfigurationValue("CloudCustomer")))
            {
                txnEventArg.CloudScheExport = true;
                txnEventArg.SkipFrameworkExport = true;
            }
            txnEventArg.RequestID = scheduledEvent.RequestID;
            txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            txnEventArg.IsAsyncEvent = true;
			txnEventArg.AsyncEventName = scheduledEvent.EventName;

            return DoRequest(txnEventArg);
        }

        /// <summary>
        /// Runs the import and then, unless the import reply is a Failure, advances the phase and
        /// sends. Only the import's error statuses are put ahead of the send statuses; its warnings
        /// are dropped.
        /// </summary>
        private Response ImportSend(QueuedEvent scheduledEvent)
        {
			Response response = Import(scheduledEvent);
            if (response.WcfStatus == WcfStatus.Failure)
            {
                return response;
            }

            scheduledEvent.EventPhase++;
            Response sendResponse = Send(scheduledEvent);
            sendResponse.ResponseStatus.InsertRange(0,
                response.ResponseStatus.Where(r => r.MessageType == EnumPublic.MessageType.Error));
            return sendResponse;
        }

        /// <summary>
        /// Same request shape as Export, sent to the ship-export interface without any cloud flags.
        /// </summary>
        private Response ShipExport(QueuedEvent scheduledEvent)
        {
            TxnEventArgs txnEventArg = new TxnEventArgs();

            txnEventArg.TxnEvt = EnumPublic.TxnEvent.ShipExport;
            txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.ShipExportService;
			txnEventArg.EventID = scheduledEvent.EventId;
            txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            txnEventArg.RequestID = scheduledEvent.RequestID;
            txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            txnEventArg.IsAsyncEvent = true;
			txnEventArg.AsyncEventName = scheduledEvent.EventName;

            return DoRequest(txnEventArg);
        }

        /// <summary>
        /// Same request shape as ShipExport, sent to the ship-import interface.
        /// </summary>
        private Response ShipImport(QueuedEvent scheduledEvent)
        {
            TxnEventArgs txnEventArg = new TxnEventArgs();

            txnEventArg.TxnEvt = EnumPublic.TxnEvent.ShipImport;
            txnEventArg.SdkInterface = EnumSdkServices.SdkInterfaces.ShipImportService;
			txnEventArg.EventID = scheduledEvent.EventId;
            txnEventArg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            txnEventArg.RequestID = scheduledEvent.RequestID;
            txnEventArg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            txnEventArg.IsAsyncEvent = true;
			txnEventArg.AsyncEventName = scheduledEvent.EventName;

            return DoRequest(txnEventArg);
        }

        /// <summary>
        /// Forwards the raw EventSettings string unchanged, so the report service reads the report
        /// parameters from it.
        /// </summary>
        private Response RunReport(QueuedEvent scheduledEvent)
        {
            ReportEventArgs arg = new ReportEventArgs();

            arg.SdkInterface = EnumSdkServices.SdkInterfaces.ReportService;
			arg.EventID = scheduledEvent.EventId;
            arg.ThisComputer = GetScheduleConfigurationValue("ThisComputer");
            arg.RequestID = scheduledEvent.RequestID;
            arg.RequestSequenceID = scheduledEvent.RequestSequenceID;
            arg.SchEventSettings = scheduledEvent.EventSettings;
            arg.IsAsyncEvent = true;
            arg.AsyncEventName = scheduledEvent.EventName;

            return DoRequest(arg);
        }

		/// <summary>
		/// Computes the next run date first, so the finalize request and the saved file carry the
		/// same value. OccurrenceCount reports the attempts made, and a failing finalize request is
		/// only logged, so Finished is still decided below.
		/// </summary>
		private void FinalizeEvent(QueuedEvent scheduledEvent, Response response, Exception exc = null)
		{
			DateTime nextRunDate = GetNextRunDate(scheduledEvent);

			SchedulerEventArgs arg = new SchedulerEventArgs();

			arg.schedulerEvt = EnumPublic.SchedulerEvent.FinalizeEvent;
			arg.SdkInterface = EnumSdkServices.SdkInterfaces.SchedulerFinalizeService;
			arg.EventId = scheduledEvent.EventId;
			arg.Name = scheduledEvent.EventName;
			arg.ErrorEmailNotification = scheduledEvent.ErrorEmailNotification;
			arg.WarningEmailNotification = scheduledEvent.WarningEmailNotification;
			arg.SendTo = scheduledEvent.SendTo;
			arg.OccurrenceCount = scheduledEvent.Attempts;
			arg.LastRunDate = DateTime.Now;

			arg.NextRunDate = nextRunDate;




			SetSchedulerArgForEventErrors(arg, scheduledEvent, response, exc);

			Response finalizeResponse = null;
			try
			{
				finalizeResponse = DoRequest(arg);
			}
			catch (Exception e2)
			{
				this._serviceLog.WriteEntry(BuildErrorMessage(scheduledEvent.EventName,
					(EVENT_MAX_ATTEMPTS - scheduledEvent.Attempts), e2),
					EventLogEntryType.Error);
			}

			// A null response, for example after a synchronous exception, always counts as not
			// successful, so only the attempt limit can finish it. A failed finalize request alone
			// does not run the whole job again.
			scheduledEvent.Finished = (response != null && response.WcfStatus == WcfStatus.Success) ||
								(scheduledEvent.Attempts >= EVENT_MAX_ATTEMPTS)
								? true
								: false;

			// Only finished events get their dates written. An unfinished event keeps its old
			// NextRunDate in the file and stays due for the next cycle.
			if (scheduledEvent.Finished)
			{
				FinalizeEvent(arg);
			}
        }

        /// <summary>
        /// Three outcomes. A clean success turns both email flags off. An exception, a null
        /// response or a Failure marks RaisedException, sets Log only for exceptions and allows an
        /// error email only. A success that carries errors or warnings prefers the error email,
        /// then the warning email, depending on the event's settings; for example, errors with
        /// error mail off and warning mail on give a warning email.
        /// </summary>
        private void SetSchedulerArgForEventErrors(BrateVex.Pub.Common.Events.SchedulerEventArgs schedulerArg, QueuedEvent scheduledEvent, BrateVex.Pub.Common.Wcf.Response response, Exception exc = null)
        {
            bool fErrors = (response != null ? HasNotifications(response, EmailNotificationSetting.onError) : false);
            bool fWarnings = (response != null ? HasNotifications(response, EmailNotificationSetting.onWarning) : false);


            if (exc == null && response != null && response.WcfStatus == WcfStatus.Success
                && (!fErrors && !fWarnings))
            {
                schedulerArg.ErrorEmailNotification = false;
                schedulerArg.WarningEmailNotification = false;
                return;
            }

			if (exc != null || response == null || response.WcfStatus == WcfStatus.Failure)
            {
				if (exc != null)
				{
					schedulerArg.Log = true;
				}
				schedulerArg.RaisedException = true;

                if (scheduledEvent.ErrorEmailNotification)
                {
                    schedulerArg.ErrorEmailNotification = true;
                    schedulerArg.WarningEmailNotification = false;
                }
                else
                {
                    schedulerArg.ErrorEmailNotification = false;
                    schedulerArg.WarningEmailNotification = false;
                }

				if (exc != null)
				{
                    schedulerArg.Message = BuildErrorMessage(scheduledEvent.EventName, (EVENT_MAX_ATTEMPTS - scheduledEvent.Attempts), response, exc);
				}
				else
				{
                    schedulerArg.Message = BuildErrorMessage(scheduledEvent.EventName, (EVENT_MAX_ATTEMPTS - scheduledEvent.Attempts), response);
				}

                return;
            }

            if (fErrors || fWarnings)
            {
                if (fErrors && scheduledEvent.ErrorEmailNotification)
                {
                    schedulerArg.ErrorEmailNotification = true;
                    schedulerArg.WarningEmailNotification = false;
                }
                else if (fWarnings && scheduledEvent.WarningEmailNotification)
                {
                    schedulerArg.ErrorEmailNotification = false;
                    schedulerArg.WarningEmailNotification = true;
                }
                else
                {
                    schedulerArg.ErrorEmailNotification = false;
                    schedulerArg.WarningEmailNotification = false;
                }

                // Import and export events get the per-transaction HTML table instead of a plain
                // message list.
                if (scheduledEvent.EventTypeId == SCHEDULER_DEFINITIONS.EVENT_TYPE_EXPORT
                        || scheduledEvent.EventTypeId == SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT)
                {
                    schedulerArg.Message = BuildIntActDetailMessage(schedulerArg, scheduledEvent, response, scheduledEvent.EventTypeId);
                    return;
                }
                schedulerArg.Message = BuildErrorMessage(scheduledEvent.EventName, EVENT_MAX_ATTEMPTS - scheduledEvent.Attempts, response);
            }
        }

        /// <summary>
        /// Collects activity log ids from the response's ControlData, whose dataset type depends on
        /// the event type and, for exports, on CloudCustomer. It asks the activity service for the
        /// details and renders them as an HTML table. With no ids, it returns the default message
        /// list; when the details request fails or returns no rows, the result is an empty string.
        /// </summary>
        private string BuildIntActDetailMessage(BrateVex.Pub.Common.Events.SchedulerEventArgs schedulerArg, QueuedEvent scheduledEvent, BrateVex.Pub.Common.Wcf.Response res, int iEventType)
        {
            StringBuilder sb = new StringBuilder();
            SysActivityEventArgs arg = new SysActivityEventArgs();

            if (iEventType == SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT)
            {
                dsoImportData data = (dsoImportData)res.UserControl1.ControlData;

                if (data != null && data.SysIntActLogId != null && data.SysIntActLogId.Rows.Count > 0)
                {
                    foreach (droSysIntActLogId id in data.SysIntActLogId.Rows)
                    {
                        arg.LogIdAdd(id.SysIntActLogId);
                    }
                }
                else
                {
                    return BuildDefaultErrorMessage(scheduledEvent.EventName, res.ResponseStatus.Select(r => r.MessageData).ToList());
                }
            }
            else if (iEventType == SCHEDULER_DEFINITIONS.EVENT_TYPE_EXPORT)
            {
				if (Convert.ToBoolean(GetScheduleConfigurationValue("CloudCustomer")))
				{
					dsoExportData data = (dsoExportData)res.UserControl1.ControlData;

					if (data != null && data.SysIntActLogId != null && data.SysIntActLogId.Rows.Count > 0)
					{
						foreach (droSysIntActLogId id in data.SysIntActLogId.Rows)
						{
							arg.LogIdAdd(id.SysIntActLogId);
						}
					}
					else
					{
						return BuildDefaultErrorMessage(scheduledEvent.EventName, res.ResponseStatus.Select(r => r.MessageData).ToList());
					}
				}
				else
				{
					dsoTransactionList data = (dsoTransactionList)res.UserControl1.ControlData;

					if (data != null && data.SysIntActLogId != null && data.SysIntActLogId.Rows.Count > 0)
					{
						foreach (droSysIntActLogId id in data.SysIntActLogId.Rows)
						{
							arg.LogIdAdd(id.SysIntActLogId);
						}
					}
					else
					{
						return BuildDefaultErrorMessage(scheduledEvent.EventName, res.ResponseStatus.Select(r => r.MessageData).ToList());
					}
				}
            }

            arg.SysActivityEvt = EnumPublic.SysActivityEvent.GetSysActDetails;
            arg.SdkInterface = EnumSdkServices.SdkInterfaces.SysActivityService;

            Response res2 = DoRequest(arg);

            // Only a successful details reply adds the table. Any other reply leaves sb empty.
            if (res2.WcfStatus == WcfStatus.Success)
            {
                dsoSystemIntActGetDetails dsoSystemIntActGetDetails = (dsoSystemIntActGetDetails)res2.UserControl1.ControlData;

                if (dsoSystemIntActGetDetails.SystemActivityDetails.Rows.Count > 0)
                {
                    sb.Append("<br/>");
                    sb.Append(string.Format(MSG_ERROR_REPORT_FIRSTLINE_HTML, scheduledEvent.EventName));
                    sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\">");

                    //build header
                    sb.Append("<tr>");
                    BuildTableColumn("Type", ref sb, true);
                    BuildTableColumn("Customer", ref sb, true);
                    BuildTableColumn("Purchase Order", ref sb, true);
                    BuildTableColumn("Document #", ref sb, true);
                    BuildTableColumn("Document Date", ref sb, true);
                    BuildTableColumn("Action Date", ref sb, true);
                    BuildTableColumn("Description", ref sb, true);
                    BuildTableColumn("Amount", ref sb, true);
                    sb.Append("</tr>");

                    foreach (droSystemActivityDetails detail in dsoSystemIntActGetDetails.SystemActivityDetails.Rows)
                    {
                        sb.Append("<tr>");
                        BuildTableColumn(detail.TxnType, ref sb);
                        BuildTableColumn(detail.EDIPartnerName, ref sb);
                        BuildTableColumn(detail.AltDocID, ref sb);
                        BuildTableColumn(detail.AccountID, ref sb);
                        BuildTableColumn(detail.DateProcessed.ToString(), ref sb);
                        BuildTableColumn(detail.LogTime.ToString(), ref sb);
                        BuildTableColumn(detail.Description, ref sb);
                        BuildTableColumn(detail.Amount.ToString(), ref sb);
                        sb.Append("</tr>");
                    }
                    sb.Append("</table>");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Header cells use th and body cells use td, with the same inline font style. The value is
        /// inserted into the markup as given.
        /// </summary>
        private void BuildTableColumn(string sValue, ref StringBuilder sb, bool bIsHeader = false)
        {
            if (bIsHeader)
            {
                sb.Append("<th style=\"font-family:@Arial Unicode MS; font-size:14px; padding:2px;\">" + sValue + "</th>");
            }
            else
            {
                sb.Append("<td style=\"font-family:@Arial Unicode MS; font-size:14px; padding:2px;\">" + sValue + "</td>");
            }
        }

        /// <summary>
        /// Reports whether any status entry has the Error type (onError) or the Warning type
        /// (onWarning). Any other setting returns false.
        /// </summary>
        private bool HasNotifications(Response response, EmailNotificationSetting ens)
        {
            if (ens == EmailNotificationSetting.onError)
            {
                return response.ResponseStatus.Any(r => r.MessageType == EnumPublic.MessageType.Error);
            }
            else if (ens == EmailNotificationSetting.onWarning)
            {
                return response.ResponseStatus.Any(r => r.MessageType == EnumPublic.MessageType.Warning);
            }

            return false;
        }

        /// <summary>
        /// Writes LastRunDate and NextRunDate in local-time XML format and saves the whole
        /// document. When the recurrence yields DateTime.MinValue, NextRunDate is removed, so
        /// GetEventsToProcess no longer selects that event.
        /// </summary>
        private void FinalizeEvent(SchedulerEventArgs arg)
        {
            if (this._schedulerData == null)
            {
                LoadSchedulerData();
            }

            XElement eventElement = GetEventElement(arg.EventId);

            SetEventElementValue(eventElement, "LastRunDate", XmlConvert.ToString(arg.LastRunDate, XmlDateTimeSerializationMode.Local));

            if (arg.NextRunDate == DateTime.MinValue)
            {
                RemoveEventElement(eventElement, "NextRunDate");
            }
            else
            {
                SetEventElementValue(eventElement, "NextRunDate", XmlConvert.ToString(arg.NextRunDate, XmlDateTimeSerializationMode.Local));
            }

            _schedulerData.Save(GetSchedulerDataFileName());
        }

        /// <summary>
        /// Looks only at ScheduledEvents elements that are direct children of Scheduler. It returns
        /// the first one with a matching EventId, or null, in which case SetEventElementValue does
        /// nothing.
        /// </summary>
        private XElement GetEventElement(int eventId)
        {
            return _schedulerData.Element(SCHEDULER_USER)
                              .Elements("ScheduledEvents")
                              .Where(e => Convert.ToInt32(e.Element("EventId").Value) == eventId)
                              .FirstOrDefault();
        }

        /// <summary>
        /// A null event element is ignored. A missing child element is created with the value, and
        /// an existing one is overwritten.
        /// </summary>
        private void SetEventElementValue(XElement rootNode, string key, string value)
        {
            if (rootNode == null)
            {
                return;
            }

            XElement element = rootNode.Element(key);

            if (element == null)
            {
                rootNode.Add(new XElement(key, value));
            }
            else
            {
                element.Value = value;
            }
        }

        /// <summary>
        /// Removes the named child element when it exists and leaves the event element unchanged
        /// otherwise.
        /// </summary>
        private void RemoveEventElement(XElement rootNode, string key)
        {
            XElement element = rootNode.Element(key);

            if (element != null)
            {
                element.Remove();
            }
        }

        ///
        /// Check attributes from the eventSettings string. If Import Adapter mode is defined and it is Integrated, we do need 
        /// to call Import and then Send steps, otherwise we will skip Send step.
        /// 

		private bool IsImportIntegrated(String settings)
		{
			// The Integrated attribute is parsed with Convert.ToBoolean, so only "true" in any
			// letter case selects the framework import. ImportSettings must be a direct child of
			// the root node; without it the result is false.
			XmlNode rNode = Utils.StringToXmlNode(settings);
			if (rNode != null)
			{
				XmlNode iNode = rNode.SelectSingleNode("ImportSettings");
				if (iNode != null)
				{
					return Convert.ToBoolean(iNode.Attributes.GetNamedItem("Integrated").Value);
				}
			}
			return false;
		}

        /// <summary>
        /// Builds the text for the event log. It includes the exception's full ToString, and when
        /// attemptsLeft is 0 it adds EVENT_WILL_RUN_NEXT; for example, Attempts 3 gives 3 - 3 = 0.
        /// </summary>
        private string BuildErrorMessage(string eventName, int attemptsLeft, Exception exc = null)
        {
            string sEmailMessage = string.Empty;

            if (exc == null)
            {
                sEmailMessage = String.Format(EVENT_UNKNOWN_FAILURE, eventName, attemptsLeft);
            }
            else
            {
                sEmailMessage = String.Format(EVENT_UNKNOWN_FAILURE_EXC, eventName,
                    exc.ToString(), attemptsLeft);
            }

            if (attemptsLeft == 0)
            {
                sEmailMessage = String.Format("{0}  {1}", sEmailMessage, EVENT_WILL_RUN_NEXT);
            }

            return sEmailMessage;
        }

        /// <summary>
        /// Builds the notification text. Without an exception, all error and warning messages are
        /// listed; with one, only exc.Message is listed. The attempt sentence is added only for an
        /// exception or a Failure reply.
        /// </summary>
        private string BuildErrorMessage(string eventName, int attemptsLeft, Response response, Exception exc = null)
        {
            string sEmailMessage = string.Empty;

            if (exc == null)
            {
                List<string> messages = response.ResponseStatus.Where(status => status.MessageType == EnumPublic.MessageType.Error ||
                    status.MessageType == EnumPublic.MessageType.Warning)
                                                .Select(status => status.MessageData)
                                                .ToList();
                // Remove drops only the first copy of the batch status, and the remaining messages
                // follow the batch header.
                if(messages.Contains(MSG_BATCH_FAILURE_STATUS) )
                {
                    messages.Remove(MSG_BATCH_FAILURE_STATUS);
                    sEmailMessage = BuildBatchErrorEmail(eventName, messages);
                }
                else
                    sEmailMessage = BuildDefaultErrorMessage(eventName, messages);

            }
            else
            {
                sEmailMessage = BuildDefaultErrorMessage(eventName, new List<string> { exc.Message });
            }

            if (exc != null || (response != null && response.WcfStatus == WcfStatus.Failure))
            {
                sEmailMessage += BuildErrorAttemptDetails(attemptsLeft);
            }

            return sEmailMessage;
        }

        /// <summary>
        /// Example: the messages A and B give the header line followed by
        /// "A&lt;br/&gt;&lt;br/&gt;B&lt;br/&gt;&lt;br/&gt;".
        /// </summary>
        private string BuildDefaultErrorMessage(string eventName, List<string> messages)
        {
            string sEmailMessage = string.Empty;

            sEmailMessage = string.Format(MSG_ERROR_REPORT_FIRSTLINE, eventName);

            messages.ForEach(m => sEmailMessage += string.Format(MSG_ERROR_REPORT, m));

            return sEmailMessage;
        }

        private string BuildBatchErrorEmail(string eventName, List<string> messages)
        {
            string sEmailMessage = string.Empty;

            // The batch header uses CRLF line breaks, while each message that follows ends with
            // two br tags.
            sEmailMessage = string.Format(MSG_ERROR_SCHEDULE_EVENT_BATCH_FAILURE, eventName);

            messages.ForEach(m => sEmailMessage += string.Format(MSG_ERROR_REPORT, m));

            return sEmailMessage;
        }

        /// <summary>
        /// Appended directly after the message list. With attemptsLeft 0 it ends with
        /// EVENT_WILL_RUN_NEXT, the same as the event-log version.
        /// </summary>
        private string BuildErrorAttemptDetails(int attemptsLeft)
        {
            string sEmailMessage = string.Empty;

            sEmailMessage = string.Format(EVENT_WILL_RUN_AGAIN, attemptsLeft.ToString());

            if (attemptsLeft == 0)
            {
                sEmailMessage = String.Format("{0}  {1}", sEmailMessage, EVENT_WILL_RUN_NEXT);
            }

            return sEmailMessage;
        }

        /// <summary>
        /// Fills a recurrence object from the event's general schedule fields and from its daily,
        /// weekly or monthly element, then asks it for the next start after the current time.
        /// EndDate is read only for the end-by-date type, and a missing element for a field that is
        /// read raises an exception to the caller.
        /// </summary>
        private DateTime GetNextRunDate(QueuedEvent scheduledEvent)
        {
            XElement scheduledEvents = GetEventElement(scheduledEvent.EventId);

            //Schedule General Options
            int frequencyType = Convert.ToInt32(scheduledEvents.Element("FrequencyType").Value);

            TcSchRecurrenceBase recurrence = new TcSchRecurrenceFactory().CreateRecurrence(frequencyType);

            recurrence.Initializing = false;
            recurrence.StartTime = Convert.ToDateTime(scheduledEvents.Element("StartDate").Value);
            recurrence.NextRunTime = Convert.ToDateTime(scheduledEvents.Element("NextRunDate").Value);
            recurrence.EndType = Convert.ToInt32(scheduledEvents.Element("EndType").Value);
            recurrence.Occurences = Convert.ToInt32(scheduledEvents.Element("Occurrences").Value);
            // The other end types need no extra field here; the recurrence gets EndType and
            // Occurences above.
            if (recurrence.EndType == ENDTYPE_LIMITBYDATE)
            {
                recurrence.EndTime = Convert.ToDateTime(scheduledEvents.Element("EndDate").Value);
            }

            //Frequency Type Options
            XElement frequency = GetFrequencyElement(frequencyType, scheduledEvent.EventId);

            // Frequency codes: 0 reads options, interval and interval type; 1 reads the interval
            // and the seven weekday flags; 2 reads the month interval, day interval, week number
            // and weekday.
            switch (frequencyType)
            {
                case 0:   //daily
                    recurrence.OptionsType = Convert.ToInt32(frequency.Element("OptionsType").Value);
                    recurrence.PatternInterval = Convert.ToInt32(frequency.Element("Interval").Value);
                    recurrence.IntervalType = Convert.ToInt32(frequency.Element("IntervalType").Value);
                    break;
                case 1: //weekly
                    recurrence.PatternInterval = Convert.ToInt32(frequency.Element("Interval").Value);
                    recurrence.Sunday = Convert.ToBoolean(frequency.Element("Sunday").Value);
                    recurrence.Monday = Convert.ToBoolean(frequency.Element("Monday").Value);
                    recurrence.Tuesday = Convert.ToBoolean(frequency.Element("Tuesday").Value);
                    recurrence.Wednesday = Convert.ToBoolean(frequency.Element("Wednesday").Value);
                    recurrence.Thursday = Convert.ToBoolean(frequency.Element("Thursday").Value);
                    recurrence.Friday = Convert.ToBoolean(frequency.Element("Friday").Value);
                    recurrence.Saturday = Convert.ToBoolean(frequency.Element("Saturday").Value);
                    break;
                case 2: //monthly
                    recurrence.OptionsType = Convert.ToInt32(frequency.Element("OptionsType").Value);
                    recurrence.PatternInterval = Convert.ToInt32(frequency.Element("MonthInterval").Value);
                    recurrence.DayOfMonthInterval = Convert.ToInt32(frequency.Element("DayInterval").Value);
                    recurrence.WeekNumber = Convert.ToInt32(frequency.Element("WeekNumber").Value);
                    recurrence.WeekDay = Convert.ToInt32(frequency.Element("WeekDay").Value);
                    break;
            }
            //Get the next run time
			return recurrence.GetNextRecurrenceStartTime(DateTime.Now.ToString());
        }

        /// <summary>
        /// Maps frequency codes 0, 1 and 2 to ScheduleDaily, ScheduleWeekly and ScheduleMonthly. It
        /// searches the direct children of the Scheduler root for the entry with the matching
        /// EventId and returns null when there is none.
        /// </summary>
        private XElement GetFrequencyElement(int frequencyType, int eventId)
        {
            string sElementName = String.Empty;
            switch (frequencyType)
            {
                case 0:
                    sElementName = "ScheduleDaily";
                    break;
                case 1:
                    sElementName = "ScheduleWeekly";
                    break;
                case 2:
                    sElementName = "ScheduleMonthly";
                    break;
            }
            return _schedulerData.Element("Scheduler")
                              .Elements(sElementName)
                              .Where(e => Convert.ToInt32(e.Element("EventId").Value) == eventId)
                              .FirstOrDefault();
        }

        /// <summary>
        /// Returns true without a request during the first cycle. Otherwise it sends a
        /// session-service request and treats any status other than Failure as success.
        /// </summary>
        bool ClearSchedulerLocks()
        {
			if (_starting)
				return true;

            SessionEventArgs arg = new SessionEventArgs();
			arg.SdkInterface = EnumSdkServices.SdkInterfaces.SessionService;

			Response res = DoRequest(arg);
			return (res.WcfStatus != WcfStatus.Failure);
        }

        #endregion Scheduler related methods
		// This is invoked from the run time dispatchers after any async update has been returned
		public void PostProcessCommand(int CustProfileId, Guid RequestID, int RequestSequenceID, Response Response)
		{
			// Find the event through its sequence id in the dictionary
			QueuedEvent e;
			// The key is rebuilt from the callback's ids. The indexer throws KeyNotFoundException
			// when no entry has that key, for example after the entry was removed once the event
			// finished.
			Tuple<Guid, int> t = new Tuple<Guid, int>(RequestID, RequestSequenceID);
			lock (_oQueueEvtLock)
			{
				e = _schEvents[t];
			}
			// A late callback for an event already finalized (after its timeout) is not finalized again.
			if (e.Finished)
				return;

			DranonoIntSvcLog.LogMessage(string.Format("Inside Local Scheduler PostProcessCommand, EventTypeId={0}, RequestSequenceID={1}, EventPhase={2}", 
				e.EventTypeId,
				RequestSequenceID,
				e.EventPhase), EventLogEntryType.Information, 65001, false);

			// If an event type that has multiple phases, increment the event phase 
			// at those points if the response is still successful.
			switch (e.EventTypeId)
			{
				case SCHEDULER_DEFINITIONS.EVENT_TYPE_CSV_EXPORT:
				case SCHEDULER_DEFINITIONS.EVENT_TYPE_DEL_MSGS:
				case SAAS_SCHEDULER_DEFINITIONS.EVENT_TYPE_IMPORT_SAAS_EXPORT:
					// A successful phase-0 reply advances the phase and dispatches phase 1 under a
					// new key without finalizing. For example, a CSV export finishes its import
					// and then starts the send, and that send's callback arrives with phase 1 and
					// is finalized below. A failed phase-0 reply is finalized at phase 0.
					if (e.EventPhase == 0)
					{
						DranonoIntSvcLog.LogMessage("Respose.WcfStatus=" + (Response != null ? Response.WcfStatus.ToString() : "null"), EventLogEntryType.Information, 65002, false);
						if (Response != null && Response.WcfStatus == WcfStatus.Success)
						{
							e.EventPhase++;
							DranonoIntSvcLog.LogMessage("Incrementing EventPhase, value is now " + e.EventPhase.ToString(), EventLogEntryType.Information, 65003, false);
							ProcessSingleEvent(e);
							return;
						}
					}
					break;
			}

			// Finalize the scheduled event.
			FinalizeEvent(e, Response);
			// We need to let the service know that we might have to disable and switch to a different scheduler.
			if (Response != null)
			{
				// Overwritten by every non-null response, so a later reply without deactivation
				// clears it again. A null response leaves it unchanged.
				this.bDeactivateScheduler = Response.DeactivateScheduler;
			}
							
			// When the scheduler is deactivating, the entry is left in place and the worker loop
			// stops at its next check.
			if(!bDeactivateScheduler)
			{
				// if this event is finished, then remove it from the dictionary
				// and do nothing else.
				lock (_oQueueEvtLock)
				{
					// Same object as e, now updated by FinalizeEvent. A finished event leaves the
					// table, and the worker loop advances on its next five-second poll.
					if (_schEvents[t].Finished)
					{
						_schEvents.Remove(t); 
						return;
					}
				}
				// An unfinished event was neither successful nor out of attempts, so it is
				// dispatched again as a new attempt under a new key.
				ProcessSingleEvent(e, false);
			}
		}
		#endregion Process Events
	}
}
