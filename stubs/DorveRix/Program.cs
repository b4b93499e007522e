// Stand-in for the remote DorveRix service (SOAP DorveRixServices.svc + SignalR hub IntegrationServiceHub).
//   DorveRixStandIn.exe [--port 8090] [--data dorverix-data] [--postprocess-delay 1000]
//   DorveRixStandIn.exe queue <request.xml> [--data dorverix-data]     (queues a Request by hand)
//   DorveRixStandIn.exe push <Method> <custProfileId> [args...] [--data dorverix-data]
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace DorveRixStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var rest = new List<string>();
            string data = ConfigurationManager.AppSettings["DataFolder"] ?? "dorverix-data";
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "8090");
            int delay = 1000;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--postprocess-delay") delay = int.Parse(args[++i]);
                else rest.Add(args[i]);
            }

            var store = new Store(data);
            if (rest.Count == 2 && rest[0] == "queue")
            {
                string target = store.PathOf("queue/" + DateTime.UtcNow.Ticks + "_" + Path.GetFileName(rest[1]));
                File.Copy(rest[1], target + ".tmp");
                File.Move(target + ".tmp", target);
                Console.WriteLine("queued " + target);
                return 0;
            }
            if (rest.Count >= 3 && rest[0] == "push")
            {
                File.WriteAllText(store.PathOf("queue/" + DateTime.UtcNow.Ticks + ".cmd"), string.Join(" ", rest.GetRange(1, rest.Count - 1)));
                return 0;
            }

            var standIn = new StandIn(port, data);
            standIn.Service.PostProcessDelay = delay;
            standIn.Start();
            Console.WriteLine("DorveRix stand-in at {0} (hub /signalr/), data in {1}", standIn.ServiceAddress, store.Root);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
