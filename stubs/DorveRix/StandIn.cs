// Stand-in for the remote DorveRix service: starts the SOAP service (…/DorveRixServices.svc) and the
// SignalR hub (…/signalr/) on 127.0.0.1:{port}, and watches the queue folder for requests and
// pushes dropped there by hand.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BrateVex.Pub.Common.Wcf;
using LanleTix.DorveRixServices;

namespace DorveRixStandIn
{
    public class StandIn : IDisposable
    {
        private ServiceHost _host;
        private Timer _watch;
        public Store Store { get; private set; }
        public SignalRServer Server { get; private set; }
        public IntegrationServiceHub Hub { get; private set; }
        public DorveRixService Service { get; private set; }
        public string ServiceAddress { get; private set; }

        public StandIn(int port, string dataFolder)
        {
            Store = new Store(dataFolder);
            string root = "http://127.0.0.1:" + port + "/";
            ServiceAddress = root + "DorveRixServices.svc";
            // Mono's WCF listens on the port of every address (0.0.0.0); the hub shares that listener.
            Server = new SignalRServer("http://*:" + port + "/signalr/");
            Hub = new IntegrationServiceHub(Server, Store);
            Server.AddHub(IntegrationServiceHub.Name, Hub);
            Service = new DorveRixService(Store, Hub);
            ClientConnection.Pushed = (c, method, args) => Store.Log(string.Format("push {0} {1} {2}", c.MachineName ?? c.LocalServiceKey ?? c.Id, method, string.Join(" ", args)));
        }

        public void Start()
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = 128;
            _host = new ServiceHost(Service, new Uri(ServiceAddress));
            _host.AddServiceEndpoint(typeof(IDorveRixService), binding, "");
            _host.Open();
            Server.Start();
            _watch = new Timer(_ => Watch(), null, 500, 500);
        }

        /// <summary>Queues a request: keeps it under the next TempID and pushes ProcessIntegrationRequest.</summary>
        public int Queue(Request request)
        {
            int cust = request.SessionData.CustProfileId;
            int temp = Store.Queue(request);
            int n = Hub.Push(cust, "ProcessIntegrationRequest", cust, temp);
            Console.WriteLine("queued {0}_{1} ({2} {3}), pushed to {4}", cust, temp, request.EventData?.SdkInterface, request.EventData?.IsAsyncEvent == true ? "async" : "sync", n);
            return temp;
        }

        /// <summary>
        /// A "*.cmd" line: "Method custProfileId arg..." pushed to the profile's services (e.g.
        /// "ProcessIntegrationRequest 1 1 3"), "RemoveMachine NAME" (an administrator removes a machine), or
        /// "PostProcessDelay MS" (how long the backend takes; -1: PostProcessCommand is not sent).
        /// </summary>
        public void Command(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return;
            if (parts[0] == "RemoveMachine")
            {
                Hub.RemoveMachine(parts[1]);
                return;
            }
            if (parts[0] == "PostProcessDelay")
            {
                Service.PostProcessDelay = int.Parse(parts[1]);
                return;
            }
            object[] args = parts.Skip(2).Select(Arg).ToArray();
            int n = Hub.Push(int.Parse(parts[1]), parts[0], args);
            Console.WriteLine("command {0}: pushed to {1}", line, n);
        }

        private static object Arg(string p)
        {
            int i;
            Guid g;
            if (int.TryParse(p, out i)) return i;
            if (Guid.TryParse(p, out g)) return g;
            return p;
        }

        private int _busy;
        private void Watch()
        {
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;
            try
            {
                foreach (string f in Directory.GetFiles(Store.PathOf("queue")).OrderBy(x => x))
                {
                    try
                    {
                        if (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        {
                            Queue(Store.Read<Request>(f));
                        }
                        else if (f.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (string line in File.ReadAllLines(f)) Command(line);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("queue {0}: {1}", f, e.Message);
                        File.Move(f, f + ".failed");
                        continue;
                    }
                    File.Delete(f);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("queue: " + e.Message);
            }
            finally
            {
                _busy = 0;
            }
        }

        public void Dispose()
        {
            _watch?.Dispose();
            try { _host?.Close(); } catch { _host?.Abort(); }
            Server.Stop();
        }
    }
}
