/*
 * Runs the program's cloud connection against a local service process and checks its jobs end to
 * end. CloudFixture writes the data folder that process answers from, an accounting folder and
 * environment variables, starts the process on a free port, and holds one TcIntegrationService
 * connection that SignIn hands to every test of the class. Tests feed work by dropping request or
 * command files into the queue folder. They read results back from the calls.log lines and
 * response files the process writes, polling with WaitFor. Several tests reach private members by
 * reflection to set or observe state the public members do not expose.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.EnumSdkServices;
using BrateVex.Pub.Common.Events;
using BrateVex.Pub.Common.Wcf;
using DorveRixStandIn;
using EldeNix.Utils;
using LanleTix;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Xunit;

namespace DranonoIntSvcs.Tests
{
    /// <summary>
    /// The DorveRix stand-in in its own process on a free port (account 1/tester/secret, the data it
    /// keeps for PartnerSync and TxnsSend events), an accounting folder for the framework stand-in,
    /// and the program's cloud connection (TcIntegrationService) in this process, over long polling.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own temporary folder, so runs never share data; Dispose deletes
        /// it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cloudtests-" + Guid.NewGuid().ToString("N"));
        public readonly string Data;
        public readonly string ServiceAddress;
        private readonly Process _standIn;
        /// <summary>
        /// Serialises SignIn, so tests calling it at once create only one connection and answer the
        /// dialog once.
        /// </summary>
        private readonly object _signInLock = new object();
        /// <summary>
        /// The accounting path in force before the fixture changed it, put back in Dispose so later
        /// code in the process sees the earlier value.
        /// </summary>
        private readonly string _oldAccounting;
        /// <summary>
        /// Created on the first SignIn and shared by every test of the class; Dispose stops it.
        /// </summary>
        public SignalRConnection Connection { get; private set; }
        /// <summary>
        /// Set once the login dialog has been filled in; stays true for the fixture's lifetime.
        /// </summary>
        public bool DialogAnswered { get; private set; }

        public CloudFixture()
        {
            Data = Path.Combine(Root, "dorverix");
            string accounting = Path.Combine(Root, "accounting");
            Directory.CreateDirectory(accounting);
            // Three partners: PushedRequestIsAnsweredWithTheSdkResponseOnce expects a count of 3
            // read from this file.
            new XElement("Partners",
                new XElement("Partner", new XElement("PartnerName", "ACME")),
                new XElement("Partner", new XElement("PartnerName", "BOLT")),
                new XElement("Partner", new XElement("PartnerName", "CORE"))).Save(Path.Combine(accounting, "Partners.xml"));
            _oldAccounting = Environment.GetEnvironmentVariable("AccountingDataPath");
            // Points the program's accounting data at the folder just written; Dispose restores
            // the old value.
            Environment.SetEnvironmentVariable("AccountingDataPath", accounting);
            // Selects long polling for the program's connection, the same transport the tests' own
            // hub client uses.
            Environment.SetEnvironmentVariable("DranonoIntSvcsTransportConnectionMode", "LONGPOLLING");

            var store = new Store(Data);
            // One account, profile 1 with user tester and password secret, which SignIn and
            // NewRequest also use.
            new XElement("Accounts", new XAttribute("DefaultApplicationUrl", "http://127.0.0.1/app/"),
                new XElement("Account", new XAttribute("CustProfileId", "1"), new XAttribute("UserName", "tester"), new XAttribute("Password", "secret")))
                .Save(store.PathOf("accounts.xml"));
            var plugIns = new dsoFrameworkPlugIns();
            plugIns.FrameworkPlugIns.Add(new droFrameworkPlugIns { PartnerConfigID = 1, PlugInHeader = "<PlugIn />", FrameworkConfig = "<FrameworkConfig />" });
            // Canned answers for PartnerSync and TxnsSend events; the PartnerSync answer carries a
            // single plug-in for partner config 1.
            var partnerSync = new Response { WcfStatus = WcfStatus.Success };
            partnerSync.UserControl1.ControlData = plugIns;
            Store.Write(store.PathOf("events/PartnerSync.xml"), partnerSync);
            var sent = new Response { WcfStatus = WcfStatus.Success };
            sent.ResponseStatus.Add(new StatusData { MessageType = BrateVex.Pub.Common.EnumPublic.MessageType.Normal, MessageData = "Sent." });
            Store.Write(store.PathOf("events/TxnsSend.xml"), sent);

            // This port goes to the process on its command line, and ServiceAddress built from it
            // is what SignIn connects to.
            int port = FreePort();
            ServiceAddress = "http://127.0.0.1:" + port + "/DorveRixServices.svc";
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorveRixStandIn.exe");
            string args = string.Format("--port {0} --data \"{1}\" --postprocess-delay 200", port, Data);
            // Under the Mono runtime the exe is launched through the mono command with its quoted
            // path as the first argument; otherwise it runs directly with the arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            _standIn = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Root
            });
            // Reads output lines until the one announcing the service address appears, which marks
            // the process as ready to take requests.
            var started = Task.Run(() => { string line; while ((line = _standIn.StandardOutput.ReadLine()) != null && !line.StartsWith("DorveRix stand-in at")) { } });
            // Allows 60 seconds for that line; otherwise the fixture constructor fails and no test
            // of the class runs.
            Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "the DorveRix stand-in did not start");
            // Keeps draining the redirected output in the background, so a full pipe buffer cannot
            // block the process's writes.
            Task.Run(() => _standIn.StandardOutput.ReadToEnd());

            // The integration service id the host gives this installation.
            typeof(DranonoIntegrationService).GetProperty("ConnectionId").SetValue(null, "cloudtests-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Connects as the host does; the first time the hub asks, the login dialog is answered
        /// with the account's credentials and "save credentials".
        /// </summary>
        public void SignIn()
        {
            lock (_signInLock)
            {
                // Only the first caller builds the connection and answers the dialog; later
                // callers go straight to waiting for authentication.
                if (Connection == null)
                {
                    // SetServicePath's result is kept as the shared connection; its login dialog
                    // is then found through Connection.Dialog.
                    Connection = new TcIntegrationService().SetServicePath(ServiceAddress);
                    LoginDialog dialog = null;
                    // Invoke below needs a created handle, and a visible dialog is one waiting for
                    // input, so all three conditions are checked.
                    WaitFor(() => (dialog = Connection.Dialog) != null && dialog.IsHandleCreated && dialog.Visible, "the login dialog");
                    // The fields are set on the dialog's own UI thread; setting DialogResult to OK
                    // ends a dialog shown with ShowDialog and submits the answers.
                    dialog.Invoke((Action)(() =>
                    {
                        dialog.CustProfileId = "1";
                        dialog.UserName = "tester";
                        dialog.Password = "secret";
                        dialog.SaveCredentials = true;
                        dialog.DialogResult = DialogResult.OK;
                    }));
                    DialogAnswered = true;
                }
                // Runs on every call, so each test starts from a signed-in connection, waiting up
                // to 60 seconds.
                WaitFor(() => Connection.Authenticated, "the sign-in");
            }
        }

        /// <summary>Drops a file in the stand-in's queue folder: a Request (queued) or a command line (pushed).</summary>
        public void Drop(object requestOrCommand)
        {
            // A fresh name for each drop; the file is written under .tmp and then renamed, so
            // anything watching for .xml or .cmd names never sees a half-written file.
            string file = Path.Combine(Data, "queue", Guid.NewGuid().ToString("N"));
            // Requests are serialised as XML; anything else must be a command line string, such as
            // the ProcessIntegrationRequest, RemoveMachine and PostProcessDelay commands the tests
            // send.
            if (requestOrCommand is Request request)
            {
                Store.Write(file + ".tmp", request);
                File.Move(file + ".tmp", file + ".xml");
            }
            else
            {
                File.WriteAllText(file + ".tmp", (string)requestOrCommand);
                File.Move(file + ".tmp", file + ".cmd");
            }
        }

        /// <summary>The stand-in answers events of this interface with the data given.</summary>
        public void Keep(string sdkInterface, DataSetObject data)
        {
            // Overwrites any earlier answer for the same interface; data may be null, as for
            // TxnFormatConfigUpdate and TxnEvents, which gives a success response whose control
            // data is null.
            var response = new Response { WcfStatus = WcfStatus.Success };
            response.UserControl1.ControlData = data;
            Store.Write(Path.Combine(Data, "events", sdkInterface + ".xml"), response);
        }

        /// <summary>The stand-in's call log lines starting with the text given.</summary>
        public string[] Calls(string start)
        {
            // The log is read whole on each call, so tests detect new lines by taking a count
            // before an action and comparing it after.
            string file = Path.Combine(Data, "calls.log");
            // Retries a read that fails with IOException, for instance while the process is
            // writing, sleeping 50 ms between tries; at i = 10 the filter is false and the
            // eleventh failure propagates.
            for (int i = 0; ; i++)
            {
                try
                {
                    // A missing log yields an empty array, so a count taken before the first
                    // logged call is 0.
                    return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.StartsWith(start)).ToArray() : new string[0];
                }
                catch (IOException) when (i < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Builds a request for profile 1, user tester and language english around the given event
        /// args; the user is also written into the args' RequestUser.
        /// </summary>
        public static Request NewRequest(BaseEventArgs e)
        {
            e.RequestUser = "tester";
            return new Request { SessionData = new SessionData { CustProfileId = 1, UserName = "tester", LanguageID = "english" }, ControlDates = new ControlDates(), EventData = e };
        }

        /// <summary>
        /// Polls every 100 ms and throws TimeoutException naming what was awaited once the deadline
        /// passes; a condition already true returns at once without sleeping.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 60)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("waited in vain for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Asks the OS for an unused loopback port by binding port 0, reads the port assigned, then
        /// releases it for the caller.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Each step is guarded, so a failure to stop the connection or kill the process does not
        /// keep the environment from being restored or the folder from being deleted.
        /// </summary>
        public void Dispose()
        {
            try { Connection?.Connection.Stop(); } catch (Exception) { }
            try { _standIn.Kill(); } catch (Exception) { }
            Environment.SetEnvironmentVariable("AccountingDataPath", _oldAccounting);
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>The cloud connection's jobs, from the program's start, against the DorveRix stand-in.</summary>
    [Collection("Host in process")]
    public class CloudTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _f;

        public CloudTests(CloudFixture f)
        {
            _f = f;
        }

        [Fact]
        public void SignInSavesTheCredentialsEnteredAndALaterStartSignsInWithThem()
        {
            _f.SignIn();
            Assert.True(_f.DialogAnswered);
            string profile, user, password;
            bool save;
            // Reads back what was stored for the connection; the password is stored encrypted, so
            // it is compared after Decrypt.
            DranonoIntegrationService.GetConnectionInfo(_f.Connection.ServiceConnection, out profile, out user, out password, out save);
            Assert.Equal(new object[] { "1", "tester", "secret", true }, new object[] { profile, user, EncryptDecrypt.Decrypt(password), save });

            // Push log lines read 'push <machine> <method> ...'. Counting before the restart lets
            // the test see only what happens after it.
            int asked = _f.Calls("push " + Environment.MachineName + " AuthenticateConnection").Length;
            int accepted = _f.Calls("push " + Environment.MachineName + " ConnectionAuthenticated").Length;
            // Stopping the underlying connection is expected to make the program reconnect on its
            // own; the wait needs both a new ConnectionAuthenticated push and the Authenticated
            // flag.
            _f.Connection.Connection.Stop();
            CloudFixture.WaitFor(() => _f.Calls("push " + Environment.MachineName + " ConnectionAuthenticated").Length > accepted && _f.Connection.Authenticated, "the sign-in after the restart");
            // The AuthenticateConnection count must not grow, so the second sign-in has to happen
            // without that push.
            Assert.Equal(asked, _f.Calls("push " + Environment.MachineName + " AuthenticateConnection").Length);
        }

        [Fact]
        public void RejectedConnectionSignsInWhenTheActiveMachineIsRemoved()
        {
            _f.SignIn();
            // A random second machine name, so reruns do not collide with earlier registrations.
            string other = "OTHER-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // A separate hub client on the service root URL plays the other machine and registers
            // with the same profile 1 account.
            var hub = new HubConnection(_f.ServiceAddress.Replace("DorveRixServices.svc", ""));
            IHubProxy proxy = hub.CreateHubProxy("IntegrationServiceHub");
            // Registration arguments: connection id, version string, machine name, profile, user,
            // encrypted password and false.
            Action register = () => proxy.Invoke("RegisterServiceConnection", "other-id", "01.00.00.00", other, "1", "tester", EncryptDecrypt.Encrypt("secret"), false);
            bool otherActive = false;
            // On each ConnectionRemoved push the other client registers again, so it gets a fresh
            // attempt once this machine is removed.
            proxy.On("ConnectionRemoved", (string machine) => register());
            // A ConnectionAuthenticated push to the other client marks it as the active machine.
            proxy.On("ConnectionAuthenticated", (string machine, string profile, string url) => otherActive = true);
            try
            {
                hub.Start(new LongPollingTransport()).Wait(TimeSpan.FromSeconds(30));
                register();
                // The cloud's administrator removes this machine; the other one takes over.
                _f.Drop("RemoveMachine " + Environment.MachineName);
                CloudFixture.WaitFor(() => otherActive, "the other machine to become active");

                // With the other machine active, this machine's reconnect after Stop is expected
                // to be answered with ConnectionRejected and to leave Authenticated false.
                int rejected = _f.Calls("push " + Environment.MachineName + " ConnectionRejected").Length;
                _f.Connection.Connection.Stop();
                CloudFixture.WaitFor(() => _f.Calls("push " + Environment.MachineName + " ConnectionRejected").Length > rejected, "the rejection");
                Assert.False(_f.Connection.Authenticated);
            }
            finally
            {
                // Stopping the other client frees the account. The last wait shows this machine
                // then signs in again, which also leaves the shared connection usable for later
                // tests.
                hub.Stop();
            }
            CloudFixture.WaitFor(() => _f.Connection.Authenticated, "the sign-in after the other machine went");
        }

        [Fact]
        public void PushedRequestIsAnsweredWithTheSdkResponseOnce()
        {
            _f.SignIn();
            // SetIntegrationResponse lines carry the request id and sequence in fields 1 and 2;
            // the response body is stored in responses/<id>_<sequence>.xml.
            int before = _f.Calls("SetIntegrationResponse").Length;
            _f.Drop(CloudFixture.NewRequest(new PartnerSyncEventArgs { SdkInterface = SdkInterfaces.FrameWorkPartnerList, PartnerConfigID = 1 }));
            CloudFixture.WaitFor(() => _f.Calls("SetIntegrationResponse").Length > before, "the response");
            string[] answered = _f.Calls("SetIntegrationResponse").Last().Split(' ');
            Response response = Store.Read<Response>(Path.Combine(_f.Data, "responses", answered[1] + "_" + answered[2] + ".xml"));
            Assert.Equal("TcSetupEDIPartners", response.UserControl1.ControlName);
            // 3 is the number of partners in the fixture's Partners.xml.
            Assert.Equal(3, ((dsoFrameworkPartners)response.UserControl1.ControlData).Partners.Count);

            // The same push again: the request is not fetched (nor run) a second time.
            _f.Drop("ProcessIntegrationRequest 1 " + answered[1] + " " + answered[2]);
            // Waits until the log shows two pushes for this request: the original run and this
            // repeat.
            CloudFixture.WaitFor(() => _f.Calls("push " + Environment.MachineName + " ProcessIntegrationRequest " + answered[1] + " " + answered[2]).Length == 2, "the second push");
            // The one-second pause gives the program time to fetch the request again before the
            // log is checked.
            Thread.Sleep(1000);
            // Exactly one GetIntegrationRequest line for this id and sequence; the trailing space
            // stops a longer sequence such as 12 from matching 1.
            Assert.Single(_f.Calls("GetIntegrationRequest " + answered[1] + " " + answered[2] + " "));
        }

        [Fact]
        public void RequestPushedBeforeTheSignInIsRunWhenPushedAgainAfterIt()
        {
            _f.SignIn();
            int pushed = _f.Calls("push " + Environment.MachineName + " ProcessIntegrationRequest").Length;
            int answered = _f.Calls("SetIntegrationResponse").Length;
            // Clearing the flag makes the shared connection act as not signed in; the finally
            // block sets it back so later tests are not left signed out.
            _f.Connection.Authenticated = false;
            try
            {
                _f.Drop(CloudFixture.NewRequest(new PartnerSyncEventArgs { SdkInterface = SdkInterfaces.FrameWorkPartnerList, PartnerConfigID = 1 }));
                CloudFixture.WaitFor(() => _f.Calls("push " + Environment.MachineName + " ProcessIntegrationRequest").Length > pushed, "the push");
                // Waits one second before checking that the push produced no response.
                Thread.Sleep(1000);
            }
            finally
            {
                _f.Connection.Authenticated = true;
            }
            Assert.Equal(answered, _f.Calls("SetIntegrationResponse").Length);

            // Push lines read 'push <machine> ProcessIntegrationRequest <id> <sequence>', so
            // fields 3 and 4 identify the request.
            string[] push = _f.Calls("push " + Environment.MachineName + " ProcessIntegrationRequest").Last().Split(' ');
            // The same request is pushed again now that the flag is set, and a response for that
            // id must come within 20 seconds.
            _f.Drop("ProcessIntegrationRequest 1 " + push[3] + " " + push[4]);
            CloudFixture.WaitFor(() => _f.Calls("SetIntegrationResponse " + push[3] + " " + push[4] + " ").Any(), "the response", 20);
        }

        [Fact]
        public void FrameworkTransactionsRequestGetsTheListWithItsAsyncSwitch()
        {
            _f.SignIn();
            // SdkTxnFormatMapper answers with one company and EnterpriseFramework with a single
            // page of keys, so the list comes from one page.
            var companies = new dsoTransactionList();
            companies.BspCompanys.Add(new droBspCompanys { BspCompanyID = 1, CompanyName = "North", BSPName = "Books", PlugInHeader = "<PlugIn Name=\"Test\" />", FrameworkConfig = "<Parameters />" });
            _f.Keep("SdkTxnFormatMapper", companies);
            _f.Keep("EnterpriseFramework", new dsoFrameworkKeys { TotalPages = 1 });
            // The one transaction the list should hold, written to the accounting folder.
            new XElement("Transactions", new XElement("Transaction", new XElement("TransactionKey", "INV-1"), new XElement("TransactionType", "Invoice"), new XElement("AccountID", "C100")))
                .Save(Path.Combine(_f.Root, "accounting", "Transactions.xml"));
            int before = _f.Calls("SetIntegrationResponse").Length;

            _f.Drop(CloudFixture.NewRequest(new TxnFrameworkEventArgs { SdkInterface = SdkInterfaces.SDK_FRAMEWORKTRANS, BspCompanyID = 1, IsAsyncEvent = true, AsyncEventName = "Import" }));

            CloudFixture.WaitFor(() => _f.Calls("SetIntegrationResponse").Length > before, "the response");
            string[] answered = _f.Calls("SetIntegrationResponse").Last().Split(' ');
            Response response = Store.Read<Response>(Path.Combine(_f.Data, "responses", answered[1] + "_" + answered[2] + ".xml"));
            var list = (dsoFrameworkTransactions)response.UserControl1.ControlData;
            // The response must carry that one row together with the request's async switch and
            // event name.
            Assert.Equal(new object[] { "INV-1", true, "Import" }, new object[] { list.Transactions.Rows.Single().TransactionKey, list.DoAsyncImport, list.AsyncEventName });
        }

        [Fact]
        public void AsyncExportIsPostProcessedOnPostProcessCommand()
        {
            _f.SignIn();
            string exportDir = Path.Combine(_f.Root, "export");
            var companies = new dsoTransactionList();
            // The company points exports at exportDir; the final assertion expects orders.csv
            // there holding the export's MainData.
            companies.BspCompanys.Add(new droBspCompanys { BspCompanyID = 1, CompanyName = "North", BSPName = "Books", FlatFileFormats = 1, ExportFileNetworkPath = exportDir });
            var export = new dsoExportData();
            export.ExportData.Add(new droExportData { FileGuid = "F1", BspCompanyID = 1, MainData = "H;1", ExportFileName = "orders", ExportFileExt = "csv" });
            _f.Keep("TxnFormatConfiguration", companies);
            _f.Keep("Export", export);
            // Null data: these events get a success response with no control data.
            _f.Keep("TxnFormatConfigUpdate", null);
            _f.Keep("TxnEvents", null);
            Guid id = RunAsync(new TxnEventArgs { SdkInterface = SdkInterfaces.Export, IsAsyncEvent = true, AsyncEventName = "Export", FolderID = 4, TxnCount = 1 });
            // A PostProcessCommand push for the event's id, one CompleteAsyncEvent with Completed,
            // and the written file together show post-processing ran once.
            Assert.Contains(_f.Calls("push"), l => l.Contains("PostProcessCommand 1 " + id));
            Assert.Single(_f.Calls("CompleteAsyncEvent 1 " + id + " 1 Completed"));
            Assert.Equal("H;1", File.ReadAllText(Path.Combine(exportDir, "orders.csv")));
        }

        [Fact]
        public void AsyncEventWhoseCommandNeverCameIsFinishedByTheOrphanPoll()
        {
            _f.SignIn();
            // Sets the process's post-process delay to -1. The assertion below expects no
            // PostProcessCommand push after that, so completion has to come from the program's own
            // poll.
            _f.Drop("PostProcessDelay -1");
            // An event of a connection the program no longer has: its lookup fails on every poll.
            var events = (ConcurrentDictionary<Tuple<Guid, int>, EventDetails>)typeof(TcIntegrationService).GetField("_asyncEventStatus", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Status Processing, profile 1, sequence 1 and connection name gone; the dictionary
            // key pairs the request id with that sequence.
            var lost = new EventDetails { Status = EventStatus.Processing, CustProfileId = 1, RequestID = Guid.NewGuid(), RequestSequenceID = 1, ServiceConnection = "gone" };
            events[Tuple.Create(lost.RequestID, 1)] = lost;
            try
            {
                Guid id = RunAsync();
                Assert.DoesNotContain(_f.Calls("push"), l => l.Contains("PostProcessCommand 1 " + id));
                Assert.Single(_f.Calls("CompleteAsyncEvent 1 " + id + " 1 Completed"));
                // The failed lookup handed its claim back, so a later poll tries it again.
                CloudFixture.WaitFor(() => lost.Status == EventStatus.Processing, "the claim to be handed back", 10);
            }
            finally
            {
                // The injected entry is removed and the delay set back to the constructor's 200
                // even when an assertion fails, since the dictionary is static and the process is
                // shared by the class.
                events.TryRemove(Tuple.Create(lost.RequestID, 1), out lost);
                _f.Drop("PostProcessDelay 200");
            }
        }

        [Fact]
        public void SignalRErrorBeforeATransportIsNegotiatedIsLogged()
        {
            // Nothing is expected to answer on loopback port 1, and the hub is never started, so
            // Transport stays null as asserted.
            var hub = new HubConnection("http://127.0.0.1:1/");
            var connection = new SignalRConnection(hub, hub.CreateHubProxy("IntegrationServiceHub"), "id", new Uri("http://127.0.0.1:1/DorveRixServices.svc"));
            Assert.Null(hub.Transport);
            // Both private SignalRError handlers are called directly. The test passes when neither
            // throws, since reflection would raise an exception as TargetInvocationException.
            typeof(TcIntegrationService).GetMethod("SignalRError", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new TcIntegrationService(), new object[] { connection, new Exception("negotiation failed") });
            // The base class's handler takes the hub and the connection id separately and is
            // called on a TcIntegrationJsonService instance.
            typeof(TcIntegrationBaseService).GetMethod("SignalRError", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new TcIntegrationJsonService(), new object[] { hub, "id", new Exception("negotiation failed") });
        }

        /// <summary>Queues an async send (or the event given); returns its id once the event is complete in the stand-in.</summary>
        private Guid RunAsync(TxnEventArgs e = null)
        {
            // Counts are taken before the drop, so the new CompleteAsyncEvent line and the first
            // new SetIntegrationResponse line belong to this request.
            int before = _f.Calls("CompleteAsyncEvent").Length;
            int started = _f.Calls("SetIntegrationResponse").Length;
            _f.Drop(CloudFixture.NewRequest(e ?? new TxnEventArgs { SdkInterface = SdkInterfaces.TxnsSend, IsAsyncEvent = true, AsyncEventName = "Send" }));
            CloudFixture.WaitFor(() => _f.Calls("CompleteAsyncEvent").Length > before, "the async event to complete");
            // Skip(started).First() picks the first response after the drop: the immediate one
            // announcing async processing.
            string[] answered = _f.Calls("SetIntegrationResponse").Skip(started).First().Split(' ');
            Response startedResponse = Store.Read<Response>(Path.Combine(_f.Data, "responses", answered[1] + "_" + answered[2] + ".xml"));
            Assert.Contains("has started processing asynchronously", startedResponse.ResponseStatus.Single().MessageData);
            // CompleteAsyncEvent lines read 'CompleteAsyncEvent <profile> <id> <sequence>
            // <status>', so field 2 is the event id.
            Guid id = Guid.Parse(_f.Calls("CompleteAsyncEvent").Last().Split(' ')[2]);
            // Exactly one SetAsyncResponse line with Processing and Completed for this id and
            // sequence 1.
            Assert.Single(_f.Calls("SetAsyncResponse 1 " + id + " 1 Processing Completed"));
            return id;
        }

        [Fact]
        public void SetServicePathPostedToTheLocalJsonEndpointConnectsThere()
        {
            // A separate program folder, with the log folder that the event log is pointed at
            // below.
            string dir = Path.Combine(_f.Root, "program");
            Directory.CreateDirectory(Path.Combine(dir, "log"));
            int port = CloudFixture.FreePort();
            // Port file for the current Windows user with a free port; the registration awaited at
            // the end carries this port.
            new XElement("UserInformation", new XElement("User", new XAttribute("UserName", WindowsIdentity.GetCurrent().Name), new XAttribute("Port", port),
                new XAttribute("IsSchedulerUser", "False"))).Save(Path.Combine(dir, "DranonoIntegrationServiceUserPorts.xml"));
            string exe = null;
            // Walks up from the output folder until 007_LanleTix/bin/Debug/DranonoIntSvcs.exe
            // exists; the first candidate is built from the output folder itself.
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); exe == null || !File.Exists(exe); d = d.Parent)
                exe = Path.Combine(d.FullName, "007_LanleTix", "bin", "Debug", "DranonoIntSvcs.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { UseShellExecute = false, WorkingDirectory = dir };
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively, and the event log
            // goes to files in dir/log.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "log");
            // HostedClientDataPath points the program at dir, where the port file is; the hosted
            // URL uses a second free port on which nothing is started.
            psi.EnvironmentVariables["HostedClientDataPath"] = dir + Path.DirectorySeparatorChar;
            psi.EnvironmentVariables["DranonoIntSvcsHostedUrl"] = "http://127.0.0.1:" + CloudFixture.FreePort() + "/DorveRixServices.svc";
            using (Process program = Process.Start(psi))
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                try
                {
                    string url = "http://127.0.0.1:" + port + "/TcIntegrationJsonService/SetServicePath";
                    HttpResponseMessage answer = null;
                    // Retries the POST until the endpoint answers, for up to 90 seconds; .Result
                    // wraps connection failures in AggregateException, which counts as not ready
                    // yet.
                    CloudFixture.WaitFor(() =>
                    {
                        // The body is the service address as a JSON string literal, hence the
                        // added quotes.
                        try { answer = http.PostAsync(url, new StringContent("\"" + _f.ServiceAddress + "\"", Encoding.UTF8, "application/json")).Result; return true; }
                        catch (AggregateException) { return false; }
                    }, "the local JSON endpoint", 90);
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                    // The local endpoint's registration is logged as machine~port~Json, using the
                    // port from the port file.
                    CloudFixture.WaitFor(() => _f.Calls("RegisterServiceConnection " + Environment.MachineName + "~" + port + "~Json").Any(), "the local endpoint's registration");
                }
                finally
                {
                    // The program is killed even when a wait times out, so it does not outlive the
                    // test.
                    program.Kill();
                }
            }
        }
    }
}
