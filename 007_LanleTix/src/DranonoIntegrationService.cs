using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanleTix.Util;

namespace LanleTix
{
    /// <summary>
    /// The per-user integration program. At start it finds its user, terminal-server flag, port and
    /// integration service id; hosts the local services on http://localhost:{BasePort}/ (and https on
    /// BasePort+1 where a certificate is bound): SOAP at TcIntegrationWcfService, the policy files at
    /// the root, JSON at TcIntegrationJsonService/; opens the cloud connection; and starts the
    /// scheduler when this user is the scheduler user. Exit (tray menu) closes all of it.
    /// </summary>
    public class DranonoIntegrationService : ApplicationContext
    {
        private const string DEFAULT_PORT = "29292";
        private const int DEFAULT_SCHEDULER_THREAD_DELAY = 60;

        public static DranonoIntegrationServiceEventLog ServiceLog { get; } =
            new DranonoIntegrationServiceEventLog(TcIntegrationConfiguration.Debug);

        public static bool DebugLogging
        {
            get { return TcIntegrationConfiguration.Debug; }
        }

        public static bool TerminalServer { get; private set; }

        /// <summary>This user's HTTP port; HTTPS is the next one.</summary>
        public static string BasePort { get; private set; } = DEFAULT_PORT;

        public static string User { get; } = WindowsIdentity.GetCurrent().Name;

        /// <summary>The scheduler, while this user is the scheduler user; otherwise null.</summary>
        public static DranonoScheduler Scheduler { get; private set; }

        /// <summary>The integration service id of this installation (setting IntegrationServiceID, else stored per user).</summary>
        public static string ConnectionId { get; private set; }

        private static readonly ConnectionInfoStore _connectionInfo = new ConnectionInfoStore(User);
        private static readonly object _schedulerLock = new object();

        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly TcIntegrationService _cloud = new TcIntegrationService();
        private SignalRConnection _cloudConnection;
        private NotifyIcon _trayIcon;

        public DranonoIntegrationService()
        {
            DranonoIntSvcLog.LogMessage("Starting DranonoIntSvcs for user " + User + DranonoIntSvcLog.ProcessInformation,
                                        EventLogEntryType.Information, 10000, true);

            TerminalServer = SystemInformationFile.TerminalServer;
            BasePort = FindBasePort();
            string configuredId = ConfigurationManager.AppSettings["IntegrationServiceID"];
            ConnectionId = string.IsNullOrEmpty(configuredId) ? _connectionInfo.GetOrCreateConnectionId() : configuredId;
            PriraDor.DorveRixServicesProdEnvironment = "EMEA".Equals(ConfigurationManager.AppSettings["Foundry_Env"], StringComparison.OrdinalIgnoreCase)
                ? DorveRixServicesProductionEnvironment.EMEA : DorveRixServicesProductionEnvironment.US;

            OpenHosts();
            StartCloudConnection();
            UpdateSchedulerUser();
            CreateTrayIcon();

            DranonoIntSvcLog.LogMessage(string.Format("DranonoIntSvcs started: user {0}, port {1}, terminal server {2}, integration service id {3}",
                                                      User, BasePort, TerminalServer, ConnectionId),
                                        EventLogEntryType.Information, 10001, true);
        }

        /// <summary>
        /// The port from the URL reservations where the settings ask for it, else from the per-user
        /// port file of the integration Windows service, else the setting BasePort.
        /// </summary>
        private static string FindBasePort()
        {
            if (UrlAclPortFinder.UseUrlAcl())
            {
                PortPair portPair;
                if (new UrlAclPortFinder().GetPortReservations(Regex.Replace(User, @"\s+", ""), out portPair))
                {
                    return portPair.HttpReservation.Port.ToString();
                }
            }

            int port = UserPortFile.GetPort(User);
            if (port > 0)
            {
                return port.ToString();
            }

            string configured = ConfigurationManager.AppSettings["BasePort"];
            return string.IsNullOrEmpty(configured) ? DEFAULT_PORT : configured;
        }

        private void OpenHosts()
        {
            int port = int.Parse(BasePort);
            OpenHost(typeof(TcIntegrationWcfService), "http", port, "");
            OpenHost(typeof(TcIntegrationJsonService), "http", port, "TcIntegrationJsonService/");
            try
            {
                OpenHost(typeof(TcIntegrationWcfService), "https", port + 1, "");
                OpenHost(typeof(TcIntegrationJsonService), "https", port + 1, "TcIntegrationJsonService/");
            }
            catch (Exception e)
            {
                // Without a certificate bound to the HTTPS port only HTTP is served.
                DranonoIntSvcLog.LogMessage("HTTPS endpoints not opened on port " + (port + 1) + ": " + e.Message,
                                            EventLogEntryType.Warning, 10002, true);
            }
        }

        private void OpenHost(Type serviceType, string scheme, int port, string path)
        {
            bool https = scheme == "https";
            ServiceHost host = new ServiceHost(serviceType, new Uri(string.Format("{0}://localhost:{1}/{2}", scheme, port, path)));
            try
            {
                WebHttpBinding webBinding = new WebHttpBinding(https ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None);
                webBinding.MaxReceivedMessageSize = int.MaxValue;
                webBinding.MaxBufferSize = int.MaxValue;
                webBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

                if (serviceType == typeof(TcIntegrationWcfService))
                {
                    BasicHttpBinding soapBinding = new BasicHttpBinding(https ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                    soapBinding.MaxReceivedMessageSize = int.MaxValue;
                    soapBinding.MaxBufferSize = int.MaxValue;
                    soapBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                    host.AddServiceEndpoint(typeof(ITcIntegrationWcfService), soapBinding, "TcIntegrationWcfService");
                    host.AddServiceEndpoint(typeof(IPolicyRetriever), webBinding, "").Behaviors.Add(new WebHttpBehavior());
                }
                else
                {
                    host.AddServiceEndpoint(typeof(ITcIntegrationJsonService), webBinding, "").Behaviors.Add(new WebHttpBehavior
                    {
                        DefaultOutgoingResponseFormat = WebMessageFormat.Json,
                        DefaultBodyStyle = WebMessageBodyStyle.Bare
                    });
                }
                host.Open();
                _hosts.Add(host);
                DranonoIntSvcLog.LogMessage("Listening on " + host.BaseAddresses[0], EventLogEntryType.Information, 10003, true);
            }
            catch
            {
                host.Abort();
                throw;
            }
        }

        /// <summary>
        /// Opens the cloud connection: address DranonoIntSvcsHostedUrl (environment), else the
        /// setting HostedUrlUS, or HostedUrlEMEA when Foundry_Env is EMEA. A cloud that does not
        /// answer is retried by the connection itself.
        /// </summary>
        private void StartCloudConnection()
        {
            string hostedUrl = TcIntegrationConfiguration.HostedUrl;
            if (string.IsNullOrEmpty(hostedUrl))
            {
                hostedUrl = ConfigurationManager.AppSettings[
                    PriraDor.DorveRixServicesProdEnvironment == DorveRixServicesProductionEnvironment.EMEA ? "HostedUrlEMEA" : "HostedUrlUS"];
            }
            if (string.IsNullOrEmpty(hostedUrl))
            {
                DranonoIntSvcLog.LogMessage("No cloud address set (HostedUrlUS/HostedUrlEMEA); the cloud connection is not opened.",
                                            EventLogEntryType.Warning, 10004, true);
                return;
            }
            try
            {
                _cloudConnection = _cloud.SetServicePath(hostedUrl);
            }
            catch (Exception e)
            {
                DranonoIntSvcLog.LogException(e, 10005);
            }
        }

        /// <summary>
        /// Starts the scheduler when this user is the scheduler user (per-user port file) and stops it
        /// when this user no longer is. It runs in the background: the scheduler's constructor waits
        /// 30 seconds, which neither the start nor a scheduler request should wait for.
        /// </summary>
        public static void UpdateSchedulerUser()
        {
            Task.Factory.StartNew(UpdateScheduler);
        }

        private static void UpdateScheduler()
        {
            try
            {
                lock (_schedulerLock)
                {
                    bool schedulerUser = UserPortFile.IsSchedulerUser(User);
                    if (schedulerUser && Scheduler == null)
                    {
                        int delay;
                        if (!int.TryParse(ConfigurationManager.AppSettings["SchedulerThreadDelay"], out delay) || delay <= 0)
                        {
                            delay = DEFAULT_SCHEDULER_THREAD_DELAY;
                        }
                        DranonoScheduler scheduler = new DranonoScheduler(ServiceLog, delay, User, TerminalServer);
                        scheduler.Start();
                        Scheduler = scheduler;
                    }
                    else if (!schedulerUser && Scheduler != null)
                    {
                        Scheduler.Stop();
                        Scheduler = null;
                    }
                }
            }
            catch (Exception e)
            {
                DranonoIntSvcLog.LogException(e, 10006);
            }
        }

        /// <summary>The saved credentials of a cloud connection ("" and false when none are saved).</summary>
        public static void GetConnectionInfo(string serviceConnection, out string custProfileId, out string userName,
                                             out string password, out bool saveCredentials)
        {
            _connectionInfo.Get(serviceConnection, out custProfileId, out userName, out password, out saveCredentials);
        }

        public static void SetConnectionInfo(string serviceConnection, string custProfileId, string userName,
                                             string password, bool saveCredentials)
        {
            _connectionInfo.Set(serviceConnection, custProfileId, userName, password, saveCredentials);
        }

        private void CreateTrayIcon()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Copy Integration Service ID", null, (s, e) => Clipboard.SetText(ConnectionId));
            menu.Items.Add("Exit", null, (s, e) => ExitThread());
            _trayIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "Transaction Manager Integration Services (" + BasePort + ")",
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        /// <summary>Closes the local services, the cloud connection and the scheduler, then ends the program.</summary>
        protected override void ExitThreadCore()
        {
            DranonoIntSvcLog.LogMessage("Stopping DranonoIntSvcs", EventLogEntryType.Information, 10007, true);
            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
            }
            foreach (ServiceHost host in _hosts)
            {
                try
                {
                    host.Close(TimeSpan.FromSeconds(5));
                }
                catch
                {
                    host.Abort();
                }
            }
            _hosts.Clear();
            if (_cloudConnection != null)
            {
                try
                {
                    _cloudConnection.Stopped = true;
                    _cloudConnection.Connection.Stop();
                }
                catch (Exception e)
                {
                    DranonoIntSvcLog.LogException(e, 10008);
                }
            }
            lock (_schedulerLock)
            {
                if (Scheduler != null)
                {
                    Scheduler.Stop();
                    Scheduler = null;
                }
            }
            base.ExitThreadCore();
        }
    }
}
